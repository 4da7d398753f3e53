/*
 * On enable, plays one listed animator state: online, states rotate through a static counter
 * shared by every instance; otherwise one is picked at random.
 */
using UnityEngine;


public class PlayAnimationRandom : MonoBehaviour {
	
	public Animator animator;
	
	public string[] allPossibleAnims;
	
	public static int onlineCpt;
    
    private void OnEnable()
    {
        if (!animator)
        {
            animator = GetComponent<Animator>();
        }

        if (animator != null && allPossibleAnims.Length > 0 )
        {
            if (PlayerNetSpawner.isOnline)
            {
                // With three names, successive enables across all instances play indexes 0, 1, 2,
                // 0.
                animator.Play(allPossibleAnims[onlineCpt % allPossibleAnims.Length]);
                onlineCpt++;
            }
            else
            { 
                // The integer Random.Range excludes its upper bound, so the index stays in range.
                animator.Play(allPossibleAnims[Random.Range(0, allPossibleAnims.Length)]);
            }
        }
    }
}
