/*
 * Moves referenced transforms between a recorded start position and the destination transform.
 * Init records either the start transform's position or the object's own position for each
 * transform. Activation moves it to destination at activationMoveSpeed; deactivation, when
 * DeactivateReturnToStart is set, moves it back at deactivationMoveSpeed. runningMoves tracks each
 * transform's move so it can be stopped before a new one begins, and Load forces an instant
 * activation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

	[AddComponentMenu("Activable/MovingObjectActivable")]
	public class MovingObjectActivable : ReferenceActivable 
	{
		public Transform destination;
		public Transform start;

		public bool instantMove = true;
		public bool shouldMoveFromCurrentPos;

		public float activationMoveSpeed = 10f;
		public float deactivationMoveSpeed = 10f;

		public bool DeactivateReturnToStart = true;

		/// <summary>
		/// Filled by init. A transform without an entry cannot return on deactivation and cannot
		/// interpolate toward destination.
		/// </summary>
		readonly Dictionary<Transform, Vector3> startingPositions = new Dictionary<Transform, Vector3>();

		readonly Dictionary<Transform, Coroutine> runningMoves = new Dictionary<Transform, Coroutine>();

		private static readonly Type[] compatibleTypes = {
			typeof(GameObject),
			typeof(Reference),
			typeof(Transform),
		};
		
		public override Type[] CompatibleTypes {
			get {
				return compatibleTypes;
			}
		}

		public override void OnEnable() {
			activationCallbacks[typeof(GameObject)] = (activated, reference) => ActivateTransform(activated, ((GameObject)reference).transform);
			activationCallbacks[typeof(Transform)] = (activated, reference) => ActivateTransform(activated, (Transform)reference);

			initCallbacks[typeof(GameObject)] = reference => InitializeTransform(((GameObject)reference).transform);
			initCallbacks[typeof(Transform)] = reference => InitializeTransform((Transform)reference);

			base.OnEnable();
		}

		private void OnDisable()
		{
			// Moves stop mid-way on disable and the transforms stay where they were.
			StopAllCoroutines();
		}

		private void InitializeTransform(Transform toMove) {
			if (toMove == null) {
				return;
			}
			// With start set, every transform records the same position; otherwise each records
			// its own.
			startingPositions[toMove] = start != null ? start.position : toMove.position;
		}

		private void ActivateTransform(bool activated, Transform toMove) {
			if (toMove == null || destination == null) {
				return;
			}

			// Interrupts this object's running move, so a reversed trigger starts from wherever the object
			// currently is.
			Coroutine running;
			if (runningMoves.TryGetValue(toMove, out running) && running != null) {
				StopCoroutine(running);
			}

			if (activated) {
				runningMoves[toMove] = StartCoroutine(MoveTo(toMove, destination.position, activationMoveSpeed));
			} else if(DeactivateReturnToStart) {
				Vector3 backPosition;
				if(!startingPositions.TryGetValue(toMove, out backPosition)) {
					return;
				}

				runningMoves[toMove] = StartCoroutine(MoveTo(toMove, backPosition, deactivationMoveSpeed));
			}

		}

		public override void Load()
		{
			// instantMove stays true afterwards, so later moves also jump instead of sliding.
			instantMove = true;
			Activate();
		}

		private IEnumerator MoveTo(Transform toMove, Vector3 to, float speed) {
			if (instantMove) {
				toMove.position = to;
				yield break;
			}

			Vector3 from;
			// Without shouldMoveFromCurrentPos the origin is fixed: the recorded start when
			// heading to destination, and destination itself otherwise.
			if (shouldMoveFromCurrentPos) {
				from = toMove.position;
			} else if (to == destination.position) {
				if (!startingPositions.TryGetValue(toMove, out from)) {
					yield break;
				} 
			} else {
				from = destination.position;
			}

			float elapsedTime = 0;
			float distance = Vector3.Distance(from, to);
			// Example: 20 units at speed 10 take 2 s, about 100 steps at Unity's default 0.02 s
			// fixed timestep.
			float moveDuration = distance / speed;  

			while (elapsedTime < moveDuration) {
				yield return new WaitForFixedUpdate();
				elapsedTime += Time.fixedDeltaTime;
				toMove.position = Vector3.Lerp(from, to, elapsedTime / moveDuration);
			}

			toMove.position = to;
		}
		
		/// <summary>
		/// Draws, in red, each referenced box collider's outline at destination with the object's
		/// rotation, expanding nested Reference objects.
		/// </summary>
		public void OnDrawGizmos()
		{
			foreach (var reference in References) 
			{
				DrawGizmo(reference);
			}
		}

		private void DrawGizmo (UnityEngine.Object reference) 
		{
			Transform followingTransform = reference as Transform;
			if (followingTransform == null) 
			{
				GameObject followingGameObject = reference as GameObject;
				if (followingGameObject != null) {
					followingTransform = followingGameObject.transform;
				}
				
				Reference followingReference = reference as Reference;
				if (followingReference) 
				{
					foreach (var r in followingReference.References) 
					{
						DrawGizmo(r);
					}
				}
			}
			if (followingTransform == null) {
				return;
			}

			var collider = followingTransform.GetComponent<BoxCollider2D>();
			if (collider != null && destination && followingTransform) 
			{
				// Scale is left at one, so the preview shows the collider's unscaled offset and
				// size.
				Matrix4x4 rotationMatrix = Matrix4x4.TRS(destination.position, followingTransform.rotation, Vector3.one);
				Gizmos.matrix = rotationMatrix;
				Gizmos.color = Color.red;
				Gizmos.DrawWireCube(collider.offset, collider.size);
			}
		}
	}
