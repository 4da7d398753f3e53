/*
 * When the component starts, in edit mode too, it logs every PlayMaker Activate action found in an
 * FSM with states. The search uses Resources.FindObjectsOfTypeAll, so it also sees inactive
 * objects, and it skips objects for which IsPrefabV2 is true.
 */
using UnityEngine;
using System.Linq;
using Magic.Helpers;

[ExecuteInEditMode]
public class DebugHelp : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
        var activations = Resources.FindObjectsOfTypeAll<PlayMakerFSM>()
            .Where(fsm => fsm != null && fsm.Fsm != null && !fsm.gameObject.IsPrefabV2() && fsm.FsmStates != null &&
                          fsm.FsmStates.Count() > 0 &&
                          fsm.FsmStates.AnyCustom(state => state.Actions != null && state.Actions.OfType<HutongGames.PlayMaker.Actions.Activate>().Count() > 0))
            .SelectMany(fsm => fsm.FsmStates.SelectMany(state => state.Actions.OfType<HutongGames.PlayMaker.Actions.Activate>()));
        for (int i = 0; i < activations.Count(); i++)
        {
            var activation = activations.ElementAt(i);
            if (activation != null)
            {
                // The path runs from the owning object up to its root, for example "Door / Room /
                // Level".
                string s = activation.Fsm.GameObject.name;
                var currentParent = activation.Fsm.GameObject.transform.parent;
                while (currentParent)
                {
                    s += " / " + currentParent.name;
                    currentParent = currentParent.parent;
                }

                MagicDebug.DebugLog(" activate : " + s);
            }
        }
    }
	
	// Update is called once per frame
	void Update ()
	{
	    
	}
}
