/*
 * Fills an end-of-level score screen: a total, and for each player a score, a bar height and four
 * stat rows (damage, kills, orbs, deaths), plus a separate single-player block. Each setter checks
 * its inputs and the target widgets and does nothing if any is missing, so unassigned fields are
 * allowed. The stat setters turn raw statistics into points with the factors in
 * StatisticsManager's statsToScore and show each row's parent. ResetEndOfLevelData hides and
 * clears those rows again. Start colours each player's bar and title by the player's position in
 * perPlayerData.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EndOfLevelScoreMenu : MonoBehaviour
{
	/// <summary>
	/// Widgets for one player's column; any field may be left null and each setter then skips it.
	/// </summary>
	[Serializable]
	public class PerPlayerData
	{
		public Text title;

		public Text score;

		public Image graphic;

		public Text damages;

		public Text kills;

		public Text deaths;

		public Text lumes;
	}

	public Animator fadeAnimator;

	public GameObject multiplayerOnly;

	public GameObject soloOnly;

	public Text totalScore;

	/// <summary>
	/// Position in this array is the player index: setters take it as index, and it picks the
	/// colour in SetEndOfLevelGraphicColors.
	/// </summary>
	public PerPlayerData[] perPlayerData;

	/// <summary>
	/// Filled only by SetOnlyOnePlayerEndOfLevelData, apart from the indexed perPlayerData columns.
	/// </summary>
	public PerPlayerData onlyOnePlayer;

	public void Start()
	{
		SetEndOfLevelGraphicColors();
	}

	public void ActiveEndOfLevelScoreSoloOnly(bool enable = true)
	{
		if (soloOnly)
		{
			soloOnly.SetActive(enable);
		}
	}

	public void ActiveEndOfLevelScoreMultiOnly(bool enable = true)
	{
		if (multiplayerOnly)
		{
			multiplayerOnly.SetActive(enable);
		}
	}

	public void SetEndOfLevelTotalScore(float value)
	{
		// NaN or negative values are ignored, so the label keeps its previous text.
		if (totalScore && !float.IsNaN(value) && value >= 0f)
		{
			totalScore.text = value.ToString();
		}
	}

	public void SetEndOfLevelScore(float value, int index)
	{
		// The index must be within the array and the slot and its score label must exist,
		// otherwise the call is a no-op.
		if (perPlayerData != null && !float.IsNaN(value) && value >= 0f && index >= 0 && perPlayerData.Length > index && perPlayerData[index] != null && perPlayerData[index].score != null)
		{
			perPlayerData[index].score.text = value.ToString();
		}
	}

	public void SetEndOfLevelGraphicHeight(float value, int index)
	{
		if (perPlayerData != null && !float.IsNaN(value) && value >= 0f && index >= 0 && perPlayerData.Length > index && perPlayerData[index] != null && perPlayerData[index].graphic != null)
		{
			// Only the height changes and the width is kept: a sizeDelta of (40, 10) with value
			// 120 becomes (40, 120).
			perPlayerData[index].graphic.rectTransform.sizeDelta = new Vector2(perPlayerData[index].graphic.rectTransform.sizeDelta.x, value);
		}
	}

	public void SetEndOfLevelData(StatisticsManager.PerMapStatistics.AllData allData, int index)
	{
		if (perPlayerData != null && allData != null && index >= 0 && perPlayerData.Length > index && perPlayerData[index] != null)
		{
			if (perPlayerData[index].damages != null)
			{
				// Each label's parent is turned on so the row appears; ResetEndOfLevelData turns
				// it off again.
				perPlayerData[index].damages.transform.parent.gameObject.SetActive(true);
				// The int cast truncates the damage points, so a product of 123.45 shows as "123".
				perPlayerData[index].damages.text = ((int)(allData.totalDamageDone * SingletonNoEdit<StatisticsManager>.singleton.statsToScore.damageDoneToScore)).ToString();
			}
			if (perPlayerData[index].kills != null)
			{
				perPlayerData[index].kills.transform.parent.gameObject.SetActive(true);
				perPlayerData[index].kills.text = (allData.totalEnemiesKilled * SingletonNoEdit<StatisticsManager>.singleton.statsToScore.enemyKillScore).ToString();
			}
			if (perPlayerData[index].lumes != null)
			{
				perPlayerData[index].lumes.transform.parent.gameObject.SetActive(true);
				perPlayerData[index].lumes.text = (allData.collectedOrbsCount * SingletonNoEdit<StatisticsManager>.singleton.statsToScore.scorePerOrb).ToString();
			}
			if (perPlayerData[index].deaths != null)
			{
				perPlayerData[index].deaths.transform.parent.gameObject.SetActive(true);
				// Deaths show as a penalty with a "- " prefix: 2 lives lost with a malus of 50 per
				// death gives "- 100".
				perPlayerData[index].deaths.text = "- " + allData.livesLost * SingletonNoEdit<StatisticsManager>.singleton.statsToScore.scoreMalusPerDeath;
			}
		}
	}

	/// <summary>
	/// Same conversions as SetEndOfLevelData, applied to the onlyOnePlayer widgets with no index.
	/// </summary>
	public void SetOnlyOnePlayerEndOfLevelData(StatisticsManager.PerMapStatistics.AllData allData)
	{
		if (onlyOnePlayer != null && allData != null)
		{
			if (onlyOnePlayer.damages != null)
			{
				onlyOnePlayer.damages.transform.parent.gameObject.SetActive(true);
				onlyOnePlayer.damages.text = ((int)(allData.totalDamageDone * SingletonNoEdit<StatisticsManager>.singleton.statsToScore.damageDoneToScore)).ToString();
			}
			if (onlyOnePlayer.kills != null)
			{
				onlyOnePlayer.kills.transform.parent.gameObject.SetActive(true);
				onlyOnePlayer.kills.text = (allData.totalEnemiesKilled * SingletonNoEdit<StatisticsManager>.singleton.statsToScore.enemyKillScore).ToString();
			}
			if (onlyOnePlayer.lumes != null)
			{
				onlyOnePlayer.lumes.transform.parent.gameObject.SetActive(true);
				onlyOnePlayer.lumes.text = (allData.collectedOrbsCount * SingletonNoEdit<StatisticsManager>.singleton.statsToScore.scorePerOrb).ToString();
			}
			if (onlyOnePlayer.deaths != null)
			{
				onlyOnePlayer.deaths.transform.parent.gameObject.SetActive(true);
				onlyOnePlayer.deaths.text = "- " + allData.livesLost * SingletonNoEdit<StatisticsManager>.singleton.statsToScore.scoreMalusPerDeath;
			}
		}
	}

	/// <summary>
	/// Hides each row's parent and empties its text, undoing SetEndOfLevelData for that slot.
	/// </summary>
	public void ResetEndOfLevelData(int index)
	{
		if (perPlayerData != null && index >= 0 && perPlayerData.Length > index && perPlayerData[index] != null)
		{
			if (perPlayerData[index].damages != null)
			{
				perPlayerData[index].damages.transform.parent.gameObject.SetActive(false);
				perPlayerData[index].damages.text = string.Empty;
			}
			if (perPlayerData[index].kills != null)
			{
				perPlayerData[index].kills.transform.parent.gameObject.SetActive(false);
				perPlayerData[index].kills.text = string.Empty;
			}
			if (perPlayerData[index].lumes != null)
			{
				perPlayerData[index].lumes.transform.parent.gameObject.SetActive(false);
				perPlayerData[index].lumes.text = string.Empty;
			}
			if (perPlayerData[index].deaths != null)
			{
				perPlayerData[index].deaths.transform.parent.gameObject.SetActive(false);
				perPlayerData[index].deaths.text = string.Empty;
			}
		}
	}

	public void SetEndOfLevelGraphicColors()
	{
		int playerIndex = 0;
		// playerIndex counts every slot, null ones included, so slot i always gets player i's
		// colour.
		foreach (PerPlayerData playerData in perPlayerData)
		{
			if (playerData != null && playerData.graphic)
			{
				playerData.graphic.color = PlayerUI.GetPlayerUI().GetColorOfPlayer(playerIndex);
			}
			if (playerData != null && playerData.title)
			{
				playerData.title.color = PlayerUI.GetPlayerUI().GetColorOfPlayer(playerIndex);
			}
			playerIndex++;
		}
	}
}
