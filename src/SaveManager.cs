/*
 * Keeps the game's saved data in one static AllSavedData object and writes it to or reads it from
 * disk through an ISaver component, using a normal and a backup set of paths. Awake starts the
 * saver's initialisation, and its completion callback sets initDone and triggers the first load of
 * the normal save. A save first writes a temp file plus a completion flag file, then replaces the
 * main file, then removes both temp files, so an interrupted write can be repaired from the temp
 * copy. Loads try that repair first, fall back to the main file, and reset the save to fresh data
 * on failure. Callers' callbacks are queued in multicast fields and fired once when the coroutine
 * ends.
 */
using Magic.Helpers;
using System;
using System.Collections;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// The class that handle the save and load of the game
/// </summary>
public class SaveManager : SingletonNoEdit<SaveManager>
{
    /// <summary>
    /// Each SavePaths holds the temp, temp-complete flag and main file names, which DoSave,
    /// SaveFromTemp and DoLoad prefix with the saver's RootSavePath.
    /// </summary>
    private static SavePaths normalSavePaths = new SavePaths("Normal");
    private static SavePaths backupSavePaths = new SavePaths("Backup");

    /// <summary>
    /// Static in-memory save shared by every caller; GetSavedData creates it lazily, and saves
    /// write whatever it holds at that moment.
    /// </summary>
    private static AllSavedData allSavedData;

    private bool m_WasPlaying = false;
    /// <summary>
    /// Set from the save and load callbacks; when true, the next Save first runs SaveFromTemp to
    /// restore the main file from a leftover temp copy before writing.
    /// </summary>
    private bool needToLoadFromTempBeforeSave = false;

    private ISaver saver;
    /// <summary>
    /// Multicast callbacks collected from Save and Load calls; each is invoked when its callback
    /// runs and then set to null, so calls made while one is pending fire together.
    /// </summary>
    private System.Action OnSaveDoneTemp;
    private System.Action OnLoadDoneTemp;
    private System.Action OnLoadOkTemp;
    private bool initDone = false;
    /// <summary>
    /// Counts consecutive failed loads in DoLoad; only a non-failed load resets it to 0.
    /// </summary>
    private int nbTry;

    public static bool InitDone
    {
        get
        {
            // False when no SaveManager exists yet, as well as before the saver has reported its
            // init.
            return SaveManager.singleton && SaveManager.singleton.initDone;
        }
    }

    /// <summary>
    /// At instantiation, the saveManager is initiate and create all save's paths
    /// </summary>
    public override void Awake()
    {
        MagicDebug.DebugLogError("save manager Init");
        base.Awake();

        StartCoroutine(SaveManager.singleton.InitSaveManager());
    }

    private IEnumerator InitSaveManager()
    {
        PickSaver();
        // InitOk is handed to the saver as its completion callback; it sets initDone and runs the
        // first load.
        saver.Init(InitOk);

        //wait till save manager initialized
        if (!SaveManager.singleton.initDone)
            yield return null;
    }

    private void PickSaver()
    {
        // Both branches add a PcSaver component to this GameObject, which then serves every file
        // operation in this class.
        if (Application.isEditor)
        {
            saver = gameObject.AddComponent<PcSaver>();
        }
        else
        {
            saver = gameObject.AddComponent<PcSaver>();
        }
    }

    //for more explicit initialization sequence
    public void Start()
    {
        //waiting is ready to load save before first load
        MagicUtility.RunWhenTrue(this, FirstLoad, () => { return initDone; });
    }

    /// <summary>
    /// Reload last save on first scene instantiate
    /// </summary>
    private void FirstLoad()
    {
        // Ensures there is data in memory before the load starts.
        if (allSavedData == null)
        {
            allSavedData = new AllSavedData();
        }

        MagicDebug.DebugLog("First load");
        try
        {
            // Only exceptions thrown while Load starts its coroutine are caught here; the load
            // itself finishes later, and FirstLoad is passed as its completion callback.
            LoadNormalSave(FirstLoad);
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogWarning(e.Message);
        }
        MagicDebug.DebugLog("First load OK");
    }

    public void InitOk()
    {
        // Guard so a repeated init callback neither sets the flag again nor reruns FirstLoad from
        // here.
        if (!initDone)
        {
            MagicDebug.DebugLog("save init ok");
            initDone = true;
            FirstLoad();
            MagicDebug.DebugLog("save firstload done");
        }
    }

    public void SetSaveInitOk()
    {
        // Marks init as done without triggering FirstLoad, unlike InitOk.
        initDone = true;
    }

    public static AllSavedData GetSavedData()
    {
        // Never returns null: a missing save is replaced by a fresh AllSavedData.
        if (allSavedData == null)
        {
            allSavedData = new AllSavedData();
        }

        return allSavedData;
    }

    public static void SetSavedData(AllSavedData newData)
    {
        allSavedData = newData;
        // newData must not be null, since its options are applied right after the swap so they
        // match the new data.
        newData.optionsGameValues.LoadAllOptions();
        GameOption.LoadAllOptions();
    }

    public static SavePaths GetNormalSavePath()
    {
        return normalSavePaths;
    }

    public static SavePaths GetBackupSavePath()
    {
        return backupSavePaths;
    }

    public static void LoadBackupSavesAndOverwriteNormalSaves()
    {
        // Once the backup has been loaded, the completion callback writes the in-memory data to
        // the normal paths, replacing the normal save.
        SaveManager.Load(SaveManager.GetBackupSavePath(), SaveManager.SaveNormalSave);
    }

    public static void SaveBackup(System.Action callback = null)
    {
        SaveManager.Save(SaveManager.GetBackupSavePath(), callback);
    }

    public static void SaveNormalSave()
    {
        SaveManager.SaveNormalSave(null);
    }

    public static void SaveNormalSave(System.Action callback)
    {
        MagicDebug.DebugLog("save Normal save");
        SaveManager.Save(SaveManager.GetNormalSavePath(), callback);
    }

    public static void LoadNormalSave(System.Action callback = null)
    {
        MagicDebug.DebugLog("load Normal save");
        SaveManager.Load(SaveManager.GetNormalSavePath(), callback);
    }

    private static void Save(SavePaths paths, System.Action callback = null)
    {
        // When the saver is not ready or CanSave is false, nothing is written and the callback is
        // dropped without ever being called.
        if (!SaveManager.singleton.saver.SaverInitComplet)
        {
            return;
        }

        if (!CanSave())
        {
            return;
        }
        MagicDebug.DebugLog("Start save");

        PlayerUI.GetPlayerUI().StartSavingUI();

        // Added to the multicast field rather than passed along, so several saves requested before
        // the first finishes all get their callbacks when SaveCallback runs.
        SaveManager.singleton.OnSaveDoneTemp += callback;

        SaveManager.singleton.StartCoroutine(SaveManager.singleton.DoSave(SaveManager.singleton.needToLoadFromTempBeforeSave, paths, SaveCallback));
    }

    private static bool CanSave()
    {
        // Saving is refused in demo mode and whenever the global settings, the manager or the
        // saver's init is missing; Load uses the same check.
        return (GlobalSettingsInfo.singleton != null && !GlobalSettingsInfo.singleton.demoMode
            && SaveManager.singleton != null
            && SaveManager.singleton.saver.SaverInitComplet);
    }

    private IEnumerator DoSave(bool needToLoadFromTemp, SavePaths paths, SaveCallback saveCallBack)
    {
        // step records how far the write got, so the catch block can tell whether the main file
        // may already be deleted or half-written.
        short step = 0;
        string pathTemp = this.saver.RootSavePath + paths.pathTemp;
        string pathTempComplete = this.saver.RootSavePath + paths.pathTempComplete;
        string savePath = this.saver.RootSavePath + paths.pathSave;
        var foundFile = new AccessToken();

        // A previous save or load reported a leftover temp copy, so SaveFromTemp tries to restore
        // the main file from it before the temp files are deleted at step 1.
        if (needToLoadFromTemp)
        {
            yield return StartCoroutine(SaveFromTemp(paths, foundFile));
            needToLoadFromTemp = false;
        }

        try
        {
            AllSavedData data = GetSavedData();
            step = 1;
            // Old temp files are cleared first so a stale completion flag can never mark the new
            // temp file as complete.
            this.saver.DeleteSaveFile(pathTempComplete);
            this.saver.DeleteSaveFile(pathTemp);
            step = 2;
            this.saver.SaveToFile(pathTemp, data);
            step = 3;
            // The flag is written only after the temp file, so its presence shows the temp copy
            // was fully written; SaveFromTemp relies on this.
            this.saver.CreateTempFlag(pathTempComplete);
            step = 4;
            // From here until the temp files are removed, the temp copy is the only complete save
            // on disk.
            this.saver.DeleteSaveFile(savePath);
            step = 5;
            this.saver.SaveToFile(savePath, data);
            step = 6;
            this.saver.DeleteSaveFile(pathTempComplete);
            this.saver.DeleteSaveFile(pathTemp);
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogError("Error during save : " + e.Message);
            // Failing at step 4 or 5 means the main file may be gone or partial while the temp
            // copy and flag are complete; for example, an exception while writing savePath leaves
            // step at 5, so recovery from the temp copy is attempted below. Earlier failures leave
            // the old main file untouched.
            if (step >= 4 && step < 6)
            {
                needToLoadFromTemp = true;
                foundFile.status = AccessStatus.Failed;
            }
        }
        // Also reached when the initial recovery above ended Failed; the flag is cleared only if
        // the temp copy is restored.
        if (foundFile.status == AccessStatus.Failed)
        {
            yield return StartCoroutine(SaveFromTemp(paths, foundFile));

            if (foundFile.status == AccessStatus.Done)
                needToLoadFromTemp = false;
        }

        // A null callback, as from DoResetSaves, skips SaveCallback, so queued save callbacks and
        // the saving UI are left as they are.
        if (saveCallBack != null)
            saveCallBack(true, needToLoadFromTemp);
    }

    private static void SaveCallback(bool saveSuccessfull, bool needToLoadFromTempBeforeSave)
    {
        if (SaveManager.singleton.OnSaveDoneTemp != null)
        {
            SaveManager.singleton.OnSaveDoneTemp();
            SaveManager.singleton.OnSaveDoneTemp = null;
        }

        MagicDebug.DebugLog("Save finished : " + saveSuccessfull);
        // Stores whether a temp copy still needs restoring, which the next Save acts on.
        SaveManager.singleton.needToLoadFromTempBeforeSave = needToLoadFromTempBeforeSave;
        // The saving indicator stays visible one extra second after the save finishes.
        MagicUtility.RunAfter(PlayerUI.GetPlayerUI(), delegate
        {
            PlayerUI.GetPlayerUI().EndSavingUI();
        }, 1f);
    }

    public IEnumerator SaveFromTemp(SavePaths paths, AccessToken foundFile)
    {
        // Processing marks the token as in use; each branch below ends with Failed or with
        // whatever LoadFromFile returned.
        foundFile.status = AccessStatus.Processing;
        string pathTemp = this.saver.RootSavePath + paths.pathTemp;
        string pathTempComplete = this.saver.RootSavePath + paths.pathTempComplete;
        string savePath = this.saver.RootSavePath + paths.pathSave;

        if (this.saver.SaveFileExists(pathTemp))
        {
            if (this.saver.SaveFileExists(pathTempComplete))
            {
                // Order matters: the temp copy is loaded into memory before being written back to
                // the save path, and the temp files are removed only after that write. A temp copy
                // that cannot be read leaves the save file as it is and reports Failed.
                foundFile.status = this.saver.LoadFromFile(pathTemp);
                if (foundFile.status == AccessStatus.Done)
                {
                    this.saver.DeleteSaveFile(savePath);
                    this.saver.SaveToFile(savePath, GetSavedData());
                }
                this.saver.DeleteSaveFile(pathTempComplete);
                this.saver.DeleteSaveFile(pathTemp);
            }
            else
            {
                // A temp file without its flag was not fully written, so it is discarded and the
                // main file is kept.
                this.saver.DeleteSaveFile(pathTemp);
                foundFile.status = AccessStatus.Failed;
            }
        }
        else
        {
            foundFile.status = AccessStatus.Failed;
        }
        // Yields one frame so callers can run this as a nested coroutine.
        yield return null;
    }

    private static void Load(SavePaths paths, System.Action callback = null, System.Action callbackOnlyOk = null)
    {
        // Both guards log the same message and return before queueing the callbacks, so those
        // callbacks never fire.
        if (!SaveManager.singleton.saver.SaverInitComplet)
        {
            MagicDebug.DebugLogError("Saver init not complet");
            return;
        }

        if (!CanSave())
        {
            MagicDebug.DebugLogError("Saver init not complet");
            return;
        }

        SaveManager.singleton.OnLoadDoneTemp += callback;
        SaveManager.singleton.OnLoadOkTemp += callbackOnlyOk;
        SaveManager.singleton.StartCoroutine(SaveManager.singleton.DoLoad(paths, LoadCallback));
    }

    public IEnumerator DoLoad(SavePaths paths, LoadCallback loadCallBack)
    {
        var foundFile = new AccessToken();
        short step = 0;
        DataContractSerializer bf = new DataContractSerializer(typeof(AllSavedData));
        AllSavedData data = null;
        bool needToLoadFromTemp = false;
        string pathTemp = this.saver.RootSavePath + paths.pathTemp;
        string pathTempComplete = this.saver.RootSavePath + paths.pathTempComplete;
        string savePath = this.saver.RootSavePath + paths.pathSave;

        step = 1;
        // An interrupted save is repaired first; if no usable temp copy exists the status is
        // Failed and the main file is read next.
        yield return StartCoroutine(SaveFromTemp(paths, foundFile));

        try
        {
            step = 2;
            // Failed here with no main file on disk, as on a first start, stays Failed and leads
            // to a reset below.
            if (foundFile.status == AccessStatus.Failed && this.saver.SaveFileExists(savePath))
            {
                MagicDebug.DebugLogError("Save from files");
                foundFile.status = this.saver.LoadFromFile(savePath);
            }
            needToLoadFromTemp = false;
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogError("Error during saves load " + e.Message);
            if (step < 2)
                needToLoadFromTemp = true;

            foundFile.status = AccessStatus.Failed;
        }

        // step is already 2 whenever execution gets here, so every failed load resets the save to
        // fresh data and writes it. Trace: with no files, the first attempt resets, nbTry becomes
        // 1, and the retry finds the freshly written main file. After three failures in a row the
        // callback is never invoked.
        if (foundFile.status == AccessStatus.Failed && step >= 2)
        //if is not the first start up
        {
            MagicDebug.DebugLogError("data is corrupted or not good format : need to reset saves");
            yield return StartCoroutine(DoResetSaves(paths));
            nbTry++;
            if (nbTry < 3)
                yield return StartCoroutine(DoLoad(paths, loadCallBack));
            else
            {
                MagicDebug.DebugLogError("Recursive load stopped, no save data found?");
            }
        }
        else
        {
            // Reached on any non-failed status; the retry counter starts over before notifying.
            nbTry = 0;
            loadCallBack(data, foundFile.status == AccessStatus.Done, needToLoadFromTemp);
        }
    }

    private IEnumerator DoResetSaves(SavePaths paths)
    {
        // SetSavedData also reapplies options, so they follow the fresh data after a reset.
        SetSavedData(new AllSavedData());
        // DoSave is called directly, bypassing Save's checks, saving UI and queued callbacks.
        yield return StartCoroutine(this.DoSave(false, paths, null));
    }

    private static void LoadCallback(AllSavedData data, bool loadSuccessfull, bool needToLoadFromTempBeforeSave)
    {
        SaveManager.singleton.needToLoadFromTempBeforeSave = needToLoadFromTempBeforeSave;

        // OK callbacks run only on a successful load and before the done callbacks, which run in
        // every case that reaches here.
        if (loadSuccessfull && SaveManager.singleton.OnLoadOkTemp != null)
        {
            SaveManager.singleton.OnLoadOkTemp();
            SaveManager.singleton.OnLoadOkTemp = null;
        }

        if (SaveManager.singleton.OnLoadDoneTemp != null)
        {
            SaveManager.singleton.OnLoadDoneTemp();
            SaveManager.singleton.OnLoadDoneTemp = null;
        }
    }

    public static void ResetNormalSaves()
    {
        // Replaces the in-memory data without SetSavedData, so options are not reapplied before
        // the save.
        allSavedData = new AllSavedData();
        SaveManager.SaveNormalSave();
    }

    //CHECK POINT

    public static Destination MostAdvancedCheckPointInScene(string scene)
    {
        // Returns the first stored entry for the scene; without one, the first checkpoint of the
        // scene's ordered list, or null when the scene has none.
        foreach (Destination cp in GetSavedData().savedGameValues.checkPointPerScene)
        {
            if (cp.scene == scene)
            {
                return cp;
            }
        }
        var monoCheckPointInLevel = GlobalParam.CheckPointsList.GetCheckPointsPerSceneOrdered(scene);
        if (monoCheckPointInLevel.Count > 0)
        {
            return monoCheckPointInLevel[0];
        }
        return null;
    }

    public static void SaveCheckPoint(string scene, CheckPoint cp, bool realSave = true)
    {
        // realSave is passed on as forceSave.
        SaveCheckPoint(new Destination() { scene = scene, checkpointID = cp.id, descriptor = cp.descriptor }, realSave);
    }

    /// <summary>
    /// Save the given cp on normal save
    /// </summary>
    /// <param name="cp"></param>
    /// <param name="forceSave"></param>
    public static void SaveCheckPoint(Destination cp, bool forceSave = true)
    {
        if (cp == null)
            return;

        MagicDebug.DebugLog("save checkpoint : " + cp.checkpointID);

        //remove the cp of the scene if exist
        Destination oldCp = SaveManager.MostAdvancedCheckPointInScene(cp.scene);
        // Progress only moves forward: with 3 stored for the scene, saving checkpoint 2 keeps 3 as
        // the scene's entry, though the current scene and checkpoint fields below still become 2.
        if (oldCp == null || cp.checkpointID > oldCp.checkpointID)
        {
            //put it at the end, and the previous one is deleted
            if (oldCp != null)
            {
                SaveManager.GetSavedData().savedGameValues.checkPointPerScene.Remove(oldCp);
            }
            SaveManager.GetSavedData().savedGameValues.checkPointPerScene.Add(cp);
            MagicDebug.DebugLog("save actual checkpoint true progress ");
        }

        //check checkPoint unactivated : if no more checkpoint, check special one
        int index = SaveManager.GetSavedData().savedCheckPointValues.SpecialIndexOf(cp);
        // -1 means the checkpoint is not one of the special ones; otherwise it is marked
        // activated, only once.
        if (index != -1)
        {
            if (!SaveManager.GetSavedData().savedCheckPointValues.CheckPointActivated[index].activated)
            {
                SaveManager.GetSavedData().savedCheckPointValues.CheckPointActivated[index].activated = true;
                Magic.Helpers.MagicDebug.DebugLog("save actual checkpoint true activation ");
            }
        }

        // save it as actual checkpoint
        SaveManager.GetSavedData().savedGameValues.scene = cp.scene;
        SaveManager.GetSavedData().savedGameValues.checkPointID = cp.checkpointID;

        // With forceSave false the change stays in memory until the next save.
        if (forceSave)
        {
            SaveManager.SaveNormalSave();
        }
    }

    public void OnUserSignIn()
    {
        this.saver.OnUserSignIn();

        // Reloads the normal save after the saver has handled the sign-in.
        SaveManager.LoadNormalSave(null);
    }

    public void OnUserSignOut()
    {
        // Checkpoint activation is cleared only when an adventure behaviour exists, before the
        // saver handles the sign-out.
        if (SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior)
        {
            SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.ResetCheckpointActivateValue();
        }
        this.saver.OnUserSignOut();
    }

    public void StartSuspendingState()
    {
        // saver is null until PickSaver runs in the init coroutine, so suspend and resume calls
        // before that do nothing.
        if (this.saver != null)
        {
            this.saver.BeginSuspendState();
        }
    }

    public void ResumeFromSuspendState()
    {
        if (this.saver != null)
        {
            this.saver.ResumeSuspendState();
        }
    }
}
