// Stand-in for Facepunch.Steamworks 0.x's friends and avatars (Steam isn't here: no friend is known, no avatar loads).
using System;

namespace Facepunch.Steamworks
{
    public partial class Friends
    {
        public enum AvatarSize
        {
            Small,
            Medium,
            Large
        }

        private readonly Client client;

        internal Friends(Client client)
        {
            this.client = client;
        }

        /// <summary>Raised when a friend invites the user to a game; never, without Steam.</summary>
        public event Action<SteamFriend, string> OnInvitedToGame;

        /// <summary>The friend entry for this id; without Steam its name is unknown and it has no avatar.</summary>
        public SteamFriend Get(ulong steamid)
        {
            return new SteamFriend(this, steamid);
        }

        /// <summary>Steam's answer for a user it knows nothing about.</summary>
        public string GetName(ulong steamid)
        {
            return "[unknown]";
        }

        /// <summary>No avatar can be loaded: the callback gets null at once.</summary>
        public void GetAvatar(AvatarSize size, ulong steamid, Action<Image> callback)
        {
            if (callback != null)
            {
                callback(null);
            }
        }

        /// <summary>The avatar already loaded; none is.</summary>
        internal Image GetCachedAvatar(AvatarSize size, ulong steamid)
        {
            return null;
        }
    }

    public partial class SteamFriend
    {
        private readonly Friends friends;

        internal SteamFriend(Friends friends, ulong id)
        {
            this.friends = friends;
            Id = id;
        }

        public ulong Id { get; private set; }

        public string Name
        {
            get { return friends.GetName(Id); }
        }

        /// <summary>Null: no avatar is loaded without Steam.</summary>
        public Image GetAvatar(Friends.AvatarSize size)
        {
            return friends.GetCachedAvatar(size, Id);
        }
    }

    /// <summary>An RGBA image, 8 bits a channel, rows from the top.</summary>
    public partial class Image
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public byte[] Data { get; internal set; }

        public Color GetPixel(int x, int y)
        {
            if (Data == null || x < 0 || y < 0 || x >= Width || y >= Height)
            {
                throw new ArgumentOutOfRangeException("x,y", "pixel " + x + "," + y + " is outside the " + Width + "x" + Height + " image");
            }
            int i = (y * Width + x) * 4;
            Color color = new Color();
            color.r = Data[i];
            color.g = Data[i + 1];
            color.b = Data[i + 2];
            color.a = Data[i + 3];
            return color;
        }
    }

    public partial struct Color
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;
    }
}
