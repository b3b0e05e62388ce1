// The host's part, in place of the Unity editor's scenes and player: builds the scenes Init, Menu and Classroom_1
// and the prefabs character1 and character2 in code, applies the settings (VERSION_URL; STEAM_USER is read by the
// Steam stand-in) and starts the engine stand-in's frame loop on Init.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

// These settings are made before Run. Run stays in the frame loop until quit and builds Init at
// the end of its first frame, so anything set after this call would come too late.
Application.version = "1.0";
// Registering the layer makes LayerMask.NameToLayer("Player") give 8 instead of -1.
LayerMask.layers["Player"] = 8;
// The keys are the names passed to SceneManager.LoadScene. A name with no entry throws
// KeyNotFoundException when the frame ends and the scene is built.
Engine.scenes["Init"] = Init;
Engine.scenes["Menu"] = MenuScene;
Engine.scenes["Classroom_1"] = Classroom;
// A factory is stored rather than a built object, so every Resources.Load of the name builds a new
// avatar tree.
Engine.prefabs["character1"] = () => Avatar("character1");
Engine.prefabs["character2"] = () => Avatar("character2");
Engine.Run("Init");

// The parent is attached before the active flag is set. An object made with active false is
// skipped by the screen printout, with all its children, until code activates it.
static GameObject Obj(string name, GameObject parent = null, bool active = true)
{
    var g = new GameObject(name);
    if (parent != null) g.transform.SetParent(parent.transform);
    g.SetActive(active);
    return g;
}

// The scene's values of a component's serialized fields.
static T Set<T>(T component, params object[] fields)
{
    // Fields come as name/value pairs, so Set(menu, "ingameMenu", ingame) assigns ingame to menu's
    // ingameMenu field. NonPublic lets it reach private [SerializeField] fields. An odd count of
    // arguments throws IndexOutOfRangeException, and a misspelled name leaves GetField returning
    // null, so SetValue throws NullReferenceException.
    for (var i = 0; i < fields.Length; i += 2)
        typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, fields[i + 1]);
    return component;
}

static Text Label(string name, GameObject parent, string text = "", bool active = true)
{
    var label = Obj(name, parent, active).AddComponent<Text>();
    label.text = text;
    return label;
}

static Button Btn(string name, GameObject parent, Action onClick, string label = "")
{
    // The Image is added before the Button so that button.image, a GetComponent<Image> lookup,
    // returns it. The caption is a child named "Text", which is what GetComponentInChildren<Text>
    // later finds for the Leave button.
    var g = Obj(name, parent);
    g.AddComponent<Image>();
    var button = g.AddComponent<Button>();
    button.onClick.AddListener(onClick);
    Label("Text", g, label);
    return button;
}

static Sprite Art(string name)
{
    // All sprites use a blank 1x1 texture, so only the name tells them apart. Sprite.ToString
    // prints that name in the screen output, for example "Image sprite=mic_off".
    var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100);
    sprite.name = name;
    return sprite;
}

static ErrorDialog Dialog(GameObject parent)
{
    // The dialog is built inactive so it stays hidden until ErrorDialog.Show activates it. Its
    // message label is wired into the private text field.
    var g = Obj("ErrorDialog", parent, false);
    return Set(g.AddComponent<ErrorDialog>(), "text", Label("Message", g));
}

static void Init()
{
    var checker = Obj("VersionChecker").AddComponent<VersionChecker>();
    // The checker's url is overwritten only when the variable is defined; otherwise the field
    // keeps the value its class gives it.
    if (Environment.GetEnvironmentVariable("VERSION_URL") is string url) Set(checker, "url", url);
    var canvas = Obj("Canvas");
    var controller = Obj("ControllerChecker", canvas).AddComponent<ControllerChecker>();
    // The Exit and Update buttons start hidden under this inactive parent, which the controller
    // receives as its buttons field.
    var buttons = Obj("Buttons", canvas, false);
    Set(controller, "text", Label("Status", canvas), "buttons", buttons,
        "exit", Btn("Exit", buttons, controller.ExitApplication), "update", Btn("Update", buttons, controller.GoToApplicationWebsite));
}

static void MenuScene()
{
    var game = Obj("Game").AddComponent<Game>();
    var canvas = Obj("Canvas");
    var menu = Obj("MainMenu", canvas);
    Set(menu.AddComponent<MainMenu>(), "textJoinRoom", Label("JoinRoomText", menu), "textCreateRoom", Label("CreateRoomText", menu),
        "textSteamError", Label("SteamError", menu, active: false),
        "buttonJoinRoom", Btn("JoinRoom", menu, game.CreateClient), "buttonCreateRoom", Btn("CreateRoom", menu, game.CreateMasterClient));
    // The engine's set command finds this field by name, for example "set InputField - Join
    // Room=abc" puts abc in its text.
    Obj("InputField - Join Room", menu).AddComponent<InputField>();
    var dialog = Dialog(canvas);
    // The OK button is a child of the dialog, so it is hidden and shown together with it.
    Btn("OK", dialog.gameObject, game.HideErrorDialog, "OK");
    Set(game, "errorDialog", dialog);
}

static void Tab(string name, GameObject parent, ToggleGroup group, GameObject panel, bool on)
{
    var tab = Obj(name, parent);
    tab.AddComponent<Image>();
    var toggle = tab.AddComponent<Toggle>();
    toggle.group = group;
    // isOn is set after group, so switching the first tab on turns the others in the group off.
    toggle.isOn = on;
    Set(tab.AddComponent<Navbutton>(), "linkedPanel", panel);
    // Skipping the first six characters drops "Tab - ", so "Tab - Projector" is labelled
    // "Projector".
    Label("Label", tab, name[6..]);
}

static void Classroom()
{
    var canvas = Obj("Canvas");
    var menuObject = Obj("Menu", canvas);
    var menu = menuObject.AddComponent<Menu>();
    var ingame = Obj("IngameMenu", menuObject);
    var group = ingame.AddComponent<ToggleGroup>();
    var roomPanel = Obj("Panel - Room", ingame);
    Label("RoomID", roomPanel);
    var leave = Btn("Leave", roomPanel, menu.LeaveRoom);
    var projectorPanel = Obj("Panel - Projector", ingame);
    // These are method groups on the type Projector, so they bind to static members and work
    // without the Projector component built further down.
    Btn("PlayPause", projectorPanel, Projector.PlayPause, "Play/Pause");
    Btn("StopVideo", projectorPanel, Projector.Stop, "Stop");
    Tab("Tab - Room", ingame, group, roomPanel, true);
    Tab("Tab - Projector", ingame, group, projectorPanel, false);
    var choose = Obj("ChooseCharacter", canvas);
    var selectAvatar = Label("Text", choose);
    Btn("Character1", choose, menu.CreateCharacter1, "Avatar 1");
    Btn("Character2", choose, menu.CreateCharacter2, "Avatar 2");
    var mic = Btn("Mic", canvas, menu.ToggleMicrophone);
    var audio = Btn("Audio", canvas, menu.ToggleAudio);
    mic.image.sprite = Art("mic_off");
    audio.image.sprite = Art("audio_off");
    var mode = Obj("Mode", canvas).AddComponent<Image>();
    mode.sprite = Art("mode_character");
    Set(menu, "ingameMenu", ingame, "menuChooseCharacter", choose, "button_mic", mic, "button_audio", audio, "image_mode", mode,
        "sprite_mic", new[] { Art("mic_on"), Art("mic_off") }, "sprite_audio", new[] { Art("audio_on"), Art("audio_off") },
        "sprite_mode", new[] { Art("mode_character"), Art("mode_whiteboard") },
        "textSelectAvatar", selectAvatar, "textLeave", leave.GetComponentInChildren<Text>());

    var whiteboard = Obj("Whiteboard");
    whiteboard.AddComponent<Text>();
    whiteboard.AddComponent<Whiteboard>();

    var projector = Obj("Projector");
    // Screen and Slide start inactive and are hidden from the printout until code activates them.
    Obj("Screen", projector, false).AddComponent<Image>();
    projector.AddComponent<VideoPlayer>();
    var slide = Obj("Slide", projector, false).AddComponent<Image>();
    // The projector gets its own error dialog, separate from the one in the menu scene.
    Set(projector.AddComponent<Projector>(), "slide", slide, "errorDialog", Dialog(projector));

    Obj("IMG2Sprite").AddComponent<IMG2Sprite>();
}

static GameObject Avatar(string name)
{
    var avatar = new GameObject(name);
    var firstPerson = Obj("FirstPersonCamera", avatar);
    firstPerson.AddComponent<Camera>();
    // Only the first-person camera starts active; the third-person one is built inactive.
    var thirdPerson = Obj("ThirdPersonCamera", avatar, false);
    thirdPerson.AddComponent<Camera>();
    var groundCheck = Obj("GroundCheck", avatar);
    var canvas = Obj("Canvas", avatar);
    canvas.AddComponent<Canvas>();
    Label("Nickname", canvas);
    avatar.AddComponent<CharacterController>();
    // The Animator is added inside the argument list, so it exists when Set assigns it.
    // groundCheck is passed as its Transform, not as the GameObject.
    Set(avatar.AddComponent<Character>(), "firstPersonCameraGameObject", firstPerson, "thirdPersonCameraGameObject", thirdPerson,
        "groundCheck", groundCheck.transform, "animator", avatar.AddComponent<Animator>());
    return avatar;
}
