using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// A timeline track for transform items
	/// </summary>
	[TimelineTrack("Transform Track", TimelineTrackGenre.CharacterTrack, CutsceneItemGenre.TransformItem)]
	public class TransformTrack : ActorItemTrack
	{
		/// <summary>
		/// Chains to the base only; the attribute above sets which item genre this track accepts.
		/// </summary>
		public TransformTrack():base()
		{ }
	}
}
