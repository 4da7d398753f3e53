/*
 * Starts a camera shake of the chosen type and preset, or stops the current shake when startShake
 * is false, and finishes in the same frame. When overrideMovementCurves is set, duration and curve
 * go into an override preset passed with the call.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/Camera")]
    [Tooltip("Triggers or stops a camera shake.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class ShakeCamera : FsmStateAction
	{
        [ObjectType(typeof(ShakeCam.ShakeCamType))]
		public FsmEnum type;

        /// <summary>
        /// The Shakepresets!
        /// </summary>
        [ObjectType(typeof(ShakeCam.ShakeCamPreset))]
        public FsmEnum preset = ShakeCam.ShakeCamPreset.normal;

		public bool overrideMovementCurves = false;

		public FsmFloat duration;

		public FsmAnimationCurve curve;
        
        public bool startShake = true;

        public override void OnPreprocess()
        {
            Fsm.HandleFixedUpdate = false;
        }

        public override void OnEnter()
		{
			if(startShake){
				ShakeCam.OverridePreset overridePreset = null;
				// Without the override, null is passed in place of the override preset.
				if(overrideMovementCurves){
					overridePreset = new ShakeCam.OverridePreset ();
					overridePreset.duration = duration.Value;
					overridePreset.envelope = curve.curve;
				}
				//Shakepresets
				ShakeCam.ShakeCamInstance.StartCamShakeType((ShakeCam.ShakeCamType)type.Value, (ShakeCam.ShakeCamPreset)preset.Value, null, overridePreset);
            }
			
			else
			ShakeCam.ShakeCamInstance.StopCamShake();
            Finish();
        }

    }
}
