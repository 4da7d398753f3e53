/*
 * Asset listing checkpoint destinations across scenes, with queries that filter them by scene name
 * and optionally order them by checkpoint ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Magic.Helpers;

/// <summary>
/// Identifies a checkpoint by scene name and numeric ID, with a descriptor string.
/// </summary>
[Serializable]
public class Destination
{
	public string scene;
	public int checkpointID;
	public string descriptor;
}

public class CheckPointsList : ScriptableObject 
{
	public List<Destination> checkPoints;

	public List<Destination> GetCheckPointsPerScene(string scene)
	{
		// Returns an empty list when no checkpoint uses the scene.
		return checkPoints.Where(check => check.scene == scene).ToList();
	}

	public List<Destination> GetCheckPointsPerSceneOrdered(string scene)
	{
		return checkPoints.Where(check => check.scene == scene).ToList().OrderByCustom(check => check.checkpointID).ToList();
	}

}
