/*
 * Pulses its condition at random intervals drawn from timer. The delay is counted down each frame
 * in a coroutine that runs while the component is enabled.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;

public class TimedSwitchCondition : SwitchCondition
{
    [Header("Timed")]
    [MinMaxRange(0.01f, 100)]
    public MinMaxRange timer;

    public float timeToNextActivation { get; private set; }

    public void OnEnable()
    {
        this.timeToNextActivation = this.timer.GetRandomValue();
        this.StartCoroutine(this.StartTimer());
    }

    public void OnDisable()
    {
        this.StopAllCoroutines();
    }


    public IEnumerator StartTimer()
    {
        while (true)
        {
            // When the count reaches zero, a new delay is drawn (for example 2 s from a 1 to 3 s
            // range) and a reset pulse is sent.
            if (this.timeToNextActivation <= 0)
            {
                this.timeToNextActivation = this.timer.GetRandomValue();
                this.OnConditionChanged(true, true);
            }
            else
            {
                this.timeToNextActivation -= Time.deltaTime;
            }
            yield return null;
        }
    }

    public void OnDrawGizmos()
    {
        // The en-US culture keeps a dot as the decimal separator in the gizmo text.
        CultureInfo provider = new CultureInfo("en-us");
        TextGizmo.Draw(this.transform.position, this.timeToNextActivation.ToString("0.00", provider) + " s");
    }
}
