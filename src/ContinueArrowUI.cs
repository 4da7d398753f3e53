/*
 * Shows a left or right continue arrow at a vertical offset and fades its CanvasGroup alpha in or
 * out through MagicAnimation, keeping one fade coroutine at a time. Pause and UnPause hide it
 * instantly and then restore the alpha it had.
 */
using Magic.Helpers;
using UnityEngine;

public class ContinueArrowUI : MonoBehaviour
{
    public enum arrowDirection { Right, Left};

    public GameObject leftArrow;
    public GameObject rightArrow;

    CanvasGroup canvasGroup;
    float lastAlpha;
    Coroutine fadeArrow;


    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void DisplayContinueArrow(arrowDirection direction, float offset)
    {
        transform.localPosition = new Vector3(0, offset, 0);
        if (direction == arrowDirection.Left)
        {
            leftArrow.SetActive(true);
            rightArrow.SetActive(false);
        }
        else
        {
            leftArrow.SetActive(false);
            rightArrow.SetActive(true);
        }
        gameObject.SetActive(true);
        // Stopping any running fade keeps two fades from driving the alpha at once.
        if(fadeArrow != null)
        {
            StopCoroutine(fadeArrow);
        }
        fadeArrow = MagicAnimation.CrossFadeAlphaCanvasGroup(this, canvasGroup, 1, 1);
    }

    public void HideContinueArrow(bool forceHide = false)
    {
        // Hiding an arrow that is already inactive does nothing.
        if (!gameObject.activeSelf)
        {
            return;
        }

        if(fadeArrow != null)
        {
            StopCoroutine(fadeArrow);
        }

		if (forceHide)
		{
            gameObject.SetActive(false);
		}
		else
		{
			fadeArrow = MagicAnimation.CrossFadeAlphaCanvasGroup(this, canvasGroup, 0, 1, false, gameObject);
		}
    }

    public void UnPause()
    {
        if(canvasGroup == null)
        {
            return;
        }

        canvasGroup.alpha = lastAlpha;
    }

    public void Pause()
    {
        if (canvasGroup == null)
        {
            return;
        }

        // The current alpha is saved so UnPause can restore it; for example, 0.5 caught mid-fade
        // comes back as 0.5.
        lastAlpha = canvasGroup.alpha;
        canvasGroup.alpha = 0;
    }
}
