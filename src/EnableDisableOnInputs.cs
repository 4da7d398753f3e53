/*
 * Toggles two sets of objects between an applied state and an undone state when any Rewired player
 * holds Change Player Left, PowerUp and Special Attack while pressing Change Player. Do activates
 * toEnable and deactivates toDisable, Undo reverses both, and done records which one ran last.
 */
using UnityEngine;

using Rewired;

public class EnableDisableOnInputs : MonoBehaviour
{
    public enum InputMode { AllTriggers};
    public InputMode mode;

    public bool resetOnEnable = false;

    public GameObject[] toEnable;
    public GameObject[] toDisable;

    bool done;

    void OnEnable()
    {
        // With resetOnEnable, each enable returns the objects to the undone state.
        if (resetOnEnable)
            Undo();
    }

    void Undo()
    {
        foreach (GameObject go in toDisable)
        {
            go.SetActive(true);
        }

        foreach (GameObject go in toEnable)
        {
            go.SetActive(false);
        }

        done = false;
    }

    void Do()
    {
        foreach (GameObject go in toDisable)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in toEnable)
        {
            go.SetActive(true);
        }

        done = true;
    }

    void Update()
    {
        foreach (Rewired.Player player in Rewired.ReInput.players.AllPlayers)
        {
            switch (mode)
            {
                case InputMode.AllTriggers:
                    if (player.GetButtonDown("Change Player") && player.GetButton("Change Player Left") && player.GetButton("PowerUp") && player.GetButton("Special Attack"))
                    {
                        if(done)
                        {
                            Undo();
                        }
                        else
                        {
                            Do();
                        }
                        // Returning after one toggle stops a second player with the same combo in
                        // the same frame from toggling it back.
                        return;
                    }
                    break;
                
            }
        }
    }
    
}
