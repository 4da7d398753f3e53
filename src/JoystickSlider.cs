/*
 * Lets player 0's horizontal axis move this Slider, but only while the Slider is the EventSystem's
 * selected object.
 */
using UnityEngine;
using UnityEngine.Events;

using Rewired;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Slider))]
public class JoystickSlider : MonoBehaviour
{
    public string moveAction = "Move Horizontal";
    public float moveSpeed = 0.1f;
    private Player RewiredPlayer { get; set; }
    private Slider mySlider { get; set; }

    private void Awake()
    {
        RewiredPlayer = ReInput.players.GetPlayer(0);
        mySlider = GetComponent<Slider>();
    }


    private void Update()
    {
        if (!mySlider)
            return;
        if (EventSystem.current.currentSelectedGameObject == gameObject)
        {
            float moveValue = RewiredPlayer.GetAxis("Move Horizontal");
            // With the axis at 1 and moveSpeed 0.1, the value rises by 0.1 each frame and is
            // clamped to the slider's range. The rate therefore depends on the frame rate.
            mySlider.value = Mathf.Clamp(mySlider.value + (moveValue * moveSpeed), mySlider.minValue, mySlider.maxValue);
        }

    }
}
