/*
 * Tracks which PvP map entry matches the UI's selected object and loads a map by name. Each frame,
 * until loading starts, Update compares the EventSystem selection with each map's holder and
 * activates the lock camera of a newly selected map. Init, run on the end-of-loading event or from
 * Start when there is no ScenesLoader, focuses the map menu and moves the camera to the selected
 * map's lock camera. LoadLevel stores the map's destination as a checkpoint and reloads it.
 */
using UnityEngine;
using System.Linq;
using System;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine.EventSystems;

public class PvpMapSelector : MonoBehaviour {

    #region Public Variables

    public PvPMap[] allMaps;
    public GameObject mapHolder;

    #endregion
    #region Settings
    #region PvPMap

    [Serializable]
    public class PvPMap
    {
        [Header("General infos")]
        public string Name;
        public GameObject holder;
        public Destination destination;
        [Header("Lock Cam")]
        public LockCameraActivable lockCam;
    }

    #endregion
    #endregion
    #region Private and Hidden Variables

    /// <summary>
    /// Once set by LoadLevel it is never cleared here, so selection stays frozen for the rest of
    /// this object's life.
    /// </summary>
    bool currentlyLoadingLevel;
    private PvPMap selectedMap;

    #region MonoBehaviour

    public void OnEnable()
    {
        Magic.Helpers.EventManager.AddListener(CustomMessage.EndOfLoading, Init);
    }

    public void OnDisable()
    {
        Magic.Helpers.EventManager.RemoveListener(CustomMessage.EndOfLoading, Init);
    }

    public void Init(object param = null)
    {
        if (mapHolder)
        {
            PlayerUI.GetPlayerUI().SelectMenu(mapHolder);
        }
        SelectMap(EventSystem.current.currentSelectedGameObject);
        if (selectedMap != null && selectedMap.lockCam)
        {
            SingletonNoEdit<PlayerCamera>.singleton.SetPosition(selectedMap.lockCam.transform.position);
        }
    }

    public void SelectMap(GameObject toSelect)
    {
        if (!currentlyLoadingLevel)
        {
            PvPMap newSelectedMap = null;
            // Maps with no holder never match, so a null selection selects nothing.
            newSelectedMap = (from map in allMaps where map.holder != null && map.holder == toSelect select map).FirstOrDefault();
            // Reselecting the same map does not activate its lock camera again.
            if (newSelectedMap != null && selectedMap != newSelectedMap)
            {
                selectedMap = newSelectedMap;
                if (selectedMap.lockCam)
                {
                    selectedMap.lockCam.Activate();
                }
            }
        }
    }

    public void Start()
    {
        if (!SingletonNoEdit<ScenesLoader>.singleton)
        {
            Init();
        }
    }

    /// <summary>
    /// Returns the translation of term name, or defaultValue when the term has none.
    /// </summary>
    public string GetLocalized(string name, string defaultValue)
    {
        string tempText = defaultValue;
        if (LocalizationManager.TryGetTermTranslation(name, out tempText))
        {
            return tempText;
        }
        return defaultValue;
    }

    public void LoadLevel(string levelName)
    {
        // Takes the first map whose Name matches; with no match nothing loads and selectedMap
        // becomes null.
        selectedMap = (from map in allMaps where map.Name == levelName select map).FirstOrDefault();
        if (selectedMap != null)
        {
            currentlyLoadingLevel = true;
            // The destination is saved as a checkpoint before loading, since the load reads the
            // last checkpoint.
            SaveManager.SaveCheckPoint(selectedMap.destination, true);
            PlayerNetSpawner.LoadLastCheckPoint();
        }
    }

    void Update()
    {
        if (!currentlyLoadingLevel)
        {
            SelectMap(EventSystem.current.currentSelectedGameObject);
        }
    }

    #endregion
    #endregion
}
