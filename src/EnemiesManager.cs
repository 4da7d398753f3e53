/*
 * Keeps track of spawned enemies so that gameplay code can query, count, cull and destroy them.
 * Enemies that have an EnemyFight component are sorted into size categories, each holding a
 * GameObject list and a component list. Enemies that have a LavaMonsterFight or CustomLightFight
 * component go into a separate pair of lists. Entries arrive and leave through the EnemySpawned
 * and EnemyUnspawned messages while the manager is enabled, and Update drops destroyed entries
 * every frame. Two coroutines started in Awake kill enemies that are far from the camera and
 * reposition per-player fight zones. Those zones only exist after UpdatePlayerListAndFightZones
 * has rebuilt the player lists and called CreateFightZones.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using HutongGames.PlayMaker.Actions;
using Magic.Helpers;

/// <summary>
/// Singleton manager that also keeps its own static myInstance, assigned in Awake, so the most
/// recent Awake decides which instance MyInstance returns.
/// </summary>
public class EnemiesManager : SingletonMagic<EnemiesManager> {

    /// <summary>
    /// Selects which groups DestroyAllEnemies ends: the category lists, the controller-less lists,
    /// both, PlayerNetSpawner's empty-controlled controllers, or every group (All).
    /// </summary>
    public enum DestroyType
    {
        Enemies,
        LavaMonsters,
        EnemiesAndLavaMonsters,
        EmptyControlled,
        All
    }

	/// <summary>
	/// Set in the inspector. Awake casts each array index to EnemySizeType, but
	/// GetEnemySizeCategory matches on each element's enemySizeType field, so element i must carry
	/// type i for both lookups to agree.
	/// </summary>
	public EnemySizeCategory[] enemySizeCategory;

    /// <summary>
    /// Flat list of every registered EnemyFight GameObject across all categories, returned by
    /// GetAllEnemies.
    /// </summary>
    List<GameObject> allEnemiesWithController;
    /// <summary>
    /// In each category, enemyList and fightCompList are index-aligned: entry i of both belongs to
    /// the same enemy, which is why every removal path removes from both.
    /// </summary>
    List<EnemyListPerCategory> allEnemiesPerCategory;
    List<FightZonePerCategory> allFightZonesPerCategory;
    /// <summary>
    /// Index-aligned with allNoControllerEnemyComp in the same way as the category lists.
    /// </summary>
    List<GameObject> allNoControllerEnemies;//lava monsters
    List<FightComponent> allNoControllerEnemyComp;

    /// <summary>
    /// How far below a fight zone the ground probe may reach, on top of its 2-unit upward start
    /// offset, before the zone counts as standing over a hole.
    /// </summary>
    public float maxDistanceIsHole = 5f;

    /// <summary>
    /// Rebuilt by UpdatePlayerList. playersAndAiList is a fresh copy of it with the AI controllers
    /// appended, and fight zones are assigned from that second list.
    /// </summary>
    public List<Custom2DController> playersList;
    public List<Custom2DController> playersAndAiList;

    /// <summary>
    /// Passivity state. arePassive is only recomputed by UpdateEnemiesPassivity, so enabling the
    /// rule has no effect until that method runs again.
    /// </summary>
    bool passivitySpecialRuleEnabled = false;
    EnemiesPassivityRule.PasivityCondition passivityCondition;
    bool arePassive = false;

    bool canBeHit = true;

    /// <summary>
    /// True only while the rule is enabled and the last evaluation found the enemies passive.
    /// </summary>
    public bool EnemiesArePassive
    {
        get { return passivitySpecialRuleEnabled && arePassive; }
    }

    /// <summary>
    /// False only when the rule is enabled, the enemies are passive and SetCanBeHit(false) was
    /// called. If the rule is disabled, the result is true whatever canBeHit holds.
    /// </summary>
    public bool EnemiesCanBeHit
    {
        get { return !(passivitySpecialRuleEnabled && arePassive && !canBeHit); }
    }

    static EnemiesManager myInstance;
	public static EnemiesManager MyInstance
	{
		get
		{
			return myInstance;
		}
		set
		{
			myInstance = value;
		}
	}

	/// <summary>
	/// Builds one enemy holder per category. A fight-zone holder is built only for categories with
	/// computeFightZone set, and its fightZones array stays null until CreateFightZones fills it.
	/// The two coroutines start last, after every list they read exists.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

        myInstance = this;

        //fight zone
        allFightZonesPerCategory = new List<FightZonePerCategory>();

        //initalize all container
        allEnemiesPerCategory = new List<EnemyListPerCategory>();
        allEnemiesWithController = new List<GameObject>();
        for (int i = 0; i < enemySizeCategory.Length; i++)
		{
            //enemy
            EnemyListPerCategory enemyListPerCategory = new EnemyListPerCategory();
            enemyListPerCategory.type = (EnemySizeType)i;
            enemyListPerCategory.enemyList = new List<GameObject>();
            enemyListPerCategory.fightCompList = new List<EnemyFight>();
            allEnemiesPerCategory.Add(enemyListPerCategory);

            //fight zone
            if(enemySizeCategory[i].computeFightZone)
            {
                FightZonePerCategory fzpc = new FightZonePerCategory();
                fzpc.type = (EnemySizeType)i;
                allFightZonesPerCategory.Add(fzpc);
            }
        }

        //lava monsters
        allNoControllerEnemies = new List<GameObject>();
        allNoControllerEnemyComp = new List<FightComponent>();

        // The random interval is drawn once here, so DestroyFarEnemies runs at one fixed period
        // between 2 and 3 seconds for the lifetime of this instance.
        wait = new WaitForSeconds(UnityEngine.Random.Range(2f, 3f));
        StartCoroutine(DestroyFarEnemies());
        StartCoroutine(UpdateAllFightZone());
    }

    /// <summary>
    /// Collects the targets first and calls Death afterwards. Any change Death makes to the
    /// manager's lists therefore cannot happen while these loops walk them.
    /// </summary>
    public void DestroyAllEnemies(DestroyType type)
    {
        List<CustomBehavior> allConcernedEnemies = new List<CustomBehavior>();

        if (type == DestroyType.Enemies || type == DestroyType.EnemiesAndLavaMonsters || type == DestroyType.All)
        {
            foreach (EnemyListPerCategory cat in allEnemiesPerCategory)
            {
                foreach (EnemyFight ef in cat.fightCompList)
                {
                    if (ef && ef.controller)
                    {
                        allConcernedEnemies.Add(ef.controller);
                    }
                }
            }
        }

        if (type == DestroyType.LavaMonsters || type == DestroyType.EnemiesAndLavaMonsters || type == DestroyType.All)
        {
            foreach (FightComponent nonAIComp in allNoControllerEnemyComp)
            {
                if (nonAIComp && nonAIComp.CustomBehavior)
                {
                    allConcernedEnemies.Add(nonAIComp.CustomBehavior);
                }
            }
        }

        // Empty-controlled controllers are returned to the pool directly instead of dying, and
        // both spawner lists are emptied afterwards.
        if (type == DestroyType.EmptyControlled || type == DestroyType.All)
        {
            foreach (Custom2DController ecc in PlayerNetSpawner.EmptyControlledControllers)
            {
                if (ecc)
                {
                    PrefabPool.Release(ecc.gameObject, false);
                }
            }
            PlayerNetSpawner.EmptyControlledControllers.Clear();
            foreach (Custom2DController ecc in PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers)
            {
                if (ecc)
                {
                    PrefabPool.Release(ecc.gameObject, false);
                }
            }
            PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers.Clear();
        }

        //Killing
        foreach (CustomBehavior enemy in allConcernedEnemies)
        {
            // Skips entries that became null or were destroyed by an earlier Death call in this
            // loop.
            if (enemy != null)
            {
                enemy.Death();
            }
        }
    }

    WaitForSeconds wait;
	/// <summary>
	/// Does nothing until the first players have spawned. Distances are compared squared against
	/// each category's distanceWhenDestroyed, and a value of 0 or less disables culling for that
	/// category. Example: a distance of 30 gives a threshold of 900, so an enemy offset (40, 0)
	/// from the camera gives 1600 &gt; 900 and dies if KillWhenOffCam allows it.
	/// </summary>
	IEnumerator DestroyFarEnemies()
    {
        while(true)
        {
            if (PlayerNetSpawner.MyInstance && PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned)
            {
                for (int i = 0; i < allEnemiesPerCategory.Count; i++)
                {
                    EnemySizeCategory enemySizeCat = GetEnemySizeCategory(allEnemiesPerCategory[i].type);
                    if (enemySizeCat.distanceWhenDestroyed > 0)
                    {
                        for (int j = 0; j < allEnemiesPerCategory[i].fightCompList.Count; j++)
                        {
                            if (allEnemiesPerCategory[i].fightCompList[j].enabled)
                            {
                                // The Vector2 casts drop z, so only the horizontal and vertical
                                // distance to the camera count.
                                if (((Vector2)allEnemiesPerCategory[i].fightCompList[j].transform.position - (Vector2)SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition()).sqrMagnitude > enemySizeCat.distanceWhenDestroyed * enemySizeCat.distanceWhenDestroyed)
                                {
                                    if (allEnemiesPerCategory[i].fightCompList[j].Controller2D && allEnemiesPerCategory[i].fightCompList[j].Controller2D.KillWhenOffCam())
                                    {
                                        allEnemiesPerCategory[i].fightCompList[j].Controller2D.Death();
                                    }
                                }
                            }
                        }
                    }
                }

                // Controller-less enemies use a fixed 20-unit radius, compared as 400 in squared
                // units.
                float lavaMonsterDestroyedDistance = 20;
                for (int j = 0; j < allNoControllerEnemyComp.Count; j++)
                {
                    if (allNoControllerEnemyComp[j].enabled)
                    {
                        if (((Vector2)allNoControllerEnemyComp[j].transform.position - (Vector2)SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition()).sqrMagnitude > lavaMonsterDestroyedDistance * lavaMonsterDestroyedDistance)
                        {
                            if (allNoControllerEnemyComp[j].CustomBehavior != null && allNoControllerEnemyComp[j].CustomBehavior.KillWhenOffCam())
                            {
                                allNoControllerEnemyComp[j].CustomBehavior.Death();
                            }
                        }
                    }
                }
            }
            yield return wait;
        }
    }
	/// <summary>
	/// Uses its own local wait of 0.5 to 1 second, which hides the shared field used by
	/// DestroyFarEnemies.
	/// </summary>
	IEnumerator UpdateAllFightZone()
	{
		WaitForSeconds wait = new WaitForSeconds(UnityEngine.Random.Range(.5f, 1f));
		while(true)
		{
            if(allFightZonesPerCategory != null)
            {
                for (int i = 0; i < allFightZonesPerCategory.Count; i++)
                {
                    UpdateFightZones(allFightZonesPerCategory[i]);
                }
            }
			yield return wait;
		}
	}
	/// <summary>
	/// Prunes destroyed enemies every frame so that the getters mostly hand out live objects.
	/// </summary>
	void Update()
	{
        if(allEnemiesPerCategory != null)
        {
            for (int i = 0; i < allEnemiesPerCategory.Count; i++)
            {
                UpdateAllEnemies(allEnemiesPerCategory[i]);
            }
        }

        for (int i = 0; i < allEnemiesWithController.Count; i++)
        {
            if (!allEnemiesWithController[i])
            {
                // Decrementing i after RemoveAt makes the loop revisit index i, which now holds
                // the next element.
                allEnemiesWithController.RemoveAt(i);
                i--;
            }
        }

        UpdateAllLavaEnemies();
    }

    /// <summary>
    /// Two passes keep the lists aligned. The first removes both entries when the GameObject is
    /// gone. The second removes both entries when only the component is gone, guarding the
    /// enemyList removal in case that list is already shorter.
    /// </summary>
    void UpdateAllEnemies(EnemyListPerCategory enemyListPerCategory)
    {
        for (int i = 0; i < enemyListPerCategory.enemyList.Count; i++)
        {
            if (!enemyListPerCategory.enemyList[i])
            {
                enemyListPerCategory.enemyList.RemoveAt(i);
                enemyListPerCategory.fightCompList.RemoveAt(i);
                i--;
            }
        }
        for (int i = 0; i < enemyListPerCategory.fightCompList.Count; i++)
        {
            if (!enemyListPerCategory.fightCompList[i])
            {
                enemyListPerCategory.fightCompList.RemoveAt(i);
                if (enemyListPerCategory.enemyList.Count > i)
                {
                    enemyListPerCategory.enemyList.RemoveAt(i);
                }
                i--;
            }
        }
    }

    /// <summary>
    /// Also removes objects that are inactive in the hierarchy, and it removes the matching
    /// component at the same index.
    /// </summary>
    void UpdateAllLavaEnemies()
    {
        for (int i = 0; i < allNoControllerEnemies.Count; i++)
        {
            if (!allNoControllerEnemies[i] || !allNoControllerEnemies[i].activeInHierarchy)
            {
                allNoControllerEnemies.RemoveAt(i);
                allNoControllerEnemyComp.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Linear search on each element's enemySizeType, where the first match wins. It returns
    /// default(EnemySizeCategory) when the array is null or holds no match.
    /// </summary>
    public EnemySizeCategory GetEnemySizeCategory(EnemySizeType enemySizeType)
    {
        if (enemySizeCategory != null)
        {
            foreach (EnemySizeCategory esc in enemySizeCategory)
            {
                if (esc.enemySizeType == enemySizeType)
                {
                    return esc;
                }
            }
        }
        return default(EnemySizeCategory);
    }

    /// <summary>
    /// Returns the live array. The result is null for categories without computeFightZone, for
    /// unknown types, or before CreateFightZones has run.
    /// </summary>
    public FightZone[] GetFightZonePerCategory(EnemySizeType enemySizeType)
    {
        if (allFightZonesPerCategory != null)
        {
            for (int i = 0; i < allFightZonesPerCategory.Count; i++)
            {
                if (allFightZonesPerCategory[i].type == enemySizeType)
                {
                    return allFightZonesPerCategory[i].fightZones;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the live list. An unknown type gets a new empty list, so reading Count works, but
    /// anything added to that list is not kept.
    /// </summary>
    public List<GameObject> GetEnemiesPerCategory(EnemySizeType enemySizeType)
    {
        if (allEnemiesPerCategory != null)
        {
            for(int i = 0; i < allEnemiesPerCategory.Count; i++)
            {
                if(allEnemiesPerCategory[i].type == enemySizeType)
                {
                    return allEnemiesPerCategory[i].enemyList;
                }
            }
        }
        return new List<GameObject>();
    }

    /// <summary>
    /// Unlike GetEnemiesPerCategory, this returns null for an unknown type.
    /// </summary>
    public List<EnemyFight> GetEnemiesFightCompPerCategory(EnemySizeType enemySizeType)
    {
        if (allEnemiesPerCategory != null)
        {
            for (int i = 0; i < allEnemiesPerCategory.Count; i++)
            {
                if (allEnemiesPerCategory[i].type == enemySizeType)
                {
                    return allEnemiesPerCategory[i].fightCompList;
                }
            }
        }
        return null;
    }

    public List<EnemyListPerCategory> GetAllEnemiesPerCategory()
    {
        return allEnemiesPerCategory;
    }

    public List<GameObject> GetAllEnemies(bool copy = false)
    {
        // With copy set to true, callers get a snapshot they can iterate while Update or the
        // message handlers change the original.
        return copy?allEnemiesWithController.ToList(): allEnemiesWithController;
    }

    /// <summary>
    /// Prunes before counting. Destroyed enemies are removed from both aligned lists. Inactive
    /// enemies go through EnemyUnspawn, which removes them from the category matching their
    /// enemySizeType, and j is then decremented so that index is checked again. The second loop
    /// simply totals the remaining entries.
    /// </summary>
    public int GetAllEnemiesCount()
    {
        for (int i = 0; i < allEnemiesPerCategory.Count; i++)
        {
            for (int j = 0; j < allEnemiesPerCategory[i].enemyList.Count; j++)
            {
                if (!allEnemiesPerCategory[i].enemyList[j])
                {
                    allEnemiesPerCategory[i].enemyList.RemoveAt(j);
                    allEnemiesPerCategory[i].fightCompList.RemoveAt(j);
                    j--;
                }
                else if (!allEnemiesPerCategory[i].enemyList[j].activeInHierarchy)
                {
                    EnemyUnspawn(allEnemiesPerCategory[i].enemyList[j]);
                    j--;
                }
                else
                {
                    //nothing rigth now
                }
            }
        }
        int count = 0;

        for (int i = 0; i < allEnemiesPerCategory.Count; i++)
        {
            for (int j = 0; j < allEnemiesPerCategory[i].enemyList.Count; j++)
            {
                count++;
            }
        }
        return count;
    }
    public List<EnemyFight> GetAllEnemyFightComponents()
    {
        // Builds a new flattened list on each call, in category order.
        return allEnemiesPerCategory.SelectMany(enemyList => enemyList.fightCompList).ToList();
    }
    /// <summary>
    /// Collects the Controller2D of every tracked enemy whose GetIsControllable returns true,
    /// skipping missing components and controllers.
    /// </summary>
    public List<Custom2DController> GetAllControllables()
    {
        List<Custom2DController> list = new List<Custom2DController>();

        for (int i = 0; i < allEnemiesPerCategory.Count; i++)
        {
            for (int j = 0; j < allEnemiesPerCategory[i].fightCompList.Count; j++)
            {
                if (allEnemiesPerCategory[i].fightCompList[j] && allEnemiesPerCategory[i].fightCompList[j].Controller2D && allEnemiesPerCategory[i].fightCompList[j].Controller2D.GetIsControllable())
                {
                    list.Add(allEnemiesPerCategory[i].fightCompList[j].Controller2D);
                }
            }
        }

        return list;
    }


    //lava monsters
    public List<GameObject> GetAllLavaEnemies(bool copy = false)
    {
        // The copy flag works the same way as in GetAllEnemies.
        return copy ? allNoControllerEnemies.ToList() : allNoControllerEnemies;
    }
    /// <summary>
    /// Returns the live list, with no copy option.
    /// </summary>
    public List<FightComponent> GetAllLavaEnemyFightComponents()
    {
        return allNoControllerEnemyComp;
    }
    public int GetAllLavaEnemiesCount()
    {
        // Returns 0 if the list does not exist yet, for example before Awake.
        return allNoControllerEnemies != null? allNoControllerEnemies.Count : 0;
    }


    /// <summary>
    /// Only enemies that spawn while the manager is enabled get registered. Subscriptions are
    /// removed again in OnDisable.
    /// </summary>
    void OnEnable()
    {
        EventManager.AddListener(CustomMessage.EnemySpawned, EnemySpawn);
        EventManager.AddListener(CustomMessage.EnemyUnspawned, EnemyUnspawn);
    }
    void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.EnemySpawned, EnemySpawn);
        EventManager.RemoveListener(CustomMessage.EnemyUnspawned, EnemyUnspawn);
    }

    /// <summary>
    /// Swaps the from controller for the to controller at the same index in playersList, leaving
    /// the list unchanged if from is not in it.
    /// </summary>
    [Obsolete]
    void ChangePlayer(object changeControllerParam)
    {
        if (changeControllerParam != null)
        {
            ChangeController changeController = (ChangeController)changeControllerParam;
            if (playersList.Contains(changeController.from))
            {
                playersList[playersList.IndexOf(changeController.from)] = changeController.to;
            }
        }
    }

    /// <summary>
    /// Sorts a spawned object by its FightComponent type. For an EnemyFight, the controller is
    /// filled in from AI2DController when missing, and the enemy is added to the category matching
    /// its enemySizeType and to the flat list. An enemy whose type matches no category is not
    /// tracked. Adventure statistics are counted only when the component's
    /// takeIntoSpawnedEnemiesStats flag is set.
    /// </summary>
    public void EnemySpawn(object enemySpawned)
    {
        GameObject enemy = (GameObject)enemySpawned;
        if (enemy)
        {
            FightComponent fc = enemy.GetComponent<FightComponent>();
            if(fc is EnemyFight)
            {
                EnemyFight ef = fc as EnemyFight;
                EnemySizeType enemySizeTypeOfEnemy = ef.enemySizeType;
                if (!ef.controller)
                {
                    ef.controller = ef.GetComponent<AI2DController>();
                }
                // Enemies that are currently controlled, or whose state machine is in the
                // WaitForTrigger state, are left out of every list.
                if (ef && !ef.controller.isControlled && !ef.controller.stateMachine.IsStateActive("WaitForTrigger"))
                {
                    for (int i = 0; i < allEnemiesPerCategory.Count; i++)
                    {
                        if (allEnemiesPerCategory[i].type == enemySizeTypeOfEnemy)
                        {
                            MagicGameObject.AddUniqueList(allEnemiesPerCategory[i].enemyList, enemy);
                            MagicGameObject.AddUniqueList(allEnemiesPerCategory[i].fightCompList, ef);
                            MagicGameObject.AddUniqueList(allEnemiesWithController, enemy);
                            if (SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior && ef.takeIntoSpawnedEnemiesStats)
                            {
                                SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.AddSpawnedEnemy();
                            }
                            // Stops at the first category whose type matches.
                            break;
                        }
                    }
                }
            }
            else if(fc is LavaMonsterFight || fc is CustomLightFight)
            {
                //lava enemies
                MagicGameObject.AddUniqueList(allNoControllerEnemies, enemy);
                // Controller-less enemies are not split by category. The GameObject and its
                // component are added together so the two lists stay aligned.
                MagicGameObject.AddUniqueList(allNoControllerEnemyComp, fc);

                if (SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior && fc.takeIntoSpawnedEnemiesStats)
                {
                    SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.AddSpawnedEnemy();
                }
            }            
        }
    }

    /// <summary>
    /// Mirrors EnemySpawn. The category is found again from enemySizeType, and List.Remove deletes
    /// the first reference match. An object that was never registered leaves every list unchanged.
    /// </summary>
    public void EnemyUnspawn(object enemyUnspawned)
    {
        GameObject enemy = (GameObject)enemyUnspawned;
        if (enemy)
        {
            FightComponent fc = enemy.GetComponent<FightComponent>();
            if (fc is EnemyFight)
            {
                EnemyFight ef = fc as EnemyFight;
                if (ef)
                {
                    EnemySizeType enemySizeTypeOfEnemy = ef.enemySizeType;
                    for (int i = 0; i < allEnemiesPerCategory.Count; i++)
                    {
                        if (allEnemiesPerCategory[i].type == enemySizeTypeOfEnemy)
                        {
                            allEnemiesPerCategory[i].enemyList.Remove(enemy);
                            allEnemiesPerCategory[i].fightCompList.Remove(ef);
                            allEnemiesWithController.Remove(enemy);
                            break;
                        }
                    }
                }
            }
            else if (fc is LavaMonsterFight || fc is CustomLightFight)
            {
                //lava
                allNoControllerEnemies.Remove(enemy);
                allNoControllerEnemyComp.Remove(fc);
            }
        }
    }

    /// <summary>
    /// Skips categories that have no enemies. Each zone sits rangeX ahead of its player in
    /// targetDirection. Example: a player at (10, 0) with identity rotation, targetDirection -1 and
    /// rangeX 3 gives (7, 0). The zone is then moved, disabled or enabled by the neighbour,
    /// overlap, wall and ground checks below.
    /// </summary>
    void UpdateFightZones(FightZonePerCategory fightZonePC)
    {
        if (GetEnemiesPerCategory(fightZonePC.type).Count <= 0)
        {
            return;
        }
        FightZone[] fightZone = fightZonePC.fightZones;

        EnemySizeCategory enemySizeCategory = GetEnemySizeCategory(fightZonePC.type);

        if (fightZone != null && fightZone.Length > 0)
        {
            for (int i = 0; i < fightZone.Length; i++)
            {
                if (fightZone[i] != null)
                {
                    // Slots without a player, meaning those beyond the first four players or left
                    // unfilled, are switched off.
                    if (!fightZone[i].associedPlayerController)
                    {
                        fightZone[i].enabled = false;
                        continue;
                    }

                    fightZone[i].position = fightZone[i].associedPlayerController.GetPosition() + fightZone[i].associedPlayerController.transform.rotation * Vector3.right * fightZone[i].targetDirection * enemySizeCategory.rangeX;

                    bool isInAnotherPlayerRange = false;
                    for (int j = 0; j < playersAndAiList.Count; j++)
                    {
                        if (fightZone[i].associedPlayerController != playersAndAiList[j])
                        {
                            // If another player or AI root bone lies within rangeX horizontally,
                            // the zone's x moves to the midpoint of the two root bones. Example:
                            // own root at 10, other root at 5, zone at 7, rangeX 3: 7 lies between
                            // 2 and 8, so x becomes 7.5.
                            if (fightZone[i].position.x < playersAndAiList[j].GetRootBonePosition().x + enemySizeCategory.rangeX)
                                if (fightZone[i].position.x > playersAndAiList[j].GetRootBonePosition().x - enemySizeCategory.rangeX)
                                {
                                    fightZone[i].position.x = (fightZone[i].associedPlayerController.GetRootBonePosition().x + playersAndAiList[j].GetRootBonePosition().x) / 2;
                                    break;
                                }
                        }
                    }

                    if (isInAnotherPlayerRange)
                    {
                        continue;
                    }

                    // Checks the enabled flag of every other zone. Earlier zones already carry
                    // this pass's result, while later zones still carry the previous pass's
                    // result. Example: zones at x 7 and 8.5 with rangeX 3 overlap, so the current
                    // one is disabled.
                    for (int j = 0; j < fightZone.Length; j++)
                    {
                        if (fightZone[i] != fightZone[j] && fightZone[j].enabled && fightZone[i].position.x < fightZone[j].position.x + enemySizeCategory.rangeX && fightZone[i].position.x > fightZone[j].position.x - enemySizeCategory.rangeX)
                        {
                            fightZone[i].enabled = false;
                            isInAnotherPlayerRange = true;
                            break;
                        }
                    }

                    if (isInAnotherPlayerRange)
                    {
                        continue;
                    }

                    // A horizontal ray from 2 units above the player, in the zone's direction,
                    // over the sum of the three offsets, against the Ground layer. The shift turns
                    // the layer index into a mask bit.
                    RaycastHit2D wallRay = Physics2D.Raycast(fightZone[i].associedPlayerController.transform.position + Vector3.up * 2f, fightZone[i].targetDirection * Vector2.right, enemySizeCategory.offsetFromPlayerInWaitingZone + enemySizeCategory.offsetRecalibration + enemySizeCategory.offsetFromEachOtherInWaitingZone, 1 << LayerMask.NameToLayer("Ground"));
                    // Vector2.Angle is 0 for flat ground, so a hit steeper than maxSlopeAngle
                    // counts as a wall and the zone is disabled.
                    if (wallRay && Vector2.Angle(wallRay.normal, Vector2.up) > GlobalParam.GlobalGameParam.maxSlopeAngle)
                    {
                        fightZone[i].enabled = false;
                        continue;
                    }

                    // Starts 2 units above the zone and casts down maxDistanceIsHole + 2 units.
                    // Finding no ground means a hole and disables the zone, and any hit re-enables
                    // it.
                    RaycastHit2D hit = Physics2D.Raycast(fightZone[i].position + Vector2.up * 2f, Vector2.down, maxDistanceIsHole + 2f, 1 << LayerMask.NameToLayer("Ground"));
                    if (!hit)
                    {
                        fightZone[i].enabled = false;
                        continue;
                    }
                    else
                    {
                        fightZone[i].enabled = true;
                        continue;
                    }
                }
            }
        }
    }

	/// <summary>
	/// Uses eight slots as four pairs. Slot 2i faces right (+1) and slot 2i+1 faces left (-1).
	/// Existing zones are reused, reset to the origin and disabled. Only the first four entries of
	/// playersAndAiList get a pair, and unassigned pairs stay without a player.
	/// </summary>
	void CreateFightZones(FightZonePerCategory fightPerCat)
	{
        if (fightPerCat.fightZones == null)
		{
            fightPerCat.fightZones = new FightZone[2*4];
        }

		for (int i = 0; i < 4; i++)
		{
			if (fightPerCat.fightZones[2 * i] == null)
			{
				fightPerCat.fightZones[2 * i] = new FightZone();
			}
            fightPerCat.fightZones[2 * i].position = new Vector2(0f, 0f);
            fightPerCat.fightZones[2 * i].targetDirection = 1;
            fightPerCat.fightZones[2 * i].enabled = false;
            fightPerCat.fightZones[2 * i].associedPlayer = null;
            fightPerCat.fightZones[2 * i].associedPlayerController = null;

            if (fightPerCat.fightZones[2 * i + 1] == null)
            {
                fightPerCat.fightZones[2 * i + 1] = new FightZone();
            }
            fightPerCat.fightZones[2 * i + 1].position = new Vector2(0f, 0f);
            fightPerCat.fightZones[2 * i + 1].targetDirection = -1;
            fightPerCat.fightZones[2 * i + 1].enabled = false;
            fightPerCat.fightZones[2 * i + 1].associedPlayer = null;
            fightPerCat.fightZones[2 * i + 1].associedPlayerController = null;
        }
		for (int i = 0; i < playersAndAiList.Count && i < 4; i++)
		{
            // Fetches the Custom2DController on the entry's own GameObject, and both zones of the
            // pair store it and its transform.
            Custom2DController controller2D = playersAndAiList[i].GetComponent<Custom2DController>();
			fightPerCat.fightZones[2 * i].associedPlayer = playersAndAiList[i].transform;
            fightPerCat.fightZones[2 * i].associedPlayerController = controller2D;

			fightPerCat.fightZones[2 * i + 1].associedPlayer = playersAndAiList[i].transform;
            fightPerCat.fightZones[2 * i + 1].associedPlayerController = controller2D;
        }
	}

    /// <summary>
    /// Clears the given list and refills it from SpawnedPlayers, keeping players that are non-null,
    /// active, alive, not invisible and flagged to generate fight zones. Because the list is passed
    /// by ref, a null list is replaced with a new one, and an existing list object is reused.
    /// </summary>
    public static List<Custom2DController> UpdatePlayerList(ref List<Custom2DController> playersListParam)
    {
        if(playersListParam == null)
        {
            playersListParam = new List<Custom2DController>();
        }
        playersListParam.Clear();

        //remake the players list
        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
        {
            if (PlayerNetSpawner.SpawnedPlayers[i] != null && PlayerNetSpawner.SpawnedPlayers[i].gameObject.activeSelf && !PlayerNetSpawner.SpawnedPlayers[i].IsDead && !PlayerNetSpawner.SpawnedPlayers[i].Invisible && PlayerNetSpawner.SpawnedPlayers[i].GenerateFightZones)
            {
                playersListParam.Add(PlayerNetSpawner.SpawnedPlayers[i]);
            }
        }

        return playersListParam;
    }


    /// <summary>
    /// The order matters: players are rebuilt first, passivity is evaluated against the new
    /// playersList, and the fight zones are rebuilt from the new playersAndAiList. The zones are
    /// then left disabled until the next UpdateFightZones pass.
    /// </summary>
    public void UpdatePlayerListAndFightZones(object sender)
    {
        UpdatePlayerList(ref playersList);

        playersAndAiList = playersList.ToList();

        if(PlayerNetSpawner.AiPlayersControllers != null && PlayerNetSpawner.AiPlayersControllers.Count > 0)
        {
            playersAndAiList.AddRange(PlayerNetSpawner.AiPlayersControllers);
        }

        UpdateEnemiesPassivity();

        //fight zone
        if (allFightZonesPerCategory != null)
        {
            for (int i = 0; i < allFightZonesPerCategory.Count; i++)
            {
                CreateFightZones(allFightZonesPerCategory[i]);
            }
        }
    }

    /// <summary>
    /// Does nothing while the rule is disabled. Example: with AtLeastOneControlled, players A
    /// (controlled) and B (not controlled) give true, while NobodyInControlled gives false. An
    /// empty playersList gives false for both, and a condition outside these three cases leaves
    /// arePassive unchanged.
    /// </summary>
    public void UpdateEnemiesPassivity()
    {
        if (!passivitySpecialRuleEnabled)
        {
            return;
        }

        switch (passivityCondition)
        {
            case EnemiesPassivityRule.PasivityCondition.Always:
                arePassive = true;
                break;

            case EnemiesPassivityRule.PasivityCondition.AtLeastOneControlled:
                arePassive = (playersList.Count > 0 && playersList.Where(spw => spw.GetIsControlled()).Count() > 0);
                break;

            case EnemiesPassivityRule.PasivityCondition.NobodyInControlled:
                arePassive = playersList.Count > 0 && playersList.Where(spw => spw.GetIsControlled()).Count() == 0;
                break;
        }
    }

    /// <summary>
    /// Stores the condition without evaluating it, so the previous arePassive value applies until
    /// UpdateEnemiesPassivity next runs.
    /// </summary>
    public void EnableEnemiesPassivity(EnemiesPassivityRule.PasivityCondition condition)
    {
        passivitySpecialRuleEnabled = true;
        passivityCondition = condition;
    }

    /// <summary>
    /// Also clears arePassive, so re-enabling the rule starts from "not passive".
    /// </summary>
    public void DisableEnemiesPassivity()
    {
        passivitySpecialRuleEnabled = false;
        arePassive = false;
    }

    /// <summary>
    /// Only has an effect while EnemiesArePassive is true; see EnemiesCanBeHit.
    /// </summary>
    public void SetCanBeHit(bool hit)
    {
        canBeHit = hit;
    }


    /// <summary>
    /// Takes an instance from PrefabPool at the given position with identity rotation and returns
    /// it. A null prefab returns null. When no spawn target is given, InitSpawning receives
    /// Vector3.zero, and InitSpawning is only called if the object has a CustomBehavior.
    /// </summary>
    public static GameObject SpawnEnemy(GameObject enemyPrefab, Vector3 position, float speed = 0f, Vector3? spawnTargetParam = null, bool spawnWithoutColliders = true, EnemySpawnerActivable.EnemiesModifiers enemiesModifier = null, SpawnEnemies.EnemyModifiers modifiers = null, bool skipSpawningState = false, EnemiesPropertiesPreset preset = null)
    {
        GameObject enemyObject = null;

        if (enemyPrefab)
        {
            Vector3 spawnTarget = Vector3.zero;

            if (spawnTargetParam != null)
            {
                spawnTarget = spawnTargetParam.Value;
            }

            enemyObject = PrefabPool.Instantiate(enemyPrefab, position, Quaternion.identity);
            CustomBehavior customBehavior = enemyObject.GetComponent<CustomBehavior>();
            if (customBehavior)
            {
                customBehavior.InitSpawning(spawnTarget, speed, spawnWithoutColliders, enemiesModifier, modifiers, skipSpawningState, preset);
            }
        }
        return enemyObject;
    }
}

/// <summary>
/// Holder that pairs an enemy GameObject with a float difference value, both set by the
/// constructor.
/// </summary>
public class EnemiesAndDifference
{
    public GameObject enemy;
    public float difference;

    public EnemiesAndDifference(GameObject enemy, float diff)
    {
        this.enemy = enemy;
        this.difference = diff;
    }
}
