/*
 * Resolves dialog names into DialogData through GlobalParam.DialogList, then passes the array with
 * its display options to the player UI. DialogOnAir asks the same UI whether a dialog is active.
 */
using Magic.Helpers;
using UnityEngine;


public class DialogManager : SingletonMagic<DialogManager>
{
    public float timeForALetterToAppear = 0.1f;
    public float lettersPerSecondOfDialog = 10f;

    public void StartDialog(string[] dialogName, bool needConfirmation, float dialogDuration, Transform target = null,
                            bool unPause = false, GameObject cutscene = null)
    {
        // One entry per name, kept in the order of dialogName.
        DialogData[] dataNeeded = new DialogData[dialogName.Length];

        for (int i = 0; i < dialogName.Length; i++)
        {
            dataNeeded[i] = GlobalParam.DialogList.GetDialog(dialogName[i]);
        }



        PlayerUI.GetPlayerUI().SetNewDialog(dataNeeded, needConfirmation, dialogDuration, target, unPause, cutscene);
    }

    public bool DialogOnAir()
    {
        return PlayerUI.GetPlayerUI().DialogActive();
    }
}
