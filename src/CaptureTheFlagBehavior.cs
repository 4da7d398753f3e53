/*
 * Runs a capture-the-flag round on top of the shared multiplayer game mode. ApplyChanges opens the
 * physics collisions and camera settings the mode needs, and RevertChanges takes them back. Init
 * builds a score table from the teams of the active controllers, AddScore increments it, and
 * Update ends the round once a team reaches minScoreToWin. EndOfTimer can also end the round, and
 * it picks winners by highest score instead. initDone gates the per-frame check: only Init sets
 * it, and enable, disable and EndOfPvp clear it, so Update ends the round at most once per Init.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CaptureTheFlagBehavior : GlobalGameplayManager.MultiplayerGameMode {
	public static SingletonVar<CaptureTheFlagBehavior> singleton;

	private bool initDone;

	[Header("Capture The Flag")]
	public int minScoreToWin = 3;
	public float timeBeforeRespawnCaptureTheFlag = 2.5f;

	/// <summary>
	/// Maps a team id to its capture count. Only teams present at Init get keys, and AddScore and
	/// both win checks ignore any other team.
	/// </summary>
	private Dictionary<int, int> scorePerTeam = new Dictionary<int, int>();

	public void Awake() {
		singleton = new SingletonVar<CaptureTheFlagBehavior>(this);
	}

	public override float GetTimeBeforeRespaw() {
		return timeBeforeRespawnCaptureTheFlag;
	}

	public override void ApplyChanges() {
		base.ApplyChanges();

		// Collisions are opened in both directions. The fight layer's mask gains each listed
		// layer's bit, and each listed layer's mask gains the fight bit. For example, with the
		// fight layer at 9 and a listed layer at 12, bit 4096 goes into layer 9's mask and bit 512
		// into layer 12's.
		int playerFightColisionLayer = LayerMask.NameToLayer("PlayerFightCollider");
		LayerMask playerFightCollisionLayerMask = (LayerMask) Physics2D.GetLayerCollisionMask(playerFightColisionLayer);
		foreach(string layerName in SingletonMagic<GlobalGameplayManager>.singleton.layerToAddToPlayerFightCollider){
				playerFightCollisionLayerMask.value |= 1 << LayerMask.NameToLayer(layerName);
				int objectLayerIndex = LayerMask.NameToLayer(layerName);
				Physics2D.SetLayerCollisionMask(objectLayerIndex, Physics2D.GetLayerCollisionMask(objectLayerIndex) | (1 << playerFightColisionLayer));
		}
		Physics2D.SetLayerCollisionMask(playerFightColisionLayer, (int) playerFightCollisionLayerMask);

		int playerCharaColisionLayer = LayerMask.NameToLayer("PlayerCharacterCollision");
		Physics2D.SetLayerCollisionMask(playerCharaColisionLayer, Physics2D.GetLayerCollisionMask(playerCharaColisionLayer) | (1 << playerCharaColisionLayer));

		PlayerCamera.singleton.TeleportOffCamPlayers = false;

		// If the component was disabled, this runs OnEnable, which clears initDone, so Init must
		// come after ApplyChanges for Update to check scores.
		this.enabled = true;
	}

	public override void RevertChanges() {
		base.RevertChanges();

		// Mirrors ApplyChanges by clearing the same bits in both directions and the self-collision
		// bit, whatever they held before.
		int playerFightColisionLayer = LayerMask.NameToLayer("PlayerFightCollider");
		LayerMask playerFightCollisionLayerMask = (LayerMask) Physics2D.GetLayerCollisionMask(playerFightColisionLayer);
		foreach(string layerName in SingletonMagic<GlobalGameplayManager>.singleton.layerToAddToPlayerFightCollider){
				playerFightCollisionLayerMask.value &= ~(1 << LayerMask.NameToLayer(layerName));
				int objectLayerIndex = LayerMask.NameToLayer(layerName);
				Physics2D.SetLayerCollisionMask(objectLayerIndex, Physics2D.GetLayerCollisionMask(objectLayerIndex) & ~(1 << playerFightColisionLayer));
		}
		Physics2D.SetLayerCollisionMask(playerFightColisionLayer, (int) playerFightCollisionLayerMask);

		int playerCharaColisionLayer = LayerMask.NameToLayer("PlayerCharacterCollision");
		Physics2D.SetLayerCollisionMask(playerCharaColisionLayer, Physics2D.GetLayerCollisionMask(playerCharaColisionLayer) & ~(1 << playerCharaColisionLayer));

		PlayerCamera.singleton.TeleportOffCamPlayers = true;

		this.enabled = false;
	}

	public override void Init() {
		base.Init();

		List<HardwareControllerAndInfo> activeControllers = PvPBehavior.HardwarePVPInit();
		// The table is rebuilt every round, with one zero entry per distinct team among the
		// returned controllers. A null list leaves it empty, so no team can score or win.
		scorePerTeam = new Dictionary<int, int>();
		if(activeControllers != null) {
			foreach(int team in activeControllers.Select(hard => hard.pvpData.team).Distinct()) {
				scorePerTeam.Add(team, 0);
			}
		}

		initDone = true;
	}

	private void OnEnable() {
		initDone = false;
	}

	private void OnDisable() {
		initDone = false;
	}

	private void Update() {
		if(initDone) {
			PlayerCamera.singleton.TeleportOffCamPlayersNoClear = false;

			// Win with threshold
			bool timeRanOut = false;
			List<HardwareControllerAndInfo> activeHardWareController = PlayerNetSpawner.ActiveHardwareController;
			// The first team found at or above the threshold ends the round. EndOfPvp clears
			// initDone, so this does not fire again on the next frame.
			foreach(int team in activeHardWareController.Select(hard => hard.pvpData.team).Distinct()) {
				if(scorePerTeam.ContainsKey(team) && scorePerTeam[team] >= minScoreToWin) { 
					timeRanOut = true;
					break;
				}
			}

			if(timeRanOut) {
				EndOfPvp();
			}
		}
	}

	public List<PvPBehavior.PlayerPVPData> GetWinners(bool maxScoreWin = false) {
		List<PvPBehavior.PlayerPVPData> winners = new List<PvPBehavior.PlayerPVPData>();
		List<HardwareControllerAndInfo> activeHardWareController = PlayerNetSpawner.ActiveHardwareController;
		int winningTeam = -1;

		// Win with best score
		if(maxScoreWin) {
			// An empty table gives no winner, and a team that had no entry at Init never wins.
			int maxScore = scorePerTeam.Select(score => score.Value).DefaultIfEmpty(0).Max();
			foreach(HardwareControllerAndInfo hard in activeHardWareController) {
				// Every player on a team tied at the maximum is returned. For example, scores
				// {0:3, 1:3, 2:1} make the players of teams 0 and 1 winners.
				if(scorePerTeam.ContainsKey(hard.pvpData.team) && scorePerTeam[hard.pvpData.team] >= maxScore) {
					winners.Add(hard.pvpData);
				}
			}
		} else {
			// Win with threshold
			foreach(int team in activeHardWareController.Select(hard => hard.pvpData.team).Distinct()) {
				if(scorePerTeam.ContainsKey(team) && scorePerTeam[team] >= minScoreToWin) { 
					winningTeam = team;
					break;
				}
			}

			foreach(HardwareControllerAndInfo hard in activeHardWareController) {
				if(hard.pvpData.team == winningTeam) {
					winners.Add(hard.pvpData);
				}
			}
		}

		return winners;
	}

	public override void EndOfTimer() {
		base.EndOfTimer();
		EndOfPvp(true);
	}

	public void EndOfPvp(bool maxScoreWin = false) {
		initDone = false;

		SingletonMagic<GlobalGameplayManager>.singleton.EndOfPvp(
			SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.slowMotionRatio,
			SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.slowMotionDuration,
			GetWinners(maxScoreWin)
		);
	}

	/// <summary>
	/// Scores one capture for the player's team. Unknown players, deactivated controllers and teams
	/// absent at Init are ignored.
	/// </summary>
	public void AddScore(Custom2DController player) {
		HardwareControllerAndInfo hardware = PlayerNetSpawner.GetHardWareFromPlayer(player);
		if(hardware != null) {
			if(hardware.activated) {
				int team = hardware.pvpData.team;
				if(scorePerTeam.ContainsKey(team)) {
						scorePerTeam[team] += 1;
				}
			}
		}
	}
}
