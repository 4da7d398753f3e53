/*
 * Every frame, even in edit mode, passes the inspector fog mask and fog alpha to FogHoover.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimateFogMask : MonoBehaviour {

    public Vector4 fogMask;
	public float fogAlphaGlobal;
	
	void Update ()
    {
        FogHoover.SetGlobalVector("FogMask", fogMask);
		FogHoover.SetGlobalFloat("FogAlphaGlobal", fogAlphaGlobal);
    }
}
