using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Score mode: players gain (or lose) points through ScoringModeAction; a team wins once its score
/// reaches minScoreToWin, or, when the timer ends, the teams tied at the top score win.
/// </summary>
public class ScoringModeBehavior : GlobalGameplayManager.MultiplayerGameMode
{
    public static SingletonVar<ScoringModeBehavior> singleton;

    [Header("Scoring")]
    public int minScoreToWin = 10;
    public float slowMotionRatio = 0.2f;
    public float slowMotionDuration = 3f;

    private bool initDone;

    /// <summary>
    /// Score per hardware index.
    /// </summary>
    private Dictionary<int, int> scorePerPlayer = new Dictionary<int, int>();

    public void Awake()
    {
        singleton = new SingletonVar<ScoringModeBehavior>(this);
    }

    private void OnEnable()
    {
        initDone = false;
    }

    private void OnDisable()
    {
        initDone = false;
    }

    public override void Init()
    {
        base.Init();
        scorePerPlayer = new Dictionary<int, int>();
        List<HardwareControllerAndInfo> activeControllers = PvPBehavior.HardwarePVPInit();
        if (activeControllers != null)
        {
            foreach (HardwareControllerAndInfo hard in activeControllers)
            {
                scorePerPlayer[hard.index] = 0;
            }
        }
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

    private void Update()
    {
        if (initDone && TeamScores().Any(team => team.Value >= minScoreToWin))
        {
            EndOfScoring(false);
        }
    }

    public override void EndOfTimer()
    {
        base.EndOfTimer();
        EndOfScoring(true);
    }

    /// <summary>
    /// One point more, or one less with decrement (never below zero), for the player's hardware.
    /// </summary>
    public void AddScore(Custom2DController player, bool decrement = false)
    {
        HardwareControllerAndInfo hardware = PlayerNetSpawner.GetHardWareFromPlayer(player);
        if (hardware == null || !hardware.activated)
        {
            return;
        }
        int score;
        scorePerPlayer.TryGetValue(hardware.index, out score);
        scorePerPlayer[hardware.index] = Mathf.Max(0, score + (decrement ? -1 : 1));
    }

    /// <summary>
    /// A point for a team goes to its first active player, so the team's sum changes by one.
    /// </summary>
    public void AddScore(int team, bool decrement = false)
    {
        List<HardwareControllerAndInfo> active = PlayerNetSpawner.ActiveHardwareController;
        HardwareControllerAndInfo hardware = active == null ? null : active.FirstOrDefault(hard => hard.pvpData.team == team);
        if (hardware == null)
        {
            return;
        }
        int score;
        scorePerPlayer.TryGetValue(hardware.index, out score);
        scorePerPlayer[hardware.index] = Mathf.Max(0, score + (decrement ? -1 : 1));
    }

    public int GetPlayerScore(HardwareControllerAndInfo hardware)
    {
        int score;
        return hardware != null && scorePerPlayer.TryGetValue(hardware.index, out score) ? score : 0;
    }

    public int GetPlayerScore(Custom2DController player)
    {
        return GetPlayerScore(PlayerNetSpawner.GetHardWareFromPlayer(player));
    }

    public int GetTeamScore(int team)
    {
        List<HardwareControllerAndInfo> active = PlayerNetSpawner.ActiveHardwareController;
        return active == null ? 0 : active.Where(hard => hard.pvpData.team == team).Sum(hard => GetPlayerScore(hard));
    }

    private Dictionary<int, int> TeamScores()
    {
        Dictionary<int, int> scores = new Dictionary<int, int>();
        List<HardwareControllerAndInfo> active = PlayerNetSpawner.ActiveHardwareController;
        if (active != null)
        {
            foreach (int team in active.Select(hard => hard.pvpData.team).Distinct())
            {
                scores[team] = GetTeamScore(team);
            }
        }
        return scores;
    }

    /// <summary>
    /// With maxScoreWin the teams tied at the top score win; otherwise the teams at or above
    /// minScoreToWin.
    /// </summary>
    public List<PvPBehavior.PlayerPVPData> GetWinners(bool maxScoreWin)
    {
        Dictionary<int, int> scores = TeamScores();
        List<PvPBehavior.PlayerPVPData> winners = new List<PvPBehavior.PlayerPVPData>();
        if (scores.Count == 0)
        {
            return winners;
        }
        int threshold = maxScoreWin ? scores.Values.Max() : minScoreToWin;
        foreach (HardwareControllerAndInfo hard in PlayerNetSpawner.ActiveHardwareController)
        {
            if (scores[hard.pvpData.team] >= threshold)
            {
                winners.Add(hard.pvpData);
            }
        }
        return winners;
    }

    private void EndOfScoring(bool maxScoreWin)
    {
        initDone = false;
        // The end of match slows time as the versus mode does.
        PvPBehavior pvp = SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior;
        SingletonMagic<GlobalGameplayManager>.singleton.EndOfPvp(pvp ? pvp.slowMotionRatio : slowMotionRatio, pvp ? pvp.slowMotionDuration : slowMotionDuration, GetWinners(maxScoreWin));
    }
}
