// Stand-in for Facepunch.Steamworks and the Steam client, written from the game's calls. Steam is open when
// STEAM_USER names the signed-in player. Lobbies (members and chat) and P2P packets are files in a folder under
// the system's temp folder, so every copy of the game on this machine meets in them. Events are raised in
// SteamClient.RunCallbacks, on the caller's thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public record struct SteamId(ulong Value)
    {
        public static implicit operator SteamId(ulong value) => new(value);
        public static implicit operator ulong(SteamId id) => id.Value;
        public override string ToString() => Value.ToString();
    }

    public record struct Friend(SteamId Id, string Name)
    {
        public bool IsMe => Id == SteamClient.SteamId;
    }

    public enum P2PSend { Reliable }

    public static class SteamClient
    {
        public static string Name { get; private set; }
        public static SteamId SteamId { get; private set; }
        internal static readonly Queue<Action> callbacks = new();

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            Name = Environment.GetEnvironmentVariable("STEAM_USER");
            if (string.IsNullOrEmpty(Name)) throw new Exception("Steam is not running");
            // The id is worked out from a hash of the name in this stub, so the same name always
            // gives the same id, instead of the signed-in account's id.
            SteamId = 76561197960265728UL + (uint)Name.Aggregate(17, (h, c) => h * 31 + c);
            SteamNetworking.Open();
        }

        /// <summary>Raises the events of what the other copies did since the last call; one that throws leaves the rest for the next call.</summary>
        public static void RunCallbacks()
        {
            if (Name == null) return;
            SteamMatchmaking.Poll();
            SteamNetworking.Poll();
            while (callbacks.TryDequeue(out var callback)) callback();
        }

        public static void Shutdown()
        {
            SteamMatchmaking.current?.Leave();
            callbacks.Clear();
            Name = null;
        }
    }

    /// <summary>The folder that the copies share, and its lock.</summary>
    static class Store
    {
        internal static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "steam-stand-in")).FullName;

        internal static T Locked<T>(Func<T> work)
        {
            FileStream fileLock = null;
            while (fileLock == null)
            {
                try { fileLock = new FileStream(Path.Combine(Root, "lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) { Thread.Sleep(1); }
            }
            using (fileLock) return work();
        }
    }

    public struct Lobby
    {
        public SteamId Id { get; }
        internal Lobby(SteamId id) => Id = id;
        internal string Dir => Path.Combine(Store.Root, "lobby-" + Id);
        internal string MembersFile => Path.Combine(Dir, "members");
        internal string ChatFile => Path.Combine(Dir, "chat");

        /// <summary>
        /// Any Lobby value reports the members of the lobby joined last in this stub, whatever its
        /// Id, while Steamworks asks Steam about the lobby with that Id.
        /// </summary>
        public IEnumerable<Friend> Members => SteamMatchmaking.members;
        public int MemberCount => SteamMatchmaking.members.Count;
        public int MaxMembers => int.Parse(File.ReadAllText(Path.Combine(Dir, "max")));
        /// <summary>
        /// The owner here is whichever member is listed first, or an empty Friend when there are
        /// none, while Steam itself keeps track of the lobby owner.
        /// </summary>
        public Friend Owner => SteamMatchmaking.members.FirstOrDefault();

        internal List<Friend> ReadMembers() => File.ReadAllLines(MembersFile).Select(l => l.Split('\t')).Select(p => new Friend(ulong.Parse(p[0]), p[1])).ToList();

        public bool SendChatString(string message)
        {
            var line = $"{SteamClient.SteamId}\t{SteamClient.Name}\t{Convert.ToBase64String(Encoding.UTF8.GetBytes(message))}\n";
            var lobby = this;
            return Store.Locked(() => { File.AppendAllText(lobby.ChatFile, line); return true; });
        }

        public void Leave()
        {
            var lobby = this;
            Store.Locked(() =>
            {
                var rest = lobby.ReadMembers().Where(f => !f.IsMe).Select(f => $"{f.Id}\t{f.Name}").ToList();
                if (rest.Count == 0) Directory.Delete(lobby.Dir, true);
                else File.WriteAllLines(lobby.MembersFile, rest);
                return 0;
            });
            SteamMatchmaking.current = null;
            SteamMatchmaking.members.Clear();
        }
    }

    public static class SteamMatchmaking
    {
        public static event Action<Lobby, Friend, string> OnChatMessage;
        public static event Action<Lobby> OnLobbyEntered;
        public static event Action<Lobby, Friend> OnLobbyMemberJoined;
        public static event Action<Lobby, Friend> OnLobbyMemberLeave;
        internal static Lobby? current;
        internal static List<Friend> members = new();
        static long chatRead;

        public static Task<Lobby?> CreateLobbyAsync(int maxMembers = 100)
        {
            var lobby = new Lobby((ulong)Random.Shared.NextInt64(1L << 52, 1L << 53));
            Directory.CreateDirectory(lobby.Dir);
            File.WriteAllText(Path.Combine(lobby.Dir, "max"), maxMembers.ToString());
            File.WriteAllText(lobby.ChatFile, "");
            File.WriteAllText(lobby.MembersFile, "");
            return JoinLobbyAsync(lobby.Id);
        }

        /// <summary>No lobby of that id: no value. A member gets only the chat sent after joining.</summary>
        public static Task<Lobby?> JoinLobbyAsync(SteamId lobbyId)
        {
            var lobby = new Lobby(lobbyId);
            var joined = Store.Locked(() =>
            {
                // The max file is never checked, so a full lobby still takes a new member in this
                // stub, while Steam refuses to enter a full lobby.
                if (!File.Exists(lobby.MembersFile)) return false;
                File.AppendAllText(lobby.MembersFile, $"{SteamClient.SteamId}\t{SteamClient.Name}\n");
                members = lobby.ReadMembers();
                chatRead = new FileInfo(lobby.ChatFile).Length;
                return true;
            });
            if (!joined) return Task.FromResult<Lobby?>(null);
            current = lobby;
            SteamClient.callbacks.Enqueue(() => OnLobbyEntered?.Invoke(lobby));
            return Task.FromResult<Lobby?>(lobby);
        }

        internal static void Poll()
        {
            if (current is not Lobby lobby) return;
            var (now, chat) = Store.Locked(() =>
            {
                using var file = new FileStream(lobby.ChatFile, FileMode.Open, FileAccess.Read);
                file.Position = chatRead;
                var text = new StreamReader(file).ReadToEnd();
                chatRead = file.Length;
                return (lobby.ReadMembers(), text);
            });
            foreach (var f in now.Except(members)) SteamClient.callbacks.Enqueue(() => OnLobbyMemberJoined?.Invoke(lobby, f));
            foreach (var f in members.Except(now)) SteamClient.callbacks.Enqueue(() => OnLobbyMemberLeave?.Invoke(lobby, f));
            members = now;
            foreach (var p in chat.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('\t')))
                SteamClient.callbacks.Enqueue(() => OnChatMessage?.Invoke(lobby, new Friend(ulong.Parse(p[0]), p[1]), Encoding.UTF8.GetString(Convert.FromBase64String(p[2]))));
        }
    }

    public static class SteamNetworking
    {
        public static event Action<SteamId> OnP2PSessionRequest;
        static readonly HashSet<SteamId> accepted = new(), requested = new();
        static int sent;

        static string Inbox(SteamId id) => Path.Combine(Store.Root, "p2p-" + id);
        static SteamId Sender(string file) => ulong.Parse(Path.GetFileNameWithoutExtension(file).Split('-')[2]);
        static IEnumerable<string> Packets() => Directory.GetFiles(Inbox(SteamClient.SteamId), "*.bin").Order().Where(f => accepted.Contains(Sender(f)));

        /// <summary>A new session: an empty inbox, no one accepted.</summary>
        internal static void Open()
        {
            var inbox = Directory.CreateDirectory(Inbox(SteamClient.SteamId));
            foreach (var f in inbox.GetFiles()) f.Delete();
            accepted.Clear();
            requested.Clear();
        }

        /// <summary>
        /// The channel and send type are ignored and the result is always true, while Steamworks
        /// sends on the given channel and can return false.
        /// </summary>
        public static bool SendP2PPacket(SteamId steamid, byte[] data, int length = -1, int nChannel = 0, P2PSend sendType = P2PSend.Reliable)
        {
            var inbox = Directory.CreateDirectory(Inbox(steamid)).FullName;
            var temp = Path.Combine(inbox, Guid.NewGuid() + ".tmp");
            File.WriteAllBytes(temp, data[..(length < 0 ? data.Length : length)]);
            File.Move(temp, Path.Combine(inbox, $"{DateTime.UtcNow.Ticks:D19}{Interlocked.Increment(ref sent):D9}-{Environment.ProcessId}-{SteamClient.SteamId}.bin"));
            return true;
        }

        public static bool AcceptP2PSessionWithUser(SteamId user)
        {
            accepted.Add(user);
            return true;
        }

        public static bool IsP2PPacketAvailable(int channel = 0) => Packets().Any();

        /// <summary>
        /// The channel argument is ignored, so packets of every channel come out of one queue,
        /// while Steamworks reads only the given channel.
        /// </summary>
        public static P2Packet? ReadP2PPacket(int channel = 0)
        {
            var file = Packets().FirstOrDefault();
            if (file == null) return null;
            var data = File.ReadAllBytes(file);
            File.Delete(file);
            return new P2Packet { SteamId = Sender(file), Data = data };
        }

        /// <summary>A packet from someone new asks for a session first.</summary>
        internal static void Poll()
        {
            foreach (var f in Directory.GetFiles(Inbox(SteamClient.SteamId), "*.bin"))
            {
                var sender = Sender(f);
                if (requested.Add(sender)) SteamClient.callbacks.Enqueue(() => OnP2PSessionRequest?.Invoke(sender));
            }
        }
    }
}

namespace Steamworks.Data
{
    public struct P2Packet
    {
        public SteamId SteamId;
        public byte[] Data;
    }
}
