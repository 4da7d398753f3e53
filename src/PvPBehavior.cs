using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Magic.Visual;
using UnityEngine;

/// <summary>
/// Versus mode with lives: each player starts with LivesPerPlayer lives and loses one per death;
/// the match ends when at most one team has lives left, or, when the timer ends, the teams with the
/// most lives left win. Also holds the team colours and the icons shown over versus players.
/// </summary>
public class PvPBehavior : GlobalGameplayManager.MultiplayerGameMode
{
    public static SingletonVar<PvPBehavior> singleton;

    /// <summary>
    /// One player's versus data, kept on its HardwareControllerAndInfo.
    /// </summary>
    [Serializable]
    public class PlayerPVPData
    {
        public int team;
        public int lives;
        public int kills;
        public int skinId;
        public int hardwareIndex;
        /// <summary>
        /// Bundle name of the controllable character chosen for this player.
        /// </summary>
        public string controllableName;
        public GameObject controllablePrefab;
    }

    [Header("PvP")]
    public int livesPerPlayer = 3;
    public int livesPerPlayerOnline = 3;
    public int defaultLivesPerPlayerOnline = 3;
    public float slowMotionRatio = 0.2f;
    public float slowMotionDuration = 3f;
    public Color[] teamColors = new Color[] { Color.red, Color.blue, Color.green, Color.yellow };

    [Header("Icons")]
    public GameObject teamIconPrefab;
    public GameObject lifeBarIconPrefab;
    public GameObject enemiesLifeBarIconPrefab;

    private bool initDone;

    public bool InitDone { get { return initDone; } }

    public int LivesPerPlayer
    {
        get { return PlayerNetSpawner.isOnline ? livesPerPlayerOnline : livesPerPlayer; }
    }

    public void Awake()
    {
        singleton = new SingletonVar<PvPBehavior>(this);
    }

    private void OnEnable()
    {
        initDone = false;
        EventManager.AddListener(CustomMessage.PlayerDead, OnPlayerDead);
    }

    private void OnDisable()
    {
        initDone = false;
        EventManager.RemoveListener(CustomMessage.PlayerDead, OnPlayerDead);
    }

    /// <summary>
    /// Gives every active player its full lives and no kills, and returns the active players.
    /// </summary>
    public static List<HardwareControllerAndInfo> HardwarePVPInit()
    {
        List<HardwareControllerAndInfo> activeControllers = PlayerNetSpawner.ActiveHardwareController;
        if (activeControllers == null)
        {
            return null;
        }
        int lives = singleton != null && singleton.GetInstance() ? singleton.GetInstance().LivesPerPlayer : 1;
        foreach (HardwareControllerAndInfo hardware in activeControllers)
        {
            hardware.pvpData.lives = lives;
            hardware.pvpData.kills = 0;
            hardware.pvpData.hardwareIndex = hardware.index;
        }
        return activeControllers;
    }

    public override void Init()
    {
        base.Init();
        HardwarePVPInit();
        initDone = true;
    }

    public override void ApplyChanges()
    {
        base.ApplyChanges();
        this.enabled = true;
    }

    public override void RevertChanges()
    {
        base.RevertChanges();
        this.enabled = false;
    }

    /// <summary>
    /// A player's death costs its hardware one life; transformations are not players of their own.
    /// </summary>
    private void OnPlayerDead(object sender)
    {
        if (!initDone || !SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyLifes())
        {
            return;
        }
        PlayerControllerCustom controller = sender as PlayerControllerCustom;
        if (!controller || controller.isTransformation)
        {
            return;
        }
        HardwareControllerAndInfo hardware = PlayerNetSpawner.GetHardWareFromPlayer(controller);
        if (hardware != null && hardware.pvpData.lives > 0)
        {
            hardware.pvpData.lives--;
        }
    }

    private void Update()
    {
        if (!initDone)
        {
            return;
        }
        List<HardwareControllerAndInfo> active = PlayerNetSpawner.ActiveHardwareController;
        if (active == null || active.Count == 0)
        {
            return;
        }
        int teamsAlive = active.Where(hard => hard.pvpData.lives > 0).Select(hard => hard.pvpData.team).Distinct().Count();
        int teams = active.Select(hard => hard.pvpData.team).Distinct().Count();
        // A match of a single team never ends on lives, only when that team is out.
        if (teamsAlive == 0 || (teams > 1 && teamsAlive <= 1))
        {
            EndOfPvp();
        }
    }

    public override void EndOfTimer()
    {
        base.EndOfTimer();
        EndOfPvp();
    }

    /// <summary>
    /// The winners are the players of the teams with the most lives left.
    /// </summary>
    public List<PlayerPVPData> GetWinners()
    {
        List<PlayerPVPData> winners = new List<PlayerPVPData>();
        List<HardwareControllerAndInfo> active = PlayerNetSpawner.ActiveHardwareController;
        if (active == null || active.Count == 0)
        {
            return winners;
        }
        Dictionary<int, int> livesPerTeam = new Dictionary<int, int>();
        foreach (HardwareControllerAndInfo hard in active)
        {
            int lives;
            livesPerTeam.TryGetValue(hard.pvpData.team, out lives);
            livesPerTeam[hard.pvpData.team] = lives + hard.pvpData.lives;
        }
        int best = livesPerTeam.Values.Max();
        foreach (HardwareControllerAndInfo hard in active)
        {
            if (best > 0 && livesPerTeam[hard.pvpData.team] == best)
            {
                winners.Add(hard.pvpData);
            }
        }
        return winners;
    }

    public void EndOfPvp()
    {
        initDone = false;
        SingletonMagic<GlobalGameplayManager>.singleton.EndOfPvp(slowMotionRatio, slowMotionDuration, GetWinners());
    }

    public int LivesLeft(PlayerControllerCustom controller)
    {
        HardwareControllerAndInfo hardware = PlayerNetSpawner.GetHardWareFromPlayer(controller);
        return hardware != null ? hardware.pvpData.lives : 0;
    }

    /// <summary>
    /// Seconds played in this match.
    /// </summary>
    public override float GetElapsedTime()
    {
        return timeSinceStarted;
    }

    /// <summary>
    /// Share of the match duration already played, 0 to 1; 0 when the match has no time limit.
    /// </summary>
    public float GetTimeRatio()
    {
        float duration = PlayerNetSpawner.isOnline ? maxOnlineGameDuration : maxGameDuration;
        if (duration <= 0)
        {
            return 0f;
        }
        return Mathf.Clamp01(timeSinceStarted / duration);
    }

    public Color GetColorOfTeam(int team)
    {
        if (teamColors == null || teamColors.Length == 0)
        {
            return Color.white;
        }
        return teamColors[Mathf.Abs(team) % teamColors.Length];
    }

    /// <summary>
    /// Colour of the team of the player on this hardware index.
    /// </summary>
    public Color GetTeamColourOfPlayer(int hardwareIndex)
    {
        if (hardwareIndex < 0 || hardwareIndex >= PlayerNetSpawner.hardwareController.Length || PlayerNetSpawner.hardwareController[hardwareIndex] == null)
        {
            return Color.white;
        }
        return GetColorOfTeam(PlayerNetSpawner.hardwareController[hardwareIndex].pvpData.team);
    }

    public Color GetTeamColourOfPlayer(Custom2DController controller)
    {
        HardwareControllerAndInfo hardware = controller ? PlayerNetSpawner.GetHardWareFromPlayer(controller) : null;
        return hardware != null ? GetColorOfTeam(hardware.pvpData.team) : Color.white;
    }

    /// <summary>
    /// A team icon tinted with the team's colour; null without a prefab.
    /// </summary>
    public GameObject InstantiateTeamIcon(int team)
    {
        if (!teamIconPrefab)
        {
            return null;
        }
        GameObject icon = Instantiate(teamIconPrefab);
        IColorHelper.ApplyColorToGameObject(GetColorOfTeam(team), icon, true);
        return icon;
    }

    public GameObject InstantiateLifeBarIcon()
    {
        return lifeBarIconPrefab ? Instantiate(lifeBarIconPrefab) : null;
    }

    public GameObject InstantiateEnemiesLifeBarIcon()
    {
        return enemiesLifeBarIconPrefab ? Instantiate(enemiesLifeBarIconPrefab) : null;
    }
}
