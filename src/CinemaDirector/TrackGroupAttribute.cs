using System;
using System.Collections.Generic;

namespace CinemaDirector
{
    /// <summary>
    /// An attribute containing information about valid track groups. Can be put on TrackGroup children
    /// to specify valid track groups in the editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TrackGroupAttribute : Attribute
    {
        private string label;
        private List<TimelineTrackGenre> trackGenres = new List<TimelineTrackGenre>();

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="label">The label displayed in the editor</param>
        /// <param name="TrackGenres">The track generes which the group can accept</param>
        public TrackGroupAttribute(string label, params TimelineTrackGenre[] TrackGenres)
        {
            this.label = label;
            // Copies the params values, so later changes to the caller's array don't alter the
            // allowed genres. With no genres given, the group accepts none; a null array throws
            // here.
            this.trackGenres.AddRange(TrackGenres);
        }

        /// <summary>
        /// The label applied to the track group in the editor
        /// </summary>
        public string Label
        {
            get { return label; }
        }

        /// <summary>
        /// the track genres which the specific track group can accept
        /// </summary>
        public TimelineTrackGenre[] AllowedTrackGenres
        {
            // Builds a new array on every call, so callers can't change the stored genres; cache
            // it when reading in a loop.
            get { return trackGenres.ToArray(); }
        }
    }
}
