/*
 * Makes the given IAGraph the current one, activates its GameObject and records whether the map
 * has any graph.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/AI")]
	[Tooltip("Coose wich AIGraph to use.")]
	[HelpUrl("http://studio-wiki.example/w/page/116864805/HOW%20TO%20-%20Player%20AI")]
	public class AIGraphChoose : FsmStateAction
	{
		public IAGraph newGraph;

		public override void OnEnter()
		{
			if (newGraph)
			{
				newGraph.gameObject.SetActive(true);
				IAGraph.CurrentAIGraph = newGraph;
				IAGraph.atLeastOneAiGraphInCurrentMap = true;
			}
			else
			{
				// With no graph, only the flag is cleared, and CurrentAIGraph keeps its previous
				// value.
				IAGraph.atLeastOneAiGraphInCurrentMap = false;
			}
			Finish();
		}
	}
}
