/*
 * Shows and hides a full-screen loading overlay. Show fades the background image in, then after
 * loadingFadeTime enables the populate UI, activates any spawned preview prefab and unspawns
 * players. An AllScenesLoaded event starts HideInSeconds, which waits for the prefab's minimum
 * loading time plus fadeOutTime before calling Hide. Hide fades the image out and ends with
 * EndOfLoading, either at once or from DesactivateInstantiated, which also destroys the prefab.
 * isHiden makes Show and Hide alternate, and new parameters take effect at the next Show or Hide.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Rewired;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Magic.Visual;

public class LoadingScreen : MonoBehaviour
{
    /// <summary>
    /// Show runs only while this is true and Hide only while it is false, so a repeated call in the
    /// same state does nothing; Update also counts loading time only while it is false.
    /// </summary>
    public bool isHiden;
    /// <summary>
    /// Real-time seconds HideInSeconds waits after the minimum loading time is reached.
    /// </summary>
    public float fadeOutTime = 3f;
    public float fadeInTime = 2.0f;

    /// <summary>
    /// If left empty, Awake takes the Image on this GameObject; a missing sprite makes Show and
    /// Hide just disable it instead of fading.
    /// </summary>
    public Image img;
    public LoadingScreenParam currentLoadingScreenParam;
    /// <summary>
    /// Name-to-object table searched by FindPopulateObject; the first matching Name wins.
    /// </summary>
    public PopulateUI[] allPopulateUI;

    /// <summary>
    /// Set by OverrideNextLoading and cleared at the start of Show.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public bool overrideNextLoading;
    public void DisableThis()
    {
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Stopped before each new fade so a fade-in and fade-out never drive the alpha at once.
    /// </summary>
    Coroutine showProcess;
    /// <summary>
    /// Kept so Show can cancel a hide still pending from the previous load.
    /// </summary>
    Coroutine willHideSoonProcess;

    GameObject instantiatedPrefab;
    Transform instantiatedObjectsHolder;
    /// <summary>
    /// Example: minimumLoadingTime 4 and AllScenesLoaded at 1.5 s makes HideInSeconds wait until
    /// the counter reaches 4, then fadeOutTime (3) more, so Hide runs at about 7 s.
    /// </summary>
    float currentMinimumTime;
    float timeSinceStartedLoading;
    void Awake()
    {
        if( img == null )
            img = GetComponent<Image>();    
    }

    void OnEnable()
    {
        // The listener exists only while enabled; Show's SetActive(true) re-registers it through
        // OnEnable.
        EventManager.AddListener( CustomMessage.AllScenesLoaded, HideInOneSecond );
    }

    void OnDisable()
    {
        EventManager.RemoveListener( CustomMessage.AllScenesLoaded, HideInOneSecond );
    }

    void HideInOneSecond( object param = null)
    {
        // The camera call runs immediately, before the delayed hide.
        PlayerCamera.singleton.LongFadeOutThenInCamera();

        willHideSoonProcess = StartCoroutine( HideInSeconds(fadeOutTime) );
    }

    IEnumerator HideInSeconds( float time )
    {
        // Polls once per frame; with no MinimumLoadingTime on the prefab the minimum stays 0 and
        // this exits at once.
        while( timeSinceStartedLoading < currentMinimumTime )
        {
            yield return null;
        }
        
        // Real-time wait, so it still elapses when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(time);
        Hide();
    }

    public void Hide()
    {
        if( isHiden )
            return;
        
        isHiden = true;

        MagicDebug.DebugLog( "LoadingScreen Hide " + Time.time );

        if( currentLoadingScreenParam.populateUIObject )
            currentLoadingScreenParam.populateUIObject.SetActive(false);

        if( img )
        {
            if(!img.sprite)
                img.enabled = false;
            else
            {
                if( showProcess != null)
                    StopCoroutine(showProcess);
                
                // Fades from the material's current alpha to 0 over 0.5 s; the RunAfter below uses
                // the same 0.5 s to disable the Image once transparent.
                showProcess = StartCoroutine(
                    MagicAnimation.FadeAlpha( new List<Image>{img}, img.material.color.a, 0f, 0.5f, this.gameObject )
                ); 

                MagicUtility.RunAfter( this, ()=>
                {
                    DisableImg();
                }, 0.5f );
            }
        }

        if( instantiatedPrefab )
        {
            // Re-enables the ArtSetting component that ActivateInstantiated turned off.
            DirectArtSetting artSetting = MagicGameObject.FindComponentInChildWithTag<DirectArtSetting>( instantiatedPrefab, "ArtSetting" );

            if(artSetting)
            {
                artSetting.enabled = true;
            }
            
            // Example: loadingFadeTime 2 gives 3 s before DesactivateInstantiated sends
            // EndOfLoading; without a prefab it is sent immediately.
            Invoke("DesactivateInstantiated", GlobalGameParam.singleton.loadingFadeTime * 1.5f);
        }
        else EventManager.SendMessage( CustomMessage.EndOfLoading );
        
    }

    /// <summary>
    /// Called by name through Invoke from Show, so renaming it breaks that call.
    /// </summary>
    public void EnablePopulate()
    {
        if(currentLoadingScreenParam.populateUIObject)
            currentLoadingScreenParam.populateUIObject.SetActive(true);
    }

    public void Show()
    {
        if( !isHiden )
            return;

        overrideNextLoading = false;

        timeSinceStartedLoading = 0;
        currentMinimumTime = 0;
        
        if( willHideSoonProcess != null )
            StopCoroutine(willHideSoonProcess);
                
        isHiden = false;
        
        gameObject.SetActive( true );
        
        if(img)
        {
            if(!img.sprite)
                img.enabled = false;
            else
            {
                img.enabled = true;

                if( showProcess != null)
                    StopCoroutine(showProcess);
                
                // Fades from 0 to 1 over loadingFadeTime; the populate UI, prefab activation and
                // player unspawn below are all scheduled for that same delay.
                showProcess = StartCoroutine(
                    MagicAnimation.FadeAlpha( new List<Image>{img}, 0, 1, GlobalGameParam.singleton.loadingFadeTime ) 
                );                
            }
        }    

        Invoke("EnablePopulate",GlobalGameParam.singleton.loadingFadeTime);
        
        if( currentLoadingScreenParam.objectToInstantiate )
        {
            // Spawned at (-3000, -3000); ActivateInstantiated later moves the camera to the
            // prefab's CameraTargetEditor.
            instantiatedPrefab = Instantiate( currentLoadingScreenParam.objectToInstantiate, new Vector2( -3000, -3000), Quaternion.identity );
            instantiatedObjectsHolder = instantiatedPrefab.transform.FindChildWithTagRecursive( "AllObjectsHolder");
            // Read only from the prefab root, not its children.
            MinimumLoadingTime minTime = instantiatedPrefab.GetComponent<MinimumLoadingTime>();
            if( minTime )
            {
                currentMinimumTime = minTime.minimumLoadingTime;
            }
            
            // The holder stays inactive until ActivateInstantiated shows it.
            if( instantiatedObjectsHolder )
                instantiatedObjectsHolder.gameObject.SetActive(false);

            Invoke("ActivateInstantiated",GlobalGameParam.singleton.loadingFadeTime );
        }

        MagicUtility.RunAfter( this, ()=>
        {
            PlayerNetSpawner.UnspawnAllPlayers();
        }, GlobalGameParam.singleton.loadingFadeTime );
    }

    void DisableImg()
    {
        img.enabled = false;
    }

    void InitCamera()
    {
        PlayerCamera.singleton.InitializeCamera(null);
    }

    /// <summary>
    /// Runs loadingFadeTime after Show; requires a CameraTargetEditor somewhere in the prefab,
    /// since its position is used without a null check to move and pin the camera.
    /// </summary>
    void ActivateInstantiated()
    {
        InitCamera();
        PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();
        CameraTargetEditor editor = instantiatedPrefab.GetComponentInChildren<CameraTargetEditor>();
        PlayerCamera.singleton.SetPosition( editor.transform.position );

        if( PlayerCamera.singleton.cameraRandomMove )
            PlayerCamera.singleton.cameraRandomMove.enabled = false;
            
        PlayerCamera.singleton.BlockCameraPositionTo( editor.transform.position );
        PlayerCamera.singleton.StopFadeInCamera();

        if( instantiatedObjectsHolder )
            instantiatedObjectsHolder.gameObject.SetActive(true);

        DirectArtSetting artSetting = MagicGameObject.FindComponentInChildWithTag<DirectArtSetting>( instantiatedPrefab, "ArtSetting" );
        
        if(artSetting)
        {
            artSetting.enabled = false;
        }
    }

    void DesactivateInstantiated()
    {
        // EndOfLoading is sent before the 0.33 s teardown below, so listeners run while the prefab
        // still exists.
        EventManager.SendMessage( CustomMessage.EndOfLoading );

        Resources.UnloadUnusedAssets();

        MagicUtility.RunAfter( this, ()=>
        {
            if( instantiatedObjectsHolder )
                instantiatedObjectsHolder.gameObject.SetActive(false);
                
            instantiatedPrefab.SetActive( false );

            DirectArtSetting artSetting = MagicGameObject.FindComponentInChildWithTag<DirectArtSetting>( instantiatedPrefab, "ArtSetting" );
            
            if(artSetting)
            {
                artSetting.enabled = false;
            }

            GlobalGameplayManager.ResetPlaymakerGlobalVariables();

            MagicDebug.DebugLog( "End ofLoadingScreen Hide " + Time.time );

        DestroyInstantiated();
        }, 0.33f );
    }

    void DestroyInstantiated()
    {
        if( instantiatedPrefab )
            MagicGameObject.Destroy( instantiatedPrefab, false);
    }

    /// <summary>
    /// Applies only the parts whose change flag is set; the sprite reaches img at once, the others
    /// at the next Show or Hide. An unknown populate name resolves to null, leaving no populate
    /// object.
    /// </summary>
    public void SetNewLoadingScreenParam( ChangeLoadingScreenParam newParam )
    {
        if( newParam.changeBackgroundUISprite )
        {
            currentLoadingScreenParam.backgroundUISprite = newParam.newBackgroundUISprite;

            if( img )
                img.sprite = currentLoadingScreenParam.backgroundUISprite;
        }

        if( newParam.changePopulateUIObject )
            currentLoadingScreenParam.populateUIObject = FindPopulateObject( newParam.newPopulateUIObject );

        if( newParam.changeObjectToInstantiate )
            currentLoadingScreenParam.objectToInstantiate = newParam.newObjectToInstantiate;
    }

    /// <summary>
    /// Replaces all three settings unconditionally.
    /// </summary>
    public void SetNewLoadingScreenParam( LoadingScreenParamExterior newParam )
    {
        currentLoadingScreenParam.backgroundUISprite = newParam.backgroundUISprite;

        if( img )
            img.sprite = currentLoadingScreenParam.backgroundUISprite;
        
        currentLoadingScreenParam.populateUIObject = FindPopulateObject( newParam.populateUIObject );
        currentLoadingScreenParam.objectToInstantiate = newParam.objectToInstantiate;
    }
    public void OverrideNextLoading()
    {
        overrideNextLoading = true;
    }

    /// <summary>
    /// Exact, case-sensitive match on Name; returns null when nothing matches.
    /// </summary>
    GameObject FindPopulateObject( string name )
    {
        return allPopulateUI.Where( (pop)=> pop.Name == name ).Select( (pop)=> pop.associedGo ).FirstOrDefault();
    }

    public void Update()
    {
        // Uses scaled deltaTime, unlike the real-time wait in HideInSeconds.
        if( !isHiden )
            timeSinceStartedLoading += Time.deltaTime;
    }
    [Serializable]
    public class PopulateUI
    {
        public string Name;
        public GameObject associedGo;
    }

    [Serializable]
    public class LoadingScreenParam
    {
        public Sprite backgroundUISprite;
        public GameObject populateUIObject;
        public GameObject objectToInstantiate;
    }

    /// <summary>
    /// Like LoadingScreenParam but names the populate UI by string, resolved through
    /// FindPopulateObject when passed to SetNewLoadingScreenParam.
    /// </summary>
    [Serializable]
    public class LoadingScreenParamExterior
    {
        public Sprite backgroundUISprite;
        public string populateUIObject = "DrummerLoading";
        public GameObject objectToInstantiate;

        public LoadingScreenParamExterior( Sprite background, string uiObject, GameObject prefab )
        {
            backgroundUISprite = background;
            populateUIObject = uiObject;
            objectToInstantiate = prefab;
        }

        /// <summary>
        /// Same flag rules as SetNewLoadingScreenParam, but the populate name stays unresolved
        /// here.
        /// </summary>
        public void ApplyNewParams( ChangeLoadingScreenParam newParam )
        {
            if( newParam.changeBackgroundUISprite )
            {
                backgroundUISprite = newParam.newBackgroundUISprite;
            }

            if( newParam.changePopulateUIObject )
                populateUIObject = newParam.newPopulateUIObject;

            if( newParam.changeObjectToInstantiate )
                objectToInstantiate = newParam.newObjectToInstantiate;
        }
    }

    /// <summary>
    /// Each new value is applied only when its paired flag is true.
    /// </summary>
    [Serializable]
    public class ChangeLoadingScreenParam
    {   
        public bool changeBackgroundUISprite;
        [ShowOnCondition("changeBackgroundUISprite", false)]
        public Sprite newBackgroundUISprite;
        [Space]
        public bool changePopulateUIObject;
        [ShowOnCondition("changePopulateUIObject", false)]
        public string newPopulateUIObject;
        [Space]
        public bool changeObjectToInstantiate;
        [ShowOnCondition("changeObjectToInstantiate", false)]
        public GameObject newObjectToInstantiate;
    }
}
