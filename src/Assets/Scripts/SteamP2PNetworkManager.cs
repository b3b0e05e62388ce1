/*
 * Keeps one persistent Steam object that owns the lobby and routes two kinds of traffic. Lobby
 * chat strings are split on '|' into senderId|command|fields and spawn or move remote avatars. P2P
 * packets are drained each frame in Update, and their last byte selects voice (0) or slide (1).
 * Incoming P2P sessions are accepted automatically. InitClient has to succeed before CreateLobby
 * or JoinLobby. The lobby field those calls set is what Projector and Whiteboard read for owner
 * checks and chat sends.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using Steamworks.Data;

public class SteamP2PNetworkManager : MonoBehaviour
{
	public bool isMaster;
	/// <summary>
	/// The empty default handler lets HandleMessageFrom invoke the event without a null check when
	/// nothing is subscribed.
	/// </summary>
	public static event Action<byte[]> OnSlideReceived = x => {};

	public Lobby lobby;
	public GameObject player;
	public bool onLobby;
	private AudioSource audioSource;
	
	void Awake()
	{
		// Keeps this object across scene loads, so the lobby and its subscriptions outlive scene
		// changes.
		DontDestroyOnLoad(this.gameObject);
	}
	
	void Start()
	{
		SteamMatchmaking.OnChatMessage += OnLobbyChatMessage;
		SteamMatchmaking.OnLobbyEntered += OnLobbyEntered;
        SteamMatchmaking.OnLobbyMemberJoined += OnLobbyMemberJoined;
		SteamMatchmaking.OnLobbyMemberLeave += OnLobbyMemberLeave;
		SteamNetworking.OnP2PSessionRequest += OnP2PSessionRequest;
	}

	void OnLobbyEntered(Lobby lobby)
	{
		Debug.Log("You entered a lobby");
	}

	void OnLobbyMemberJoined(Lobby lobby, Friend friend)
    {
        Debug.Log(friend.Name+"joined");
        // Announces this client's avatar as senderId|instantiate|prefab|x/y/z|ex/ey/ez|name.
        // Invariant culture keeps '.' as the decimal mark, so the floats parse the same on any
        // locale.
        GameObject.Find("SteamP2PNetworkManager").GetComponent<SteamP2PNetworkManager>().lobby.SendChatString(SteamClient.SteamId + "|instantiate|" + player.name + "|" + player.transform.position.x.ToString(CultureInfo.InvariantCulture) + "/" + player.transform.position.y.ToString(CultureInfo.InvariantCulture) + "/" + player.transform.position.z.ToString(CultureInfo.InvariantCulture) + "|" + player.transform.rotation.eulerAngles.x.ToString(CultureInfo.InvariantCulture) + "/" + player.transform.rotation.eulerAngles.y.ToString(CultureInfo.InvariantCulture) + "/" + player.transform.rotation.eulerAngles.z.ToString(CultureInfo.InvariantCulture) + "|" + SteamClient.Name);
    }

	void OnLobbyMemberLeave(Lobby lobby, Friend friend)
	{
		Debug.Log(friend.Name + " left");
		// Spawned remote avatars are named after their owner's SteamId, which is what lets this
		// lookup find them.
		Destroy(GameObject.Find(friend.Id.ToString()));
	}
	
	void OnP2PSessionRequest(SteamId steamid)
	{
		SteamNetworking.AcceptP2PSessionWithUser(steamid);
	}
	
	void Update()
	{
		// Dispatches pending Steamworks callbacks, then drains every queued P2P packet this frame.
		SteamClient.RunCallbacks();

		while (SteamNetworking.IsP2PPacketAvailable())
		{
			var packet = SteamNetworking.ReadP2PPacket();
			if (packet != null)
			{
				HandleMessageFrom(packet.Value.SteamId, packet.Value.Data);
			}
		}
	}

	/// <summary>
	/// Creates a 10-second mono clip at 44100 Hz (441000 samples) that voice chunks are written
	/// into; audioSource is set only here.
	/// </summary>
	public void CreateAudioClip() {
		int sampleRate = 44100;
		audioSource = GetComponent<AudioSource> ();
		audioSource.clip = AudioClip.Create("test", 10*sampleRate, 1, sampleRate, false);
	}

	void HandleMessageFrom(SteamId steamid, byte[] bytes)
	{
		// voice
		if (bytes[bytes.Length - 1] == 0) 
		{
			// Voice layout is float samples, then a 4-byte int offset, then the 0 tag; a 4005-byte
			// packet holds (4005-5)/4 = 1000 samples.
			float[] voice = new float[(bytes.Length - 5) / sizeof(float)];
			Buffer.BlockCopy(bytes, 0, voice, 0, bytes.Length - 5);
			byte[] positionBytes = new byte[4];
			Buffer.BlockCopy(bytes, bytes.Length - 5, positionBytes, 0, 4);
			// The offset places the samples at their position in the clip, so chunks land where
			// the sender wrote them.
			int position = System.BitConverter.ToInt32(positionBytes, 0);
			audioSource.clip.SetData(voice, position);
			if (!audioSource.isPlaying) 
			{
				audioSource.Play();
			}
		}
		// slide
		else if (bytes[bytes.Length - 1] == 1)
		{
			// Strips the trailing 1 so subscribers receive the bare JPG bytes.
			byte[] msgByte = new byte[bytes.Length - 1];
			Buffer.BlockCopy(bytes, 0, msgByte, 0, bytes.Length - 1);
			OnSlideReceived(msgByte);
		}
	}

	void OnLobbyChatMessage( Lobby lobby, Friend friend, string message )
    {
        if (friend.Id == SteamClient.SteamId) return;
		string[] parts = message.Split('|');
		// instantiate
		if( parts[1] == "instantiate" )
		{
            Debug.Log(message);
            // Skips senders whose avatar already exists, since existing members each announce
            // themselves whenever someone joins.
            if (GameObject.Find(parts[0])!=null) return;
			// parts[2] is loaded as a Resources path. The spawned object is renamed to the
			// sender's SteamId so that transform messages and leave events can find it.
			GameObject temp = (GameObject)Instantiate(Resources.Load(parts[2]));
			temp.name = parts[0];
			string[] vecS = parts[3].Split('/');
			Vector3 vecP = new Vector3(float.Parse(vecS[0], CultureInfo.InvariantCulture),float.Parse(vecS[1], CultureInfo.InvariantCulture),float.Parse(vecS[2], CultureInfo.InvariantCulture));
			string[] vecstr = parts[4].Split('/');
			Vector3 vecE = new Vector3(float.Parse(vecstr[0], CultureInfo.InvariantCulture),float.Parse(vecstr[1], CultureInfo.InvariantCulture),float.Parse(vecstr[2], CultureInfo.InvariantCulture));
			temp.transform.position = vecP;
			temp.transform.eulerAngles = vecE;
			temp.GetComponent<Character>().SetNickname(parts[5]);
			Debug.Log("Instantiated");
        }
		// transform
		else if( parts[1] == "transform" )
		{
			// Transform format is senderId|transform|x/y/z|ex/ey/ez|state, where state is an int
			// passed to the Animator's "state" parameter.
			GameObject temp = GameObject.Find(parts[0]);
			string[] vecS = parts[2].Split('/');
			Vector3 vecP = new Vector3(float.Parse(vecS[0], CultureInfo.InvariantCulture),float.Parse(vecS[1], CultureInfo.InvariantCulture),float.Parse(vecS[2], CultureInfo.InvariantCulture));
			temp.transform.position = vecP;
			string[] vecK = parts[3].Split('/');
			Vector3 vecR = new Vector3(float.Parse(vecK[0], CultureInfo.InvariantCulture),float.Parse(vecK[1], CultureInfo.InvariantCulture),float.Parse(vecK[2], CultureInfo.InvariantCulture));
			temp.transform.eulerAngles = vecR;
			temp.GetComponent<Animator>().SetInteger("state", int.Parse(parts[4]));
		}
	}

	private void OnDestroy()
	{
		// Shuts Steam down when this persistent object is destroyed, then removes every
		// subscription made in Start.
		SteamClient.Shutdown();
		SteamMatchmaking.OnChatMessage -= OnLobbyChatMessage;
		SteamMatchmaking.OnLobbyEntered -= OnLobbyEntered;
        SteamMatchmaking.OnLobbyMemberJoined -= OnLobbyMemberJoined;
		SteamMatchmaking.OnLobbyMemberLeave -= OnLobbyMemberLeave;
		SteamNetworking.OnP2PSessionRequest -= OnP2PSessionRequest;
	}

	public bool InitClient()
	{
		try
		{
			// Init throws when Steam cannot start, and the catch turns that into false for the
			// caller.
			SteamClient.Init(480, true);
			return true;
		}
		catch
		{
			return false;
		}
	}
	
	public async Task CreateLobby()
	{
		try
		{
			// Requests a lobby for up to 20 members; a null result leaves onLobby and lobby
			// unchanged.
			var aux = await SteamMatchmaking.CreateLobbyAsync(20);
			if (!aux.HasValue)
			{
				Debug.Log("Couldn't join lobby!");
				return;
			}
			else
			{
				onLobby = true;
                lobby = aux.Value;
				Debug.Log($"lobby id: {lobby.Id}");
				Debug.Log($"members: {lobby.MemberCount}/{lobby.MaxMembers}");
				await Task.Delay(1000);
			}
		}
		catch
		{
			Debug.Log("Unable to create lobby.");
		}
	}

	public async Task JoinLobby(SteamId lobbyId)
	{
		var auxLobby = await SteamMatchmaking.JoinLobbyAsync(lobbyId);
		if (!auxLobby.HasValue)
		{
			Debug.Log("Couldn't join lobby!");
			return;
		}
		lobby = auxLobby.Value;
		// onLobby is set only when the joined lobby reports at least one member.
		if (lobby.MemberCount > 0)
		{
			onLobby = true;
		}
        Debug.Log($"lobby id: {lobby.Id}");
		Debug.Log($"members: {lobby.MemberCount}/{lobby.MaxMembers}");
		await Task.Delay(1000);
	}

	public void SendVoiceToMembers(byte[] voiceBytes)
	{
		// Sends reliably on channel 0 to every member except this client; Projector also uses it
		// for slide packets.
		foreach (var member in lobby.Members)
		{
			if (member.Id != SteamClient.SteamId)
			{
				SteamNetworking.SendP2PPacket(member.Id, voiceBytes, voiceBytes.Length, 0, P2PSend.Reliable);
			}
		}
	}
}
