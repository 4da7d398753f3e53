/*
 * Builds and serves a name-keyed table of dialog assets gathered from an array of directories.
 * OnValidate rebuilds the table from scratch, Awake and GetDialog call it only while the table is
 * null, and GetCurrentAudioSuffix picks a suffix by the saved audio language.
 */
using Magic;
using System;
using System.Collections.Generic;
using UnityEngine;

[HelpURL("http://wiki.example/w/page/117842913/HOW%20TO%20-%20Dialogs")]
public class DialogList : ScriptableObject
{
    public DialogDataDirectory[] AllDialogData;

    /// <summary>
    /// Stays null until OnValidate runs; assigning null through DialogDictionary makes the next
    /// GetDialog rebuild it.
    /// </summary>
    private Dictionary<string, DialogData> dialogDictionary = null;
    public Dictionary<string, DialogData> DialogDictionary
    {
        get
        {
            return dialogDictionary;
        }

        set
        {
            dialogDictionary = value;
        }
    }

    public LanguageSuffix[] allSuffix;

    void Awake()
    {
        if (dialogDictionary == null)
        {
            OnValidate();
        }
    }

    public void OnValidate()
    {
        // A fresh dictionary on each call, so entries from directories removed since the last
        // build are not kept.
        dialogDictionary = new Dictionary<string, DialogData>();

        if (AllDialogData != null)
        {
            GetDialogDataInDirectoryRecursive(AllDialogData, ref dialogDictionary);
        }
    }

    /// <summary>
    /// Null directories, null dialog groups and null dialogs are skipped without error.
    /// </summary>
    private void GetDialogDataInDirectoryRecursive(DialogDataDirectory[] directory, ref Dictionary<string, DialogData> dialogGroup)
    {
        if (directory == null || dialogGroup == null)
            return;

        foreach (DialogDataDirectory dialogDataDir in directory)
        {
            if (dialogDataDir == null)
                continue;

            if (dialogDataDir.dialogGroup == null)
                continue;

            foreach (DialogData dialog in dialogDataDir.dialogGroup)
            {
                if (dialog == null)
                    continue;

                // A duplicate name gets "_copy" added to the asset's own Name, so the change
                // persists. The suffix is added again until the name is unique.
                while (dialogGroup.ContainsKey(dialog.Name))
                    dialog.Name += "_copy";

                // Example: three dialogs named Intro end as Intro, Intro_copy and Intro_copy_copy;
                // the names stay changed, so a later rebuild adds them as they are.
                dialogGroup.Add(dialog.Name, dialog);
            }
        }
    }

    /// <summary>
    /// Returns null for a name not in the table; a null name makes ContainsKey throw.
    /// </summary>
    public DialogData GetDialog(string name)
    {
        if (DialogDictionary == null)
            OnValidate();

        if (DialogDictionary.ContainsKey(name))
            return DialogDictionary[name];

        return null;
    }

    public string GetCurrentAudioSuffix()
    {
        for (int i = 0; i < allSuffix.Length; i++)
        {
            // The saved string is parsed again on each pass and must be a name or number of
            // GameOption.AudioLanguage, or Enum.Parse throws; with no match the method returns an
            // empty string.
            if(allSuffix[i].language == (GameOption.AudioLanguage)Enum.Parse(typeof(GameOption.AudioLanguage), SaveManager.GetSavedData().optionsGameValues.AudioLanguage))
            {
                return allSuffix[i].Name;
            }
        }

        return string.Empty;
    }
}
