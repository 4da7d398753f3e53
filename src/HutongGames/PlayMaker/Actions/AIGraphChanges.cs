/*
 * Adds or removes one connection between two points of the current static IAGraph, then recomputes
 * the graph's distances and accessibility. Nothing happens unless a current graph, its graph data
 * and its point list exist and both indices are in range. The action finishes either way.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/AI")]
	[Tooltip("Change AI Graph connections.")]
	[HelpUrl("http://studio-wiki.example/w/page/116864805/HOW%20TO%20-%20Player%20AI")]
	public class AIGraphChanges : FsmStateAction
	{
		public enum ChangesType { AddConnection, RemoveConnection }

		public FsmInt pointIndexToChange;
		public FsmInt otherPointIndexToChange;
		public ChangesType changesType;

		public override void OnEnter()
		{
			IAGraph currentAiGraph = IAGraph.CurrentAIGraph;

			// Both indices must lie in [0, points.Count). With 4 points, 0 to 3 pass, while -1 or
			// 4 skip the change. Two equal indices also pass this check.
			if (currentAiGraph && currentAiGraph.myGraph && currentAiGraph.myGraph.points != null &&
				pointIndexToChange.Value >= 0 && pointIndexToChange.Value < currentAiGraph.myGraph.points.Count &&
				otherPointIndexToChange.Value >= 0 && otherPointIndexToChange.Value < currentAiGraph.myGraph.points.Count)
			{
				switch (changesType)
				{
					case ChangesType.AddConnection:
						currentAiGraph.myGraph.AddConnection(pointIndexToChange.Value, otherPointIndexToChange.Value);
						// Both recomputations follow each add or remove, in this order, for either
						// change type.
						currentAiGraph.myGraph.ComputeDistanceBetweenPoints();
						currentAiGraph.myGraph.ComputePointsAccessibility();
						break;
					case ChangesType.RemoveConnection:
						currentAiGraph.myGraph.RemoveConnection(pointIndexToChange.Value, otherPointIndexToChange.Value);
						currentAiGraph.myGraph.ComputeDistanceBetweenPoints();
						currentAiGraph.myGraph.ComputePointsAccessibility();
						break;
				}
			}

			Finish();
		}
	}
}
