using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// A track group used for multiple actor groups (such as randomizers)
    /// </summary>
    [TrackGroup("MultiActor Track Group", TimelineTrackGenre.MultiActorTrack)]
    public class MultiActorTrackGroup : TrackGroup
    {
        //The list of actors
        [SerializeField]
        private List<Transform> actors = new List<Transform>();

        /// <summary>
        /// The actors which this actor group is attached to
        /// </summary>
        public List<Transform> Actors
        {
            // Hands out the live list, so callers that edit it change this group's actors
            // directly.
            get { return actors; }
            // Null is accepted and replaces the list, so readers of Actors must handle null.
            set { actors = value; }
        }
    }
}
