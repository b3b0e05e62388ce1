/*
 * Drives one avatar. For the local player it turns and walks the character from mouse and keyboard
 * input, switches between its first- and third-person cameras, and about ten times a second
 * broadcasts its pose as a lobby chat string. Every instance, local or remote, keeps its nickname
 * canvas facing the rendering camera. Walking and camera switching run only while Game reports the
 * "character" mode, which arrives through the static OnChangedMode event.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class Character : MonoBehaviour
{
    private Vector3 velocity;
    public GameObject firstPersonCameraGameObject;
    public GameObject thirdPersonCameraGameObject;
    private CharacterController characterController;
    private float rotY;
    private float rotX;
    public Transform groundCheck;
    public LayerMask groundMask;
    readonly float speed = 2f;
    readonly float gravity = -9.81f;
    readonly float mouseSensitivity = 200f;
    readonly float clampAngle = 60f;
    private bool isGrounded;
    private Camera firstPersonCamera;
    private Camera thirdPersonCamera;
    public Animator animator;
    private Canvas canvas;
    private Text nickname;
    /// <summary>
    /// False while Game's mode is anything but "character". That stops walking and the camera
    /// switch, but mouse look keeps running.
    /// </summary>
    private bool selected = true;
    private Vector3 moveDirection = Vector3.zero;

    public bool isLocalPlayer;

    private float elapsedTime;

    private SteamP2PNetworkManager steamP2PNetworkManager;
    
    void Awake()
    {
        // The avatar survives scene loads, so the static event subscription below has to be
        // removed in OnDestroy.
        DontDestroyOnLoad(gameObject);
        Game.OnChangedMode += OnChangedMode;
    }

    // Start is called before the first frame update
    void Start()
    {
        steamP2PNetworkManager = GameObject.Find("SteamP2PNetworkManager").GetComponent<SteamP2PNetworkManager>();
        firstPersonCamera = firstPersonCameraGameObject.GetComponent<Camera>();
        thirdPersonCamera = thirdPersonCameraGameObject.GetComponent<Camera>();
        if(isLocalPlayer)
        {
            firstPersonCameraGameObject.SetActive(true);
            // Putting the whole hierarchy on the Player layer and clearing that layer's bit from
            // the first-person culling mask hides the local body from its own eye camera. For
            // example, if Player were layer 8, the mask would lose bit 256.
            SetLayerRecursively(gameObject, LayerMask.NameToLayer("Player"));
            firstPersonCamera.cullingMask &= ~(1<<LayerMask.NameToLayer("Player"));
            Cursor.lockState = CursorLockMode.Locked;
            characterController = GetComponent<CharacterController>();
        }
        else
        {
            firstPersonCameraGameObject.SetActive(false);
        }
        velocity = new Vector3();
        canvas = GetComponentInChildren<Canvas>();
    }

    void OnDestroy()
    {
        Game.OnChangedMode -= OnChangedMode;
    }

    // Update is called once per frame
    void Update()
    {
        elapsedTime += Time.deltaTime;
        if(isLocalPlayer)
        {
            Look();
            if(selected)
            {
                CheckForCameraChange();
                Move();
            }
            // Sends at most once per 0.1 s, and only when the transform moved. A message looks
            // like id|transform|1.5/0/2|0/90/0|1: x/y/z position, Euler angles, then the animator
            // state. The invariant culture keeps the decimal separator a point.
            if(elapsedTime > 0.1f && transform.hasChanged)
            {
                elapsedTime = 0;
                transform.hasChanged = false;
                steamP2PNetworkManager.lobby.SendChatString(Steamworks.SteamClient.SteamId+"|transform|"+transform.position.x.ToString(CultureInfo.InvariantCulture)+"/"+transform.position.y.ToString(CultureInfo.InvariantCulture)+"/"+transform.position.z.ToString(CultureInfo.InvariantCulture)+"|"+transform.rotation.eulerAngles.x.ToString(CultureInfo.InvariantCulture)+"/"+transform.rotation.eulerAngles.y.ToString(CultureInfo.InvariantCulture)+"/"+transform.rotation.eulerAngles.z.ToString(CultureInfo.InvariantCulture)+"|"+animator.GetInteger("state"));
            }
        }
        UpdateCanvas();
    }

    /// <summary>
    /// Método que pausa/despausa os movimentos do personagem a depender do que o jogador está fazendo na Sala
    /// </summary>
    /// <param name="mode"></param>
    private void OnChangedMode(string mode)
    {
        selected = mode == "character";
    }

    /// <summary>
    /// Método para movimentar o personagem
    /// </summary>
    private void Move()
    {
        // 1 === frente; 2 === trás
        moveDirection = new Vector3(0, 0, Input.GetAxis("Vertical"));
        // Converts the forward/back axis from local to world space, so walking follows the yaw
        // that Look sets.
        moveDirection = transform.TransformDirection(moveDirection);

        characterController.Move(moveDirection*speed*Time.deltaTime);

        // Grounded means a 0.3-unit sphere at groundCheck overlaps a collider in groundMask.
        isGrounded = Physics.CheckSphere(groundCheck.position, 0.3f, groundMask);

		// The state is 0 on release, 1 forward and 2 backward. This is the integer that Update
		// broadcasts.
		if(Input.GetButtonUp("Vertical")) {
			animator.SetInteger("state", 0);
		}
		else if(Input.GetButton("Vertical")) {
			if(Input.GetAxis("Vertical") > 0) {
				animator.SetInteger("state", 1);
			}
			else {
				animator.SetInteger("state", 2);
			}
		}

        // While grounded, vertical speed is held at -2 instead of growing with gravity each frame.
        if(isGrounded && velocity.y < 0)
        {
            velocity.y = -2f;
        }

        characterController.Move(velocity * Time.deltaTime);
        velocity.y += gravity * Time.deltaTime;
        characterController.Move(velocity * Time.deltaTime);

    }

    /// <summary>
    /// Método para movimentar a câmera do personagem
    /// </summary>
    private void Look()
    {
        float mouseX = Input.GetAxis("Mouse X");
        float mouseY = -Input.GetAxis("Mouse Y");

        // Example: a Mouse X of 0.5 at 0.02 s per frame turns 0.5 × 200 × 0.02 = 2 degrees. Mouse
        // Y is negated so that moving the mouse up gives a negative pitch, which looks upward.
        rotY += mouseX*mouseSensitivity*Time.deltaTime;
        rotX += mouseY*mouseSensitivity*Time.deltaTime;

        rotX = Mathf.Clamp(rotX,-clampAngle,clampAngle);

        // The body gets yaw only, so movement stays level. Both cameras also get the clamped
        // pitch.
        Quaternion localRotation = Quaternion.Euler(0f, rotY, 0f);
        Quaternion cameraRotation = Quaternion.Euler(rotX, rotY, 0f);
        transform.rotation = localRotation;
        firstPersonCamera.transform.rotation = cameraRotation;
        thirdPersonCamera.transform.rotation = cameraRotation;
    }

    /// <summary>
    /// Método para virar o nickname para o jogador
    /// </summary>
    private void UpdateCanvas()
    {
        if(Camera.current != null)
        {
            canvas.worldCamera = Camera.current;
            canvas.transform.rotation = Camera.current.transform.rotation;
        }
    }

    /// <summary>
    /// Método para checar se o jogador trocou de câmera entre 3ª e 1ª pessoa
    /// </summary>
    private void CheckForCameraChange()
    {
        if(Input.GetKeyDown(KeyCode.C))
        {
            // Flipping both keeps exactly one view active, as long as the two objects start in
            // opposite states.
            firstPersonCameraGameObject.SetActive(!firstPersonCameraGameObject.activeSelf);
            thirdPersonCameraGameObject.SetActive(!thirdPersonCameraGameObject.activeSelf);
        }
    }

    /// <summary>
    /// Método para setar a camada do personagem e de todos os seus filhos
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="layer"></param>
    void SetLayerRecursively(GameObject obj, int layer)
    {
        obj.layer = layer;
        foreach(Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    /// <summary>
    /// Método para setar o nickname do jogador
    /// </summary>
    /// <param name="playerName"></param>
    public void SetNickname(string playerName)
    {
        // The Text is looked up here rather than in Start, so this works when called right after
        // instantiation, before Start has run.
        nickname = GetComponentInChildren<Text>();
        nickname.text = playerName;
    }
}
