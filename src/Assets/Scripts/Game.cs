/*
 * Persists across scenes to set up the Steam session, stream the microphone and switch between
 * "character" and "whiteboard" modes. CreateMasterClient or CreateClient builds a
 * SteamP2PNetworkManager object, opens or joins a lobby and loads the classroom scene; on failure
 * the menu buttons are enabled again. Menu's toggle events turn capture and playback on and off.
 * While capture is on, Update sends each new slice of the looping clip to lobby members.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Game : MonoBehaviour {
    private SteamP2PNetworkManager steamP2PNetworkManager;
    public Strings strings;
    /// <summary>
    /// Both static events start with an empty handler, so they can be raised when nothing has
    /// subscribed.
    /// </summary>
    public static event Action<string> OnChangedMode = delegate {};
    private string mode = "character";
    public static event Action<Strings> OnStringsUpdate = delegate {};
    /// <summary>
    /// Recording sample rate in Hz. The clip started in ToggleMicrophone loops over 10 seconds,
    /// which is 441,000 samples.
    /// </summary>
    private const int FREQUENCY = 44100;
    private AudioClip mic;
    /// <summary>
    /// Sample offsets in the looping clip: the last position already sent, and the current write
    /// position.
    /// </summary>
    private int lastPos;
    private int pos;
    private float timer;
    private bool micOn;
    private bool audioOn;
    [SerializeField] ErrorDialog errorDialog;
    void Awake() {
        DontDestroyOnLoad(gameObject);
    }

    // Start is called before the first frame update
    void Start()
    {
        Menu.OnToggleMicrophone += ToggleMicrophone;
        Menu.OnToggleAudio += ToggleAudio;
        SetStrings();
    }

    // Update is called once per frame
    void Update()
    {
        if(micOn) 
        {
            timer += Time.deltaTime;
            if(timer > 0.1f) 
            {
                timer = 0;
                if((pos = Microphone.GetPosition(null)) > 0) 
                {
                    // A current position below the last one means the recording wrapped to the
                    // start of the clip, so reading resumes from sample 0.
                    if(lastPos > pos) lastPos = 0;
                    if(pos - lastPos > 0) 
                    {
                        // Example: lastPos 0 and pos 4410 give 4410 floats. The packet is 17,645
                        // bytes: 17,640 sample bytes, the 4-byte start offset in the machine's
                        // byte order, and a final zero byte.
                        float[] samples = new float[pos - lastPos];
                        mic.GetData(samples, lastPos);
                        byte[] pcmArray = new byte[samples.Length*4 + 5];
                        Buffer.BlockCopy(samples, 0, pcmArray, 0, pcmArray.Length-5);
                        Buffer.BlockCopy(BitConverter.GetBytes(lastPos), 0, pcmArray, pcmArray.Length - 5, 4);
                        pcmArray[pcmArray.Length-1] = 0;
                        steamP2PNetworkManager.SendVoiceToMembers(pcmArray);
                        lastPos = pos;
                    }
                }
            }
        }

        if(Input.GetKeyDown(KeyCode.LeftControl))
        {
            // LeftControl flips the mode, and every subscriber, such as Character and Menu,
            // receives the new value.
            if(mode == "character") mode = "whiteboard";
            else if(mode == "whiteboard") mode = "character";
            OnChangedMode(mode);
        }
    }

    void OnDestroy() {
        Microphone.End(null);
        Menu.OnToggleMicrophone -= ToggleMicrophone;
        Menu.OnToggleAudio -= ToggleAudio;
    }

    /// <summary>
    /// Método para criar uma sala e gerar um ID único para usuários acessarem
    /// </summary>
    public async void CreateMasterClient() {
        // The buttons are disabled before the await so that a second click cannot start another
        // session. Each failure path destroys the half-built manager object and enables the
        // buttons again.
        GameObject.Find("CreateRoom").GetComponent<Button>().interactable = false;
        GameObject.Find("JoinRoom").GetComponent<Button>().interactable = false;
        GameObject steamP2P = new GameObject("SteamP2PNetworkManager");
        steamP2P.AddComponent<AudioSource>();
        steamP2PNetworkManager = steamP2P.AddComponent<SteamP2PNetworkManager>();
        steamP2PNetworkManager.isMaster = true;
        // A false result from InitClient is reported as Steam not being open.
        if(steamP2PNetworkManager.InitClient()) 
        {
            await steamP2PNetworkManager.CreateLobby();
            // onLobby is read after the awaited call to tell whether a lobby was actually entered.
            if(steamP2PNetworkManager.onLobby) 
            {
                steamP2PNetworkManager.CreateAudioClip();
                SceneManager.LoadScene("Classroom_1");
            }
            else 
            {
                errorDialog.Message(strings.unable_to_connect_verify_your_internet_connection);
                errorDialog.Show(false);
                Destroy(steamP2P);
                GameObject.Find("CreateRoom").GetComponent<Button>().interactable = true;
                GameObject.Find("JoinRoom").GetComponent<Button>().interactable = true;
            }
        }
        else 
        {
            errorDialog.Message(strings.steam_is_not_open_open_steam_and_try_again);
            errorDialog.Show(false);
            Destroy(steamP2P);
            GameObject.Find("CreateRoom").GetComponent<Button>().interactable = true;
            GameObject.Find("JoinRoom").GetComponent<Button>().interactable = true;
        }
    }

    /// <summary>
    /// Métodd para entrar em uma sala existente utilizando o ID gerado pelo master cliente
    /// </summary>
    public async void CreateClient() {
        GameObject.Find("CreateRoom").GetComponent<Button>().interactable = false;
        GameObject.Find("JoinRoom").GetComponent<Button>().interactable = false;
        GameObject steamP2P = new GameObject("SteamP2PNetworkManager");
        steamP2P.AddComponent<AudioSource>();
        steamP2PNetworkManager = steamP2P.AddComponent<SteamP2PNetworkManager>();
        if(steamP2PNetworkManager.InitClient()) 
        {
            string steamId = GameObject.Find("InputField - Join Room").GetComponent<InputField>().text;
            try 
            {
                // ulong.Parse throws on an empty, non-numeric or too-large ID. That lands in the
                // same catch as a failing JoinLobby, so both show the invalid ID message.
                await steamP2PNetworkManager.JoinLobby(ulong.Parse(steamId));
            } 
            catch 
            {
                Destroy(steamP2P);
                errorDialog.Message(strings.invalid_id);
                errorDialog.Show(false);
                GameObject.Find("CreateRoom").GetComponent<Button>().interactable = true;
                GameObject.Find("JoinRoom").GetComponent<Button>().interactable = true;
                return;
            }
            if(steamP2PNetworkManager.onLobby) 
            {
                steamP2PNetworkManager.CreateAudioClip();
                SceneManager.LoadScene("Classroom_1");
            }
            else 
            {
                errorDialog.Message(strings.unable_to_connect_verify_the_room_ID_and_your_internet_connection);
                errorDialog.Show(false);
                Destroy(steamP2P);
                GameObject.Find("CreateRoom").GetComponent<Button>().interactable = true;
                GameObject.Find("JoinRoom").GetComponent<Button>().interactable = true;
            }
        }
        else 
        {
            errorDialog.Message(strings.steam_is_not_open_open_steam_and_try_again);
            errorDialog.Show(false);
            Destroy(steamP2P);
            GameObject.Find("CreateRoom").GetComponent<Button>().interactable = true;
            GameObject.Find("JoinRoom").GetComponent<Button>().interactable = true;
        }
    }

    /// <summary>
    /// Called through Menu.OnToggleMicrophone. Recording uses the default device (null name); the
    /// first entry of Microphone.devices only supplies the logged name and frequency range.
    /// </summary>
    public void ToggleMicrophone(bool micOn)
    {
        this.micOn = micOn;
        if(micOn)
        {
            int minFreq, maxFreq;
            string deviceName = Microphone.devices[0];
            Microphone.GetDeviceCaps(deviceName, out minFreq, out maxFreq);
            Debug.Log("Mic: "+deviceName+", "+minFreq+", "+maxFreq);
            mic = Microphone.Start(null, true, 10, FREQUENCY);
            while (Microphone.GetPosition(null) <= 0) {}
        }
        else
        {
            Microphone.End(null);
        }
    }

    public void ToggleAudio(bool audioOn)
    {
        this.audioOn = audioOn;
        // Requires a manager created by CreateMasterClient or CreateClient, since
        // steamP2PNetworkManager is only assigned there.
        steamP2PNetworkManager.GetComponent<AudioSource>().mute = !audioOn;
    }

    public void HideErrorDialog()
    {
        errorDialog.Hide();
    }

    /// <summary>
    /// Runs from Start, after the scene's Awake calls, so listeners that subscribe in Awake, such
    /// as MainMenu, receive the first update.
    /// </summary>
    private void SetStrings()
    {
        strings = Strings.CreateFromJSON();
        OnStringsUpdate(strings);
    }
}
