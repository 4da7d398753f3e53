/*
 * On activation, points a LoadSceneMenu, given directly or found on a GameObject, at toLoad and
 * calls LaunchGame. Deactivation, and objects without a LoadSceneMenu, are ignored.
 */
using System;
using UnityEngine;

	[AddComponentMenu("Activable/LoadSceneMenuActivable")]
	public class LoadSceneMenuActivable : ReferenceActivable {

		[Header("toLoad")]
		public LoadSceneActivable toLoad;

		private static readonly Type[] compatibleTypes = {
			typeof(GameObject),
			typeof(LoadSceneMenu)
		};
		
		public override Type[] CompatibleTypes {
			get {
				return compatibleTypes;
			}
		}

		public override void OnEnable() {
			activationCallbacks[typeof(LoadSceneMenu)] = ActivateLoadSceneMenuActivable;
			activationCallbacks[typeof(GameObject)] = ActivateGameObject;

			base.OnEnable();
		}

		private void ActivateLoadSceneMenuActivable(bool activated, UnityEngine.Object reference) {
			LoadSceneMenu loadSceneMenu = reference as LoadSceneMenu;
			if (!loadSceneMenu || !activated) {
				return;
			}
			// Overwrites any destination the menu had before launching.
			loadSceneMenu.destination = toLoad;
			loadSceneMenu.LaunchGame();
		}

		private void ActivateGameObject(bool activated, UnityEngine.Object reference) {
			GameObject referenceObject = reference as GameObject;
			if (referenceObject == null) {
				return;
			}
			ActivateLoadSceneMenuActivable(activated, referenceObject.GetComponent<LoadSceneMenu>());
		}
	}
