/*
 * Loads an image file from disk into a texture and wraps the whole texture in a sprite pivoted at
 * its bottom-left corner. The instance property finds the scene's component on first access and
 * caches it.
 */
using UnityEngine;

public class IMG2Sprite : MonoBehaviour
{
    private static IMG2Sprite _instance;
 
    public static IMG2Sprite instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<IMG2Sprite>();
            }
            return _instance;
        }
    }
 
    // Sprites creation based on PNG file directory
    public Sprite LoadNewSprite(string FilePath, float PixelsPerUnit = 100.0f) {
        var SpriteTexture = LoadTexture(FilePath);
        Sprite NewSprite = Sprite.Create(SpriteTexture, new Rect(0, 0, SpriteTexture.width, SpriteTexture.height), new Vector2(0, 0), PixelsPerUnit);
 
        return NewSprite;
    }
 
    // Texture setting based on PNG file directory
    public Texture2D LoadTexture(string FilePath) {
        if (System.IO.File.Exists(FilePath)) {
            var FileData = System.IO.File.ReadAllBytes(FilePath);
            // The 2×2 size is a placeholder that LoadImage replaces with the decoded size. A
            // missing or undecodable file yields null.
            Texture2D Tex2D = new Texture2D(2, 2);

            if (Tex2D.LoadImage(FileData))
                return Tex2D;
        }
 
        return null;
    }
}
