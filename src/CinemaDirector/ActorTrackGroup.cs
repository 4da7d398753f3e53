using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// A track group used for actor groups (such as characters)
    /// </summary>
    [TrackGroup("Actor Track Group", TimelineTrackGenre.ActorTrack)]
    public class ActorTrackGroup : TrackGroup
    {
        //The actor of the group
        [SerializeField]
        private Transform actor = null;

        /// <summary>
        /// The actor which this actor group is attached to
        /// </summary>
        public Transform Actor
        {
            get { return actor; }
            // No check on assignment; null leaves the group without an actor.
            set { actor = value; }
        }
    }
}
