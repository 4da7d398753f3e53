// Stand-in for Facepunch.Steamworks 0.x's achievements (Steam isn't here: none is known or unlocked).
using System;

namespace Facepunch.Steamworks
{
    public partial class Achievements
    {
        internal Achievements(Client client)
        {
        }

        /// <summary>Raised when Steam has sent the achievement list; never, without Steam.</summary>
        public event Action OnUpdated;
        public event Action<Achievement> OnAchievementStateChanged;

        private readonly Achievement[] all = new Achievement[0];

        /// <summary>Null: no achievement is known.</summary>
        public Achievement Find(string identifier)
        {
            foreach (Achievement achievement in all)
            {
                if (achievement.Id == identifier)
                {
                    return achievement;
                }
            }
            return null;
        }

        /// <summary>False: nothing can be unlocked without Steam.</summary>
        public bool Trigger(string identifier, bool apply = true)
        {
            return false;
        }

        public bool Reset(string identifier)
        {
            return false;
        }
    }

    public partial class Achievement
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
        public bool State { get; private set; }
    }
}
