/*
 * Forwards named play and cross-fade requests to a legacy Animation component, and ignores them
 * while no component is available.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AnimationPlayer : MonoBehaviour
{
    public Animation animationComp;
    // Start is called before the first frame update
    void Start()
    {
        // Keeps a component assigned in the inspector and looks one up on this object only when
        // the field is empty.
        if(animationComp == null) {
            animationComp = GetComponent<Animation>();
        
        }
    }

    public void PlayAnimation(string toPlay) {
        if(animationComp) {
            animationComp.Play(toPlay);
        }
    }
     /// <summary>
     /// Starts the clip only after the animations already playing have finished.
     /// </summary>
     public void PlayAnimationQueued(string toPlay) {
        if(animationComp) {
            animationComp.PlayQueued(toPlay);
        }
        
    }
    /// <summary>
    /// The time argument is the fade length in seconds.
    /// </summary>
    public void CrossFade(string toPlay, float time) {
        if(animationComp) {
            animationComp.CrossFade(toPlay, time);
        }
    }

    public void CrossFadeQueued(string toPlay, float time) {
        if(animationComp) {
            animationComp.CrossFadeQueued(toPlay, time);
        }
    }


}
