/*
 * Shows the player UI's boss life bar when activated and keeps its fill in step with one health
 * manager, or with the average of several when cumulateEnemiesLife is set. ActivateBossLifeBar
 * records the tracked managers and shows the bar, and Update refreshes the fill every frame while
 * activated. HideBossLifeBar clears all tracking and hides the bar, both on deactivation and when
 * nothing tracked is left.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Rewired;

[AddComponentMenu("Activable/BossLifeBarTargetActivable")]
public class BossLifeBarTargetActivable : ReferenceActivable
{
    public bool cumulateEnemiesLife;
    public BossLifeBarInfo.BossLifeBarColorType colorType;

    private HealthManagerGeneric currentHealth;
    /// <summary>
    /// In cumulate mode each activation appends here; the same manager added twice counts twice in
    /// the average.
    /// </summary>
    private List<HealthManagerGeneric> multipleHealth = new List<HealthManagerGeneric>();

    private bool activated = false;

    public override Type[] CompatibleTypes
    {
        get
        {
            return compatibleTypes;
        }
    }

    public override void OnEnable()
    {
        activationCallbacks[typeof(HealthManagerGeneric)] = (activated, reference) => ActivateBossLifeBar(activated, reference as HealthManagerGeneric);
        activationCallbacks[typeof(GameObject)] = (activated, reference) => ActivateBossLifeBar(activated, (reference as GameObject).GetComponent<CustomBehavior>().HealthManager);
        activationCallbacks[typeof(CustomBehavior)] = (activated, reference) => ActivateBossLifeBar(activated, (reference as CustomBehavior).HealthManager);

        base.OnEnable();
    }

    public void ActivateBossLifeBar(bool activatedParam, HealthManagerGeneric reference)
    {
        // A null manager is ignored even when deactivating, so in that case the bar stays up.
        if (reference == null) return;
        if (activatedParam)
        {
            activated = true;
            PlayerUI.GetPlayerUI().ActivateBossLifeBar(true,colorType);
            if (cumulateEnemiesLife)
            {
                multipleHealth.Add(reference);
                // Example: ratios of 0.5 and 1.0 give a fill of 0.75.
                PlayerUI.GetPlayerUI().UpdateBossLifeBar(multipleHealth.Sum(healthL => healthL.CurrentLifeRatio) / multipleHealth.Count);
            }
            else
            {
                currentHealth = reference;
                PlayerUI.GetPlayerUI().UpdateBossLifeBar(currentHealth.CurrentLifeRatio);
            }
        }
        else
        {
            HideBossLifeBar();
        }
    }

    void HideBossLifeBar()
    {
        activated = false;
        currentHealth = null;
        // Hiding always passes the Boss color type, whatever colorType holds.
        PlayerUI.GetPlayerUI().ActivateBossLifeBar(false,BossLifeBarInfo.BossLifeBarColorType.Boss);
        multipleHealth.Clear();
    }

	public void Update () {
        if (activated)
        {
            if (cumulateEnemiesLife)
            {
                // Entries that compare equal to null are dropped on every frame, so the average
                // covers only the managers still present; once the list is empty, the bar is
                // hidden.
                multipleHealth = multipleHealth.Where(healthL => healthL != null).ToList();
                if (multipleHealth.Count > 0)
                    PlayerUI.GetPlayerUI().UpdateBossLifeBar(multipleHealth.Sum(healthL => healthL.CurrentLifeRatio) / multipleHealth.Count);
                else
                    HideBossLifeBar();
            }
            else if(currentHealth)
                PlayerUI.GetPlayerUI().UpdateBossLifeBar(currentHealth.CurrentLifeRatio);
            else
            {
                HideBossLifeBar();
            }
        }
	}

    static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(HealthManagerGeneric), typeof(CustomBehavior)};
}
