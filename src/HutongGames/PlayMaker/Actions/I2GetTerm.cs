/*
 * PlayMaker action that, on state entry, reads the primary and secondary terms from the Localize
 * component on the target GameObject into FSM string variables, then finishes.
 */
using UnityEngine;
using I2.Loc;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("I2 Localization")]
	[Tooltip("Get the localization Terms")]
	public class I2GetTerm : FsmStateAction
	{
        [RequiredField]
        [CheckForComponent(typeof(Localize))]
        [Tooltip("Game Object with Localize Component.")]
        public FsmOwnerDefault gameObject;

        [Tooltip("The Primary Term (e.g. text, sprite name, etc)")]
        [UIHint(UIHint.Variable)]
        public FsmString PrimaryTerm;
        
        [Tooltip("The secondary term (e.g. font)")]
        [UIHint(UIHint.Variable)]
        public FsmString SecondaryTerm;

        Localize localize;

		public override void Reset ()
		{
			gameObject = null;
			PrimaryTerm = null;
			SecondaryTerm = null;
		}

		public override void OnEnter()
		{
            // Resolves either the FSM's owner or the explicitly chosen GameObject, according to
            // the FsmOwnerDefault setting.
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go!=null)
                localize = go.GetComponent<Localize>();

			// When no Localize component is found, the outputs keep their previous values and the
			// action still finishes.
			if (localize != null)
            {
				if (!PrimaryTerm.IsNone)
					PrimaryTerm.Value = localize.Term;

                if (!SecondaryTerm.IsNone)
                    SecondaryTerm.Value = localize.SecondaryTerm;
            }

			Finish();
		}
	}
}
