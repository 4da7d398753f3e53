/*
 * Sets the type string on the GroundFXInfo component of a chosen GameObject, which defaults to the
 * FSM owner, then finishes on the same frame. If the target does not pass UpdateCache, or has no
 * GroundFXInfo, nothing changes. newType is copied as is, with no check of its value.
 */
using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Change the ground type used by character FX
    /// </summary>
    [ActionCategory("Magic/LD")]
    [Tooltip("Change ground type for CharacterFX.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class ChangeGroundType : ComponentAction<GroundFXInfo>
    {
        [RequiredField]
        public FsmOwnerDefault targetGround;


        public string newType;

        public override void OnEnter()
        {
            var myObj = Fsm.GetOwnerDefaultTarget(targetGround);
            if (UpdateCache(myObj))
            {
                // The component is fetched again with GetComponent, and a null result is
                // tolerated.
                GroundFXInfo ground = myObj.GetComponent<GroundFXInfo>();
                if (ground != null)
                {
                    ground.type = newType;
                }
            }
            Finish();
        }
    }
}
