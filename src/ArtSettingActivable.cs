/*
 * Applies an ArtSetting or animates an ArtSettingSphere when activated, working through the
 * scene's ArtSettingManager singleton. The two direct modes hand the setting to the manager, and
 * the auto-kill one also passes true. The Sphere mode runs an intensity coroutine whose handle is
 * kept, so a new activation or a deactivation can stop the previous run first. Deactivate removes
 * the setting's effect whichever mode is chosen.
 */
using UnityEngine;
using Magic.Visual;
using Magic.Helpers;
using VelveTec;

[AddComponentMenu("Activable/ArtSettingActivable")]
public class ArtSettingActivable : Activable
{
    /// <summary>
    /// The values are fixed because Unity saves enum fields as numbers, so renumbering would change
    /// what scenes already hold.
    /// </summary>
    public enum ArtSettingActivationType
    {
        Direct = 0,//Activate/desactivate directly with a gamePlayAction
        DirectAutoKill = 1,//Activate directly and kill after the transition durations
        Sphere = 2//Use an artsettingSphere
    }


    [CustomToolTip(true, "activableDesc", 15f)]
    [Header("General")]
    public ArtSettingActivationType actionType;

    //----------------------
    //Settings for direc and autoKill types
    /// <summary>
    /// the ArtSetting to apply on Effect
    /// </summary>
    [Tooltip("The artsetting to apply")]
    [Space]
    [ShowOnCondition("actionType", typeof(ArtSettingActivationType), ArtSettingActivationType.Direct)]
    public ArtSetting artsetting;



    //----------------------
    //Settings for Sphere Types
    [Space]
    [ShowOnCondition("actionType", typeof(ArtSettingActivationType), ArtSettingActivationType.Sphere)]
    public ArtSettingSphere artSphere;
    [ShowOnCondition("actionType", typeof(ArtSettingActivationType), ArtSettingActivationType.Sphere)]
    public AnimationCurve intensityDuringTime;
    [ShowOnCondition("actionType", typeof(ArtSettingActivationType), ArtSettingActivationType.Sphere)]
    public float changesDuration = 3;
    [ShowOnCondition("actionType", typeof(ArtSettingActivationType), ArtSettingActivationType.Sphere)]
    public bool enableShpereAtStartAndDisableAtEnd = true;

    private Coroutine changeSphereIntensity;

    // ACTION
    public void OnEnable()
    {
        // Missing references fall back to components on this GameObject, and this is checked on
        // each enable.
        if (artsetting == null)
            artsetting = GetComponent<ArtSetting>();
        if (artSphere == null)
        {
            artSphere = GetComponent<ArtSettingSphere>();
        }
    }

    public override void Activate()
    {
        switch (actionType)
        {
            case ArtSettingActivationType.Direct:
                SingletonMagic<ArtSettingManager>.singleton.AddDirectArtSetting(artsetting);
                break;
            case ArtSettingActivationType.DirectAutoKill:
                SingletonMagic<ArtSettingManager>.singleton.AddDirectArtSetting(artsetting, true);
                break;
            case ArtSettingActivationType.Sphere:
                // Stopping first keeps two intensity animations from driving the sphere at once
                // when Activate repeats.
                StopSphereCoroutine();
                EnableSphere();
                // The curve, the duration and the DisableSphere callback go to TordeLinAnimation,
                // which drives the sphere's intensity.
                changeSphereIntensity = StartCoroutine(TordeLinAnimation.ChangeArtSphereIntensity(artSphere, intensityDuringTime, changesDuration, DisableSphere));
                break;
        }
    }

    void EnableSphere()
    {
        // Both helpers do nothing when the flag is off or no sphere is set.
        if (enableShpereAtStartAndDisableAtEnd && artSphere)
            artSphere.enabled = true;
    }

    void DisableSphere()
    {
        if (enableShpereAtStartAndDisableAtEnd && artSphere)
            artSphere.enabled = false;
    }

    void StopSphereCoroutine()
    {
        if (changeSphereIntensity != null)
            StopCoroutine(changeSphereIntensity);
    }

    public override void Deactivate()
    {
        // The sphere is not disabled here, so it keeps whatever enabled state it had when stopped.
        StopSphereCoroutine();
        SingletonMagic<ArtSettingManager>.singleton.RemoveEffectOfArtSetting(artsetting);
    }
}
