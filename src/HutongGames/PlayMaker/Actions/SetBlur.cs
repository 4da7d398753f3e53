/*
 * Moves a GameObject onto the BackgroundArt layer when activate is true, or onto the Art layer
 * when it is false, then finishes on the same frame. For an object with a Custom2DController, only
 * the controller's graphics object changes layer, not the root. Setting layer affects that one
 * object only, not its children.
 */
using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Move a gameObject or a controller graphics to a blurred or unblurred layer.
	/// </summary>
	[ActionCategory("Magic/General")]
	[Tooltip("Blur or unblur a gameObject or a controller.")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class SetBlur : FsmStateAction
	{
		[RequiredField]
		public FsmGameObject targetObject;
		public FsmBool activate;
		
		public override void OnEnter()
		{
			GameObject go = targetObject.Value;
			
			if(go != null)
			{
				SetGameObjectBlur(go);
			}
			

			Finish();
		}


        private int GetLayer()
        {
            // LayerMask.NameToLayer returns -1 when the layer name is not defined in the project.
            return activate.Value ? LayerMask.NameToLayer("BackgroundArt") : LayerMask.NameToLayer("Art");
        }

        private void SetGameObjectBlur(GameObject go)
		{
            Custom2DController controller = go.GetComponent<Custom2DController>();
            if (controller != null)
            {
                controller.graphics.layer = GetLayer();
            }
            else
            {
                go.layer = GetLayer();
            }
		}
    }
}
