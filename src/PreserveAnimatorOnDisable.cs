/*
 * Keeps Animator parameter values across a disable and re-enable. OnAnimDisable snapshots each
 * int, float and bool parameter into a list, and the next OnEnable writes them back and empties
 * the list. OnAnimDisable must be called before the object is disabled, and only after Start has
 * cached the Animator.
 */
using UnityEngine;
using System.Collections.Generic;

public class PreserveAnimatorOnDisable : MonoBehaviour {

	private Animator anim;

	//Store the current values of the parameters
	private List<AnimParam> parms = new List<AnimParam>();
	private class AnimParam
	{
		public AnimatorControllerParameterType type;
		public string paramName;
		private object data;

        public AnimParam(Animator anim, string paramName, AnimatorControllerParameterType type)
        {
            this.type = type;
            this.paramName = paramName;

            // Trigger parameters match no case, so their data stays null, and the restore switch
            // skips them as well.
            switch (type)
            {
                case AnimatorControllerParameterType.Int:
                    data = anim.GetInteger(paramName);
                    break;
                case AnimatorControllerParameterType.Float:
                    data = anim.GetFloat(paramName);
                    break;
                case AnimatorControllerParameterType.Bool:
                    data = anim.GetBool(paramName);
                    break;
            }
        }

        public object getData()
        {
            return data;
        }

    }
	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator>();
	}
	
	//Set the current values to restore later
	public void OnAnimDisable()
	{
		
		// Each call appends to the list. Two calls before OnEnable store two snapshots, and
		// restoring applies them in order, so the later values win.
		for(int i=0; i<anim.parameters.Length; i++)
		{
			AnimatorControllerParameter parameter = anim.parameters[i];
			
			AnimParam parm = new AnimParam(anim, parameter.name, parameter.type);
			parms.Add( parm );
		}
	}
	
	//Restore the saved variables
	void OnEnable()
	{
		// On the first enable, which runs before Start, the list is empty, so the still-null
		// Animator is never touched.
		foreach(AnimParam parm in parms)
		{
			switch(parm.type)
			{
			case AnimatorControllerParameterType.Int:
				// The unboxing casts succeed because each value was boxed from the getter that
				// matches the same parameter type.
				anim.SetInteger( parm.paramName, (int)parm.getData());
				break;
			case AnimatorControllerParameterType.Float:
				anim.SetFloat( parm.paramName, (float)parm.getData());
				break;
			case AnimatorControllerParameterType.Bool:
				anim.SetBool( parm.paramName, (bool)parm.getData());
				break;
			}
		}
		//Clear the parameter list
		parms.Clear();

	}

}
