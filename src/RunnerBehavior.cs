using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Runner mode (GameMode.Runner): a race along the camera path with no respawn, so a dead player
/// stays out. The race ends when at most one team has players still in, or when the timer ends;
/// the teams with the most players still in win. Online, the end is tested only once the race has
/// begun for everyone (SetRunnerStartOnline sets CustomNetworkManager.CanStartTestingForEnd).
/// </summary>
public class RunnerBehavior : GlobalGameplayManager.MultiplayerGameMode
{
    private bool initDone;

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
        PvPBehavior.HardwarePVPInit();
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

    private static bool IsInRace(HardwareControllerAndInfo hard)
    {
        return hard.spawnedPlayer && !hard.spawnedPlayer.IsDead;
    }

    private void Update()
    {
        if (!initDone || !PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned
            || (PlayerNetSpawner.isOnline && !CustomNetworkManager.singleton.CanStartTestingForEnd))
        {
            return;
        }
        List<HardwareControllerAndInfo> active = PlayerNetSpawner.ActiveHardwareController;
        int teamsIn = active.Where(IsInRace).Select(hard => hard.pvpData.team).Distinct().Count();
        int teams = active.Select(hard => hard.pvpData.team).Distinct().Count();
        // A race of a single team ends only when that team is out.
        if (teamsIn == 0 || (teams > 1 && teamsIn <= 1))
        {
            EndOfRace();
        }
    }

    public override void EndOfTimer()
    {
        base.EndOfTimer();
        EndOfRace();
    }

    /// <summary>
    /// The winners are the players of the teams with the most players still in the race.
    /// </summary>
    private List<PvPBehavior.PlayerPVPData> GetWinners()
    {
        List<HardwareControllerAndInfo> active = PlayerNetSpawner.ActiveHardwareController;
        Dictionary<int, int> inPerTeam = active.GroupBy(hard => hard.pvpData.team).ToDictionary(team => team.Key, team => team.Count(IsInRace));
        int best = inPerTeam.Values.DefaultIfEmpty().Max();
        return active.Where(hard => best > 0 && inPerTeam[hard.pvpData.team] == best).Select(hard => hard.pvpData).ToList();
    }

    /// <summary>
    /// The end of the race slows time as the versus mode does.
    /// </summary>
    private void EndOfRace()
    {
        initDone = false;
        PvPBehavior pvp = SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior;
        SingletonMagic<GlobalGameplayManager>.singleton.EndOfPvp(pvp.slowMotionRatio, pvp.slowMotionDuration, GetWinners());
    }
}
