/*
 * Implements ISaver for desktop storage: files sit under Application.persistentDataPath and are
 * read and written as AllSavedData with DataContractSerializer. LoadFromFile hands the data to
 * SaveManager and then reloads Rewired user data, turning any exception into Failed. SaveFromTemp
 * turns a temporary save into the real save only when its completion flag file also exists, and
 * reports the result on the AccessToken it is given. Init calls its callback at once, and the
 * sign-in and suspend hooks are empty.
 */
using System.Collections;
using Magic.Helpers;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using UnityEngine;
public class PcSaver : MonoBehaviour, ISaver
{
    public string RootSavePath
    {
        get
        {
            return Application.persistentDataPath;
        }
    }
    public bool SaverInitComplet
    {
        get
        {
            return true;
        }
    }


    public AccessStatus LoadFromFile(string pathTemp)
    {
        try
        {
            DataContractSerializer dcs = new DataContractSerializer(typeof(AllSavedData));
            // A missing file, a read error or bad content throws and ends as Failed.
            using (FileStream fileTemp = File.Open(pathTemp, System.IO.FileMode.Open))
            {
                AllSavedData saveDataToLoad = ((AllSavedData)dcs.ReadObject(fileTemp));
                SaveManager.SetSavedData(saveDataToLoad);
                fileTemp.Dispose();
            }
            // Input user data is reloaded only after the save data was read and handed over.
            Rewired.ReInput.userDataStore.Load();

        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e);
            return AccessStatus.Failed;
        }
        return AccessStatus.Done;
    }

    public void Init(Action callback) 
    {
        callback();
    }

    public void DeleteSaveFile(string filePath)
    {      
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
    }

    public void SaveToFile(string filePath, AllSavedData data)
    {
        Debug.Log("saving file at path : " + filePath);
        
        DataContractSerializer dcs = new DataContractSerializer(typeof(AllSavedData));
        // File.Create overwrites an existing file; exceptions are not caught here and reach the
        // caller.
        using (FileStream file = File.Create(filePath))
        {
            dcs.WriteObject(file, data);
            file.Position = 0;
            file.Dispose();
        }
    }

    public void CreateTempFlag(string filepath)
    {
        using (FileStream temp = File.Create(filepath))
        {
            temp.Dispose();
        }
    }

    public bool SaveFileExists(string filePath)
    {
        return File.Exists(filePath);
    }


    public bool AccessCallback(bool status)
    {
        return status;
    }


   public IEnumerator SaveFromTemp(SavePaths paths,AccessToken foundFile)
    {
        foundFile.status = AccessStatus.Processing;
        // Each SavePaths entry starts with a directory separator, so plain concatenation forms a
        // full path.
        string pathTemp         = RootSavePath + paths.pathTemp;
        string pathTempComplete = RootSavePath + paths.pathTempComplete;
        string savePath         = RootSavePath + paths.pathSave;

        if (File.Exists(pathTemp))
        {
            // A temp file counts as finished only while its completion flag exists; otherwise it
            // is deleted and Failed is reported.
            if (File.Exists(pathTempComplete))
            {
                DataContractSerializer dcs = new DataContractSerializer(typeof(AllSavedData));

                using (FileStream fileTemp = File.Open(pathTemp, System.IO.FileMode.Open))
                {
                    AllSavedData temp = ((AllSavedData)dcs.ReadObject(fileTemp));
                    SaveManager.SetSavedData(temp);
                    fileTemp.Dispose();
                }

                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }
                using (FileStream filePath = File.Create(savePath))
                {
                    dcs.WriteObject(filePath, SaveManager.GetSavedData());
                    filePath.Dispose();
                }

                // The flag goes before the temp file, so an interruption between the two leaves an
                // unflagged temp, which the next call discards.
                File.Delete(pathTempComplete);
                File.Delete(pathTemp);
                foundFile.status = AccessStatus.Done;
            }
            else
            {
                File.Delete(pathTemp);
                foundFile.status = AccessStatus.Failed;
            }
        }
        else
        {
            foundFile.status = AccessStatus.Failed;
        }
        // All work happens before the single yield, so status is final once the first step
        // returns; an exception leaves it at Processing.
        yield return null;
    }

    public void OnUserSignIn()
    {

    }

    public void OnUserSignOut()
    {

    }

    public void BeginSuspendState()
    {

    }

    public void ResumeSuspendState()
    {

    }

}
