// Stand-in for Steam and the Steamworks API that the plugins call: lobbies, matchmaking and
// friends' avatars, held in this process. Every task completes at once.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public struct SteamId
    {
        public ulong Value;

        public static implicit operator SteamId(ulong value)
        {
            return new SteamId { Value = value };
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public enum RoomEnter
    {
        Success = 1,
        DoesntExist,
        NotAllowed,
        Full
    }

    public struct Friend
    {
        private readonly Image? avatar;

        public Friend(string name, Image? avatar = null)
        {
            Name = name;
            this.avatar = avatar;
        }

        public string Name { get; }

        public Task<Image?> GetMediumAvatarAsync()
        {
            return Task.FromResult(avatar);
        }
    }

    public struct LobbyQuery
    {
        public LobbyQuery FilterDistanceWorldwide()
        {
            return this;
        }

        public Task<Lobby[]> RequestAsync()
        {
            return Task.FromResult(SteamMatchmaking.lobbies.Where(lobby => lobby.IsPublic).ToArray());
        }
    }

    public static class SteamMatchmaking
    {
        internal static readonly List<Lobby> lobbies = new List<Lobby>();

        /// <summary>
        /// This player, who owns the lobbies it creates.
        /// </summary>
        private static readonly Friend player = new Friend("Player");

        public static LobbyQuery LobbyList => new LobbyQuery();

        public static Task<Lobby?> CreateLobbyAsync(int maxMembers)
        {
            return Task.FromResult<Lobby?>(new Lobby(player, maxMembers));
        }

        public static async Task<Lobby?> JoinLobbyAsync(SteamId lobbyId)
        {
            foreach (Lobby lobby in lobbies.Where(lobby => lobby.Id.Value == lobbyId.Value))
            {
                return await lobby.Join() == RoomEnter.Success ? lobby : null;
            }
            return null;
        }
    }
}

namespace Steamworks.Data
{
    public struct Image
    {
        public uint Width;
        public uint Height;
        public byte[] Data;
    }

    /// <summary>
    /// Every copy shares one state, so every copy acts on the same lobby.
    /// </summary>
    public struct Lobby
    {
        private static ulong lastId = 109775240000000000;
        private readonly State state;

        /// <summary>
        /// A new lobby of the given owner, not public and not joinable until told.
        /// </summary>
        public Lobby(Friend owner, int maxMembers)
        {
            state = new State { Id = ++lastId, Owner = owner, MaxMembers = maxMembers, MemberCount = 1 };
            SteamMatchmaking.lobbies.Add(this);
        }

        public SteamId Id => state.Id;

        public Friend Owner => state.Owner;

        public int MemberCount => state.MemberCount;

        public int MaxMembers => state.MaxMembers;

        internal bool IsPublic => state.IsPublic;

        public string GetData(string key)
        {
            return state.Data.TryGetValue(key, out string value) ? value : "";
        }

        public bool SetData(string key, string value)
        {
            state.Data[key] = value;
            return true;
        }

        public bool SetPublic()
        {
            state.IsPublic = true;
            return true;
        }

        public bool SetJoinable(bool joinable)
        {
            state.Joinable = joinable;
            return true;
        }

        /// <summary>
        /// This player joins, when the lobby is joinable and not full.
        /// </summary>
        public Task<RoomEnter> Join()
        {
            if (!state.Joinable)
            {
                return Task.FromResult(RoomEnter.NotAllowed);
            }
            if (!state.Joined)
            {
                if (state.MemberCount >= state.MaxMembers)
                {
                    return Task.FromResult(RoomEnter.Full);
                }
                state.Joined = true;
                state.MemberCount++;
            }
            return Task.FromResult(RoomEnter.Success);
        }

        public void Leave()
        {
            if (state.Joined)
            {
                state.Joined = false;
                state.MemberCount--;
            }
        }

        private class State
        {
            public SteamId Id;
            public Friend Owner;
            public int MemberCount;
            public int MaxMembers;
            public bool IsPublic;
            public bool Joinable;
            public bool Joined;
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        }
    }
}
