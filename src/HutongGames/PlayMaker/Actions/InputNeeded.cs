/*
 * Tracks each player's progress toward pressing a required input a set number of times.
 * actionsNeeded and wrongActions are bitmasks whose set bits become lists of input indices on
 * first use. Each Update registers new players, checks their just-pressed inputs, and counts right
 * presses up to inputCountRequired. It queues players who pressed right or wrong inputs or who
 * just succeeded, and drops players missing from the given collection. PlayerFails sets a count of
 * -1, which freezes a player, and Reset empties all counts and queues.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


using HutongGames.PlayMaker.Actions;
using System;

namespace HutongGames.PlayMaker.Actions
{
	[System.Serializable]
	public class InputNeeded
	{
        /// <summary>
        /// Bitmask of accepted inputs. 32768 is 1 &lt;&lt; 15, so by default RightInputs is [15].
        /// </summary>
        public int actionsNeeded = 32768;
		public int wrongActions = 0;
		private List<int> rightInputs;
		private List<int> wrongInputs;
		public float axisValue;
		private AxisInputParameters axisParameter;
        /// <summary>
        /// Right presses needed before a player counts as succeeded.
        /// </summary>
        public int inputCountRequired = 1;
        
		public InputVisual.GlyphEntry.GlyphType glyphType;

		/// <summary>
		/// Built on first read and cached, so later changes to actionsNeeded are not picked up.
		/// </summary>
		public List<int> RightInputs{
			get{
				if(rightInputs == null){
					rightInputs = GetInputs(actionsNeeded);
				}
				return rightInputs;
			}
		}

		public List<int> WrongInputs{
			get{
				if(wrongInputs == null){
					wrongInputs = GetInputs(wrongActions);
				}
				return wrongInputs;
			}
		}

        /// <summary>
        /// This class only enqueues into these queues; callers read and drain them, or Reset clears
        /// them.
        /// </summary>
        public readonly Queue<Custom2DController> rightInputPlayers = new Queue<Custom2DController>();
        public readonly Queue<Custom2DController> wrongInputPlayers = new Queue<Custom2DController>();

        public readonly Queue<Custom2DController> successfulPlayers = new Queue<Custom2DController>();

        /// <summary>
        /// Per-player count: 0 up to inputCountRequired while in progress, or -1 after PlayerFails.
        /// </summary>
        private readonly Dictionary<Custom2DController, int> playersInputs = new Dictionary<Custom2DController, int>();


		private List<int> GetInputs(int actions){
			List<int> inputs = new List<int>();
			int i = 1;
			int inputI = 0;
			// i starts at 1 and shifts left until it overflows to 0 after bit 31, so inputI runs
			// from 0 to 31. For example, a mask of 5 (binary 101) gives [0, 2].
			while(i != 0){
				if((actions & i) != 0){
					inputs.Add(inputI);
				}
				i <<= 1;
				inputI++ ;
			}
			return inputs;
		}

        public IEnumerable<Custom2DController> Succeeded {
	        get {
	            // The query is lazy and re-evaluated on each enumeration, so it reflects later
	            // Updates.
	            return playersInputs.Where(kvp => kvp.Value >= inputCountRequired).Select(kvp => kvp.Key);
	        }
        }

        public IEnumerable<Custom2DController> Failed {
            get {
                return playersInputs.Where(kvp => kvp.Value < 0).Select(kvp => kvp.Key);
            }
        }

        public void Reset() {
            this.rightInputPlayers.Clear();
            this.wrongInputPlayers.Clear();
            this.successfulPlayers.Clear();
            this.playersInputs.Clear();
        }

        public void Update(IEnumerable<Custom2DController> players) {
            foreach (var player in players) {
                if (!playersInputs.ContainsKey(player)) {
                    playersInputs[player] = 0;
                }

                CheckPlayerInput(player);
            }
            // Players no longer in the collection lose their count, and with it any success or
            // failure mark.
            var toRemove = this.playersInputs.Keys.Except(players).ToList();
            foreach (var item in toRemove)
            {
                playersInputs.Remove(item);
            }
        }

        private void CheckPlayerInput(Custom2DController player) {
            // Players who already succeeded or failed are no longer checked.
            if (playersInputs[player] >= inputCountRequired ||
                playersInputs[player] < 0) return;

            // Right inputs are checked first, so a frame with both a right and a wrong press
            // counts as right.
            if (UsedInputs(player, RightInputs)){
                playersInputs[player]++;

                rightInputPlayers.Enqueue(player);

                if(playersInputs[player] >= inputCountRequired) {
                    this.successfulPlayers.Enqueue(player);
                }
            }else if(UsedInputs(player, WrongInputs)){
                // A wrong press is only queued; it does not change the count or fail the player.
                wrongInputPlayers.Enqueue(player);
            }
        }

        public void PlayerFails(Custom2DController player) {
            // For an unknown player this adds a -1 entry, which Update keeps only while that
            // player is still passed in.
            playersInputs[player] = -1;
        }

        private bool UsedInputs(Custom2DController player, List<int> inputs){
			foreach(int input in inputs)
			{
                // Only InputBehaviorType.Down is tested, so a held input counts once, when it is
                // pressed.
                if (player.inputHandler.IsInputConditionRespected((InputType)input, GetAxisParameter(input), InputBehaviorType.Down))
                {
					return true;
				}
			}
			return false;
		}

		private AxisInputParameters GetAxisParameter(int input){
			// Non-axis inputs get null. Axis inputs share one parameter built lazily from
			// axisValue, or 0.5 when axisValue is 0 or less, and built only once.
			if(!InputHandler.IsAxisInput(input)){
				return null;
			}
			if(axisParameter == null){
				axisParameter = new AxisInputParameters (axisValue > 0 ? axisValue : 0.5f);
			}
			return axisParameter;
		}
	}

	
}
