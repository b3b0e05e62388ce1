/*
 * Drives the projector screen. The lobby owner presses F2 to load the .jpg files from a Slides
 * folder on the desktop and steps through them with the arrow keys. Each slide shown is sent to
 * the other members as a P2P packet whose last byte is 1. Members show incoming slides through
 * SteamP2PNetworkManager.OnSlideReceived and hide the screen when a "projector|off" chat message
 * arrives. Static PlayPause and Stop raise events that control the child VideoPlayer.
 * Subscriptions made in Start are removed in OnDestroy.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Steamworks;

public class Projector : MonoBehaviour
{
    /// <summary>
    /// Static events let any script control the video without holding a reference to this
    /// component.
    /// </summary>
    public static event Action OnPlayPause;
    public static void PlayPause()
    {
        OnPlayPause?.Invoke();
    }

    public static event Action OnStop;
    public static void Stop()
    {
        OnStop?.Invoke();
    }

    [SerializeField] private Image slide;
    private VideoPlayer videoPlayer;
    private GameObject image;
    private FileInfo[] info;
    private int slideIndex;
    private SteamP2PNetworkManager steamP2PNetworkManager;
    private bool isShowingSlides;

    [SerializeField] private ErrorDialog errorDialog;

    private void Start()
    {
        videoPlayer = GetComponentInChildren<VideoPlayer>();
        // The first child serves as the video surface: PlayVideo shows it and StopVideo hides it.
        image = transform.GetChild(0).gameObject;
        steamP2PNetworkManager = GameObject.Find("SteamP2PNetworkManager").GetComponent<SteamP2PNetworkManager>();
        SteamMatchmaking.OnChatMessage += OnLobbyChatMessage;
        SteamP2PNetworkManager.OnSlideReceived += OnSlideReceived;
        OnPlayPause += PlayPauseVideo;
        OnStop += StopVideo;        
    }

    private void OnSlideReceived(byte[] imageBytes)
    {
        // LoadImage resizes this 800x500 texture to the decoded image's own size, so the sprite
        // rect below uses the real dimensions.
        Texture2D texture = new Texture2D(800, 500);
        ImageConversion.LoadImage(texture, imageBytes);
        slide.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100.0f);
        slide.gameObject.SetActive(true);
        Debug.Log("Slide received");
    }

    private void Update()
    {
        // only master client
        if (!steamP2PNetworkManager.lobby.Owner.IsMe)
        {
            return;
        }
        // start and stop slides
        if (Input.GetKeyDown(KeyCode.F2))
        {
            // F2 stops a playing video before toggling slides, so slides do not start over a
            // running video.
            if (videoPlayer.isPlaying) StopVideo();
            // slides are activated
            if (!isShowingSlides)
            {
                isShowingSlides = true;
                slide.gameObject.SetActive(true);
                DirectoryInfo dir = new System.IO.DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/Slides");
                if (dir.Exists)
                {
                    info = dir.GetFiles("*.jpg");
                    if (info.Length == 0)
                    {
                        // isShowingSlides stays true on this path, so the next F2 press turns
                        // slide mode off.
                        ShowSlidesNotFoundErrorMessage();                        
                    }
                    else
                    {
                        slideIndex = 0;
                        ChangeSlide();
                    }
                }
                else
                {
                    ShowSlidesNotFoundErrorMessage();
                }
            }
            // slides are deactivated
            else
            {
                isShowingSlides = false;                
                slide.gameObject.SetActive(false);
                // The chat format is senderId|projector|off; other members act on it in
                // OnLobbyChatMessage.
                steamP2PNetworkManager.lobby.SendChatString(SteamClient.SteamId + "|projector|off");
            }
        }

        if (Input.GetKeyDown(KeyCode.RightArrow) && isShowingSlides)
        {
            // The index stays within 0..info.Length-1; with 3 slides, pressing Right at index 2
            // does nothing.
            if (slideIndex < info.Length - 1)
            {
                slideIndex++;
                ChangeSlide();
            }
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow) && isShowingSlides)
        {
            if (slideIndex > 0)
            {
                slideIndex--;
                ChangeSlide();
            }
        }
    }

    private void ShowSlidesNotFoundErrorMessage()
    {
        Strings strings = GameObject.Find("Game").GetComponent<Game>().strings;
        errorDialog.Message(strings.slides_not_found);
        errorDialog.Show(true);
    }

    private void ChangeSlide()
    {
        Sprite sprite = IMG2Sprite.instance.LoadNewSprite(info[slideIndex].ToString(), 100f);
        slide.sprite = sprite;
        byte[] textureBytes = sprite.texture.EncodeToJPG();
        // The JPG bytes are copied into a buffer one byte longer, and the trailing 1 makes
        // HandleMessageFrom treat the packet as a slide. For example, a 5000-byte JPG is sent as
        // 5001 bytes.
        byte[] bytesWithSignal = new byte[textureBytes.Length + 1];
        Buffer.BlockCopy(textureBytes, 0, bytesWithSignal, 0, textureBytes.Length);
        bytesWithSignal[bytesWithSignal.Length - 1] = 1;
        steamP2PNetworkManager.SendVoiceToMembers(bytesWithSignal);
        Debug.Log("Slide sent");
    }

    private void OnDestroy()
    {
        OnPlayPause -= PlayPauseVideo;
        OnStop -= StopVideo;
        SteamMatchmaking.OnChatMessage -= OnLobbyChatMessage;
        SteamP2PNetworkManager.OnSlideReceived -= OnSlideReceived;
    }
    
    private void PlayPauseVideo()
    {        
        if (videoPlayer.isPlaying) PauseVideo(); 
        else PlayVideo();
    }

    private void PlayVideo()
    {
        image.SetActive(true);
        videoPlayer.Play();
    }
    
    private void PauseVideo()
    {
        videoPlayer.Pause();
    }
    
    private void StopVideo()
    {
        image.SetActive(false);
        videoPlayer.Stop();
    }

    private void OnLobbyChatMessage(Lobby lobby, Friend friend, string message)
    {
        // Ignores this client's own messages; of the remaining fields, only "projector" followed
        // by "off" has an effect.
        if (friend.Id == SteamClient.SteamId) return;
        string[] parts = message.Split('|');
        if (parts[1] == "projector")
        {
            if (parts[2] == "off")
            {
                isShowingSlides = false;
                slide.gameObject.SetActive(false);
            }                        
        }
    }

    /// <summary>
    /// Logs each .jpg file in filePath and returns them.
    /// </summary>
    private FileInfo[] ListFiles(string filePath)
    {
        DirectoryInfo dir = new DirectoryInfo(filePath);
        FileInfo[] info = dir.GetFiles("*.jpg");

        foreach (FileInfo f in info)
        {
            Debug.Log(f.ToString());
        }
        return info;
    }

    /// <summary>
    /// Logs each subdirectory of filePath and returns them.
    /// </summary>
    private DirectoryInfo[] ListDirectories(string filePath)
    {
        DirectoryInfo dir = new DirectoryInfo(filePath);
        DirectoryInfo[] info = dir.GetDirectories();

        foreach (DirectoryInfo f in info)
        {
            Debug.Log(f.ToString());
        }
        return info;
    }
}
