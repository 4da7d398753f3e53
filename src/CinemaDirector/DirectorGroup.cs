using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// This is the main track group for a timeline. All tracks will be contained
    /// within this group.
    /// </summary>
    [TrackGroup("Director Group", TimelineTrackGenre.GlobalTrack)]
    public sealed class DirectorGroup : TrackGroup
    {
    }
}
