/*
 * Sets up a quick-time input challenge for all players. On activation it sends the whole setup as
 * one InputNeededFromEveryOne_Parameters message on InputFromEveryOneNeeded. The handler of that
 * message gets the success and fail activables to trigger. Deactivation sends
 * StopInputFromEveryOne. The input count sent depends on separatedForEachPlayer and on the
 * hardware player count.
 */
using UnityEngine;
using Magic.Helpers;
using Rewired;

[AddComponentMenu ("Activable/InputNeededFromEveryOneActivable")]
public class InputNeededFromEveryOneActivable : Activable
{
	[Header ("QTE behavior")]
	[ActionIdProperty (typeof(RewiredActions))]
	public int actionNeeded;
	public bool isAxis;
	[ShowOnCondition ("isAxis", false)]
	public AxisInputParameters axisParam;
	public InputVisual.GlyphEntry.GlyphType glyphType;
	[Space (10)]
	[CustomToolTip (true, "actionNeededDesc", 20)]
	public bool separatedForEachPlayer;
	[Space (10)]
	[ShowOnCondition ("separatedForEachPlayer", false)]
	[Tooltip ("How much player need victory to trigger global success. \n 0 mean, at least one player need to win \n 0.5 mean at last half of players \n 1 mean need all players")]
	public float neededPlayerCountRatio;

	[ShowOnCondition ("separatedForEachPlayer", false)]
	public int numberOfInputsNeededPerPlayer;
	[ShowOnCondition ("separatedForEachPlayer", true)]
	public PerPlayerInputsNeeded numberOfInputDependingOnPlayerCount;
	[System.Serializable]
	public class PerPlayerInputsNeeded
	{
		[InspectorButton ("CopyAll", 200, "Copy all inputs count")]
		public bool copyAll;
		public int onePlayerInputsNeeded = 1;
		public int twoPlayersInputsNeeded = 1;
		public int threePlayersInputsNeeded = 1;
		public int fourPlayersInputsNeeded = 1;
	}

	[Tooltip ("If set to true, all player that have not completed QTE when QTE is cut will perform fail. Otherwise success")]
	[ShowOnCondition ("separatedForEachPlayer", false)]
	public bool actionOtherPlayerCutIsFail = false;
	[Space (10)]
	public float maxTimeToReact = 0f;
	public bool disableAllInputsOfPlayers;
	[Header ("UI")]
	public Transform positionGraphic;
	[Header ("Success/Fail")]
	public Activable[] toActivateIfSuccess;
	public Activable[] toActivateIfFail;

	[ShowOnCondition ("separatedForEachPlayer", false)]
	public PerPlayerQTEParam perPlayerQTEParam;
	[ShowOnCondition ("separatedForEachPlayer", false)]
	[Tooltip ("After wich ratio of player success the QTE should be cut. \n -1 is never, 0 is at list one, 1 is all of them")]
	public float cutQTEAfterRatioOfSuccess = -1;

	public bool disableNeededInput = true;

	public override void Activate ()
	{
		int numberOfInputsNeeded = GetInputsCountNeeded ();
		// The success and fail callbacks are sent as null, so the only outcomes are the activable
		// arrays. axisParam is sent only when isAxis is set and is null otherwise.
		EventManager.SendMessage (new InputNeededFromEveryOne_Parameters () {
			actionNeeded = actionNeeded,
			maxTimeToReact = maxTimeToReact,
			toRunIfFail = null,
			toRunIfSuccess = null,
			numberOfInputsNeeded = numberOfInputsNeeded,
			toActivateIfFail = toActivateIfFail,
			toActivateIfSuccess = toActivateIfSuccess,
			neededInputGraphicPosition = positionGraphic,
			disableAllInputsOfPlayers = disableAllInputsOfPlayers,
			separatedForEachPlayer = separatedForEachPlayer,
			perPlayerQTEParam = perPlayerQTEParam,
			disableNeededInput = disableNeededInput,
			neededPlayerCountRatio = neededPlayerCountRatio,
			axisParam = isAxis ? axisParam : null,
			cutQTEAfterRatioOfSuccess = cutQTEAfterRatioOfSuccess,
			actionOtherPlayerCutQTEisFail = actionOtherPlayerCutIsFail,
			glyphType = glyphType
		}, CustomMessage.InputFromEveryOneNeeded);
	}

	int GetInputsCountNeeded ()
	{
		// This per-player value is returned only when separatedForEachPlayer is true.
		int numberOfInputsNeeded = numberOfInputsNeededPerPlayer;
		if (!separatedForEachPlayer) {
			// Counts other than 2, 3 or 4, including 0, use the one-player value; for example, 3
			// hardware players use threePlayersInputsNeeded.
			switch (PlayerNetSpawner.GetHardWarePlayerCount ()) {
			case 1:
			default:
				numberOfInputsNeeded = numberOfInputDependingOnPlayerCount.onePlayerInputsNeeded;
				break;
			case 2:
				numberOfInputsNeeded = numberOfInputDependingOnPlayerCount.twoPlayersInputsNeeded;
				break;
			case 3:
				numberOfInputsNeeded = numberOfInputDependingOnPlayerCount.threePlayersInputsNeeded;
				break;
			case 4:
				numberOfInputsNeeded = numberOfInputDependingOnPlayerCount.fourPlayersInputsNeeded;
				break;
			}
		}
		return numberOfInputsNeeded;
	}

	public override void Deactivate ()
	{
		EventManager.SendMessage (CustomMessage.StopInputFromEveryOne);
	}

	/// <summary>
	/// Spreads the one-player count to every other player count; for example, counts of 3, 1, 1, 1
	/// become 3, 3, 3, 3.
	/// </summary>
	public void CopyAll ()
	{
		numberOfInputDependingOnPlayerCount.twoPlayersInputsNeeded = numberOfInputDependingOnPlayerCount.onePlayerInputsNeeded;
		numberOfInputDependingOnPlayerCount.threePlayersInputsNeeded = numberOfInputDependingOnPlayerCount.onePlayerInputsNeeded;
		numberOfInputDependingOnPlayerCount.fourPlayersInputsNeeded = numberOfInputDependingOnPlayerCount.onePlayerInputsNeeded;
	}
}
