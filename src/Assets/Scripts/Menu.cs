using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Classe para instanciar o personagem local
/// </summary>
public class Menu : MonoBehaviour {
    [SerializeField] GameObject ingameMenu;
    [SerializeField] GameObject menuChooseCharacter;
    /// <summary>
    /// Index 0 is the "on" icon and index 1 the "off" icon, as used by the toggle methods.
    /// </summary>
    [SerializeField] Sprite[] sprite_mic = new Sprite[2];
    [SerializeField] Sprite[] sprite_audio = new Sprite[2];
    [SerializeField] Sprite[] sprite_mode = new Sprite[2];
    private bool micOn;
    private bool audioOn;
    [SerializeField] Button button_mic;
    [SerializeField] Button button_audio;
    [SerializeField] Image image_mode;
    [SerializeField] Text textSelectAvatar;
    [SerializeField] Text textLeave;
    private GameObject characterGO;
    public static event Action<bool> OnToggleMicrophone = delegate {};
    public static event Action<bool> OnToggleAudio = delegate {};

    void Awake() {
        Game.OnChangedMode += OnChangedMode;
        Game.OnStringsUpdate += UpdateStrings;
    }
    // Start is called before the first frame update
    void Start()
    {
        // Needs the manager object and its lobby, so this scene only works after a room was
        // created or joined.
        SetRoomID();
        ingameMenu.SetActive(false);
        // Reads Game's strings directly, because Game raised OnStringsUpdate in an earlier scene
        // before this Menu existed.
        SetStrings();
    }

    // Update is called once per frame
    void Update()
    {
        // Escape toggles the in-game menu. The cursor is freed while it is open and locked again
        // when it closes.
        if(Input.GetKeyDown(KeyCode.Escape)) {
            ingameMenu.SetActive(!ingameMenu.activeSelf);
            if(ingameMenu.activeSelf)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
            else 
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
        }
    }

    private void SetStrings()
    {
        Strings strings = GameObject.Find("Game").GetComponent<Game>().strings;
        UpdateStrings(strings);
    }

    /// <summary>
    /// Método para instanciar o avatar 1
    /// </summary>
    public void CreateCharacter1() {
        CreateCharacter("character1");
    }

    /// <summary>
    /// Método para instanciar o avatar 2
    /// </summary>
    public void CreateCharacter2() {
        CreateCharacter("character2");
    }

    /// <summary>
    /// Método para criar o personagem
    /// </summary>
    /// <param name="prefabName">Nome do prefab</param>
    private void CreateCharacter(string prefabName) {
        // The local instance is created first because the remote message carries its spawn
        // position.
        characterGO = CreateLocalCharacter(prefabName);
        CreateRemoteCharacter(prefabName, characterGO);
        // micOn and audioOn start false, so the first toggle turns both on and notifies Game.
        ToggleMicrophone();
        ToggleAudio();
    }

    /// <summary>
    /// Método para criar o personagem localmente
    /// </summary>
    /// <param name="prefabName">Nome do prefab</param>
    /// <returns>O personagem</returns>
    private GameObject CreateLocalCharacter(string prefabName) {
        characterGO = (GameObject)Instantiate(Resources.Load(prefabName));
        // Strips the "(Clone)" suffix that Instantiate appends.
        characterGO.name = characterGO.name.Replace("(Clone)","");
        Character character = characterGO.GetComponent<Character>();
        // Set before the character's Start runs on the next frame, so it takes the local-player
        // branch.
        character.isLocalPlayer = true;
        character.SetNickname(Steamworks.SteamClient.Name);
        menuChooseCharacter.SetActive(false);
        GameObject.Find("SteamP2PNetworkManager").GetComponent<SteamP2PNetworkManager>().player = characterGO;
        return characterGO;
    }

    /// <summary>
    /// Método para criar o personagem de forma remota
    /// </summary>
    /// <param name="prefabName">Nome do prefab</param>
    /// <param name="characterGO">O personagem</param>
    private void CreateRemoteCharacter(string prefabName, GameObject characterGO) {
        // Format "<steamId>|instantiate|<prefab>|x/y/z|rx/ry/rz|<name>". Numbers use invariant
        // culture.
        GameObject.Find("SteamP2PNetworkManager").GetComponent<SteamP2PNetworkManager>().lobby.SendChatString(Steamworks.SteamClient.SteamId+"|instantiate|"+prefabName+"|"+characterGO.transform.position.x.ToString(CultureInfo.InvariantCulture)+"/"+characterGO.transform.position.y.ToString(CultureInfo.InvariantCulture)+"/"+characterGO.transform.position.z.ToString(CultureInfo.InvariantCulture)+"|"+characterGO.transform.rotation.eulerAngles.x.ToString(CultureInfo.InvariantCulture)+"/"+characterGO.transform.rotation.eulerAngles.y.ToString(CultureInfo.InvariantCulture)+"/"+characterGO.transform.rotation.eulerAngles.z.ToString(CultureInfo.InvariantCulture)+"|"+Steamworks.SteamClient.Name);
    }

    /// <summary>
    /// Métood para ligar e desligar o microfone
    /// </summary>
    public void ToggleMicrophone()
    {
        if(micOn)
        {
            micOn = false;
            button_mic.image.sprite = sprite_mic[1];
        }
        else
        {
            micOn = true;
            button_mic.image.sprite = sprite_mic[0];
        }
        OnToggleMicrophone(micOn);
    }

    /// <summary>
    /// Método para ligar e desligar o Audio
    /// </summary>
    public void ToggleAudio()
    {
        if(audioOn)
        {
            audioOn = false;
            button_audio.image.sprite = sprite_audio[1];
        }
        else
        {
            audioOn = true;
            button_audio.image.sprite = sprite_audio[0];
        }
        OnToggleAudio(audioOn);
    }

    /// <summary>
    /// Método para sair da sala e destruir referências de personagem e objetos de rede
    /// </summary>
    public void LeaveRoom() {
        GameObject GO = GameObject.Find("SteamP2PNetworkManager");
        // Leaves the lobby while the manager still exists. Game is destroyed explicitly because it
        // persists across scene loads.
        GO.GetComponent<SteamP2PNetworkManager>().lobby.Leave();
        Destroy(characterGO);
        Destroy(GO);
        Destroy(GameObject.Find("Game"));
        SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// Método para desinscrever o Menu do delegate do Game
    /// </summary>
    void OnDestroy() {
        Game.OnChangedMode -= OnChangedMode;
        Game.OnStringsUpdate -= UpdateStrings;
    }

    /// <summary>
    /// Método para alterar a imagem do modo atual
    /// </summary>
    /// <param name="mode"></param>
    void OnChangedMode(string mode)
    {
        // Any other mode string leaves the icon unchanged.
        if(mode == "character") image_mode.sprite = sprite_mode[0];
        else if(mode == "whiteboard") image_mode.sprite = sprite_mode[1];
    } 

    private void UpdateStrings(Strings strings) {
        textSelectAvatar.text = strings.select_your_avatar;
        textLeave.text = strings.leave;
    }

    private void SetRoomID() {
        SteamP2PNetworkManager steamP2PNetworkManager = GameObject.Find("SteamP2PNetworkManager").GetComponent<SteamP2PNetworkManager>();
        // Shows the lobby Id that others type into the join field, where CreateClient parses it as
        // a ulong.
        GameObject.Find("RoomID").GetComponent<Text>().text = "ID: "+steamP2PNetworkManager.lobby.Id;
    }
}
