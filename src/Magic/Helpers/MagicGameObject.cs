/*
 * Static and extension helpers for Unity scene objects: searching the Transform hierarchy up and
 * down, getting or adding components, destroying objects, rescaling with the parents taken into
 * account, and coroutines that wait for a timer or for a 2D area to clear. The methods that return
 * IEnumerator do nothing until a MonoBehaviour passes them to StartCoroutine.
 * WaitOneFrameAndExecute is the only helper that starts its own coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Magic.Helpers
{
	public static class MagicGameObject
	{
		/// <summary>
		/// Only direct children are enumerated, in sibling order. The first child carrying the tag
		/// decides the result, so this returns null if that child lacks a T, even when a later
		/// tagged sibling has one.
		/// </summary>
		public static T FindComponentInChildWithTag<T> (this GameObject parent, string tag) where T : Component{
			Transform t = parent.transform;
			foreach (Transform tr in t) {
				if (tr.CompareTag (tag)) {
					return tr.GetComponent<T>();
				}
			}
			return null;
		}

		//Start the search from the parent immediat
		public static Transform FindParentWithTag(this GameObject me, string tag) {
			// Walks ancestor by ancestor up to the root. Returns null when no ancestor carries the
			// tag.
			Transform t = me.transform.parent;
			while (t != null) {
				if (t.CompareTag (tag)) {
					return t;
				}
				t = t.parent;
			}
			return null;
		}

		public static void AddUniqueList<T, O>(this T list, O objectToAdd) where T : List<O> {
			if (!list.ContainsCustom (objectToAdd))
				list.Add (objectToAdd);
		}

		public static void AddUniqueHash<T, O>(this T hash, O objectToAdd) where T : HashSet<O>{
			if (!hash.Contains (objectToAdd))
				hash.Add (objectToAdd);
		}

		public static void AddUniqueHashSet<U, V>(this U hashSet, V objectToAdd) where U : HashSet<V>{
			if (!hashSet.Contains (objectToAdd))
				hashSet.Add (objectToAdd);
		}


		/// <summary>
		/// Checks the object itself before its ancestors and returns the nearest match. It returns
		/// null once the root also lacks the component. Unlike its neighbours, this is not an
		/// extension method.
		/// </summary>
		public static ComponentType GetComponentInParents<ComponentType>(Transform objectToAnalyse) where ComponentType : Component {
			Component resultComponent = null;
			Transform currentParentToAnalyse = objectToAnalyse;
			while (resultComponent == null) {
				resultComponent = currentParentToAnalyse.GetComponent (typeof(ComponentType));
				if (resultComponent == null)
					if (currentParentToAnalyse.parent) {
						currentParentToAnalyse = currentParentToAnalyse.parent;
					} else {
						break;
					}
			}
			return (ComponentType)resultComponent;
		}

		/// <summary>
		/// Depth-first search: Transform.Find checks the direct children first, then each child's
		/// subtree is searched in order. For A with children B and C, all of B's subtree is
		/// searched before C's.
		/// </summary>
		public static Transform FindChildRecursive(this Transform me, string name)
		{
			if (me == null) {
				return null;
			}
			Transform child = me.Find (name);

			if (child == null) {
				for (int i = 0; i < me.childCount; i++) {
					var result = FindChildRecursive (me.GetChild (i), name);
					if (result != null)
						return result;
				}
			} else {
				return child;
			}
			return null;
		}


		/// <summary>
		/// Collects every descendant in pre-order, excluding me. For A→B→D and A→C the result is
		/// [B, D, C]. A null root gives an empty list.
		/// </summary>
		public static List<Transform> FindAllChildren(this Transform me)
		{
			var allChildrenList = new List<Transform> ();
			if (me == null) {
				return allChildrenList;
			}

			foreach (Transform child in me) {
				allChildrenList.Add (child);
				FindAllChildrenRecursive (child, ref allChildrenList);
			}
			return allChildrenList;
		}

		/// <summary>
		/// Lets a caller reuse one list across calls. Any previous contents are cleared, and the
		/// same instance is returned, or a new one if null was passed.
		/// </summary>
		public static List<Transform> FindAllChildren(this Transform me, List<Transform> list)
		{
			if (list == null) {
				list = new List<Transform> ();
			}
			list.Clear ();

			if (me == null) {
				return list;
			}
				

			for (int i = 0; i < me.childCount; i++) {
				list.Add (me.GetChild (i));
				FindAllChildrenRecursive (me.GetChild (i), ref list);
			}
			return list;
		}

		static void FindAllChildrenRecursive(Transform me, ref List<Transform> allChildrenList)
		{
			for (int i = 0; i < me.childCount; i++) {
				allChildrenList.Add(me.GetChild(i));
				FindAllChildrenRecursive (me.GetChild (i), ref allChildrenList);
			}
		}

		/// <summary>
		/// Unlike FindChildRecursive, this tests me itself first, so it can return the starting
		/// Transform.
		/// </summary>
		public static Transform FindChildWithTagRecursive(this Transform me, string tag)
		{
			if (me == null) {
				return null;
			}
			Transform child = me.CompareTag(tag) ? me : null;

			if (child == null) {
				for (int i = 0; i < me.childCount; i++) {
					var result = FindChildWithTagRecursive (me.GetChild (i), tag);
					if (result != null)
						return result;
				}
			} else {
				return child;
			}
			return null;
		}

		/// <summary>
		/// Returns the topmost ancestor, or the object itself when it has no parent.
		/// </summary>
		public static Component GetRootParent(Transform objectToAnalyse) {

			while (objectToAnalyse.parent != null) {
				objectToAnalyse = objectToAnalyse.parent;
			}
			return objectToAnalyse;
		}



		public static void Destroy(this GameObject go,bool allowDestroyingAsset = false){
			GameObject.Destroy (go);
		}

		//To destroy gameobject in a UI frame
		public static void DestroyUIObject(GameObject go){
			if (go) {
				//To avoid potential DOTWEen object still exist and throw NRE exception
				go.transform.SetParent (null);
				// Destroy only takes effect at the end of the frame. Disabling every Behaviour
				// first stops their updates and callbacks for the rest of that frame.
				foreach (var beh in go.GetComponents<Behaviour> ()) {
					beh.enabled = false;
				}
				go.SetActive (false);
				// Resolves to the GameObject overload, because its exact parameter type beats
				// UnityEngine.Object. So GameObject.Destroy is called whether or not the
				// application is playing.
				Destroy (go);
			}
		}

		public static void DestroySelfUIObject(this GameObject go){
			if (go) {
				DestroyUIObject (go);
			}
		}

		public static void DestroyAllChildren(GameObject go){
			var childrenList = new List<GameObject> ();
			// The children are copied into a list first, so the loop does not change the hierarchy
			// while enumerating it.
			foreach (Transform child in go.transform) {
				childrenList.Add (child.gameObject);
			}
			// Detaching the children empties go's child list at once, even though the objects are
			// only destroyed at the end of the frame.
			childrenList.ForEach (child => child.transform.SetParent (null));
			childrenList.ForEach (child => Destroy (child));
		}

		public static void DestroySelf(this GameObject go){
			Destroy (go);
		}

		public static bool IsGameObjectPrefab(GameObject go)
		{
			if (go) {
				// Objects loaded in a scene have a scene with at least one root. A prefab asset's
				// scene has none.
				return go.scene.rootCount <= 0;
			} 
			return false;
		}

		public static bool IsPrefab(this GameObject go){
			return IsGameObjectPrefab (go);
		}

		public static bool IsPrefabV2(this GameObject go) {
			return go && go.scene.name == null;
		}

		public static void ChangeGlobalScaleTo (this Transform toChange, Vector3 newScale){
			var parentTr = toChange.parent;
			while (parentTr) {
				// Divides by each ancestor's absolute scale up to the root, so the product of the
				// ancestor scales times the local scale equals newScale. Example: parent 2,
				// grandparent 0.5, target 4 gives 4/2 = 2, then 2/0.5 = 4. Rotation is ignored,
				// and a zero ancestor scale produces an infinite or NaN component.
				newScale = new Vector3(newScale.x/Mathf.Abs(parentTr.localScale.x),newScale.y/Mathf.Abs(parentTr.localScale.y),newScale.z/Mathf.Abs(parentTr.localScale.z));
				parentTr = parentTr.parent;
			}
			toChange.localScale = newScale;
		}

		public static void Destroy(this UnityEngine.Object go){
			// Outside play mode this uses DestroyImmediate, and the true argument also permits
			// destroying assets.
			if (Application.isPlaying) {
				GameObject.Destroy (go);
			} else {
				GameObject.DestroyImmediate (go, true);
			}
		}

		private static IEnumerator WaitOneFrameRoutine(Action action) {
			yield return null;
			action();  
		}
		/// <summary>
		/// The action runs on the frame after this call. If the MonoBehaviour is disabled or
		/// destroyed first, the coroutine stops and the action never runs.
		/// </summary>
		public static Coroutine WaitOneFrameAndExecute (this MonoBehaviour self, Action action) {
			return self.StartCoroutine(WaitOneFrameRoutine(action));
		}


		public static IEnumerator TurnOnCollisionIfNotTouchingLayer(BoxCollider2D col, LayerMask layer)
		{
			// Disabled so the collider stays off while the area is checked. It then polls every
			// 0.2 s and re-enables only when the box cast finds nothing. While the area stays
			// blocked, the loop never ends.
			col.enabled = false;
			RaycastHit2D[] results = Physics2D.BoxCastAll((Vector2)col.gameObject.transform.position+col.offset, col.size, 90, Vector2.down,0.1f, 1 << (int)layer);

			while (results != null && results.Count() > 0) {
				yield return new WaitForSeconds (0.2f);
				results = Physics2D.BoxCastAll((Vector2)col.gameObject.transform.position+col.offset, col.size,90, Vector2.down,0.1f, 1 << (int)layer);
			}
			col.enabled = true;
		}

		public static IEnumerator TurnOnGameObjectIfNotTouchingLayer(BoxCollider2D col, LayerMask layer) {
			// This deactivates the whole object. A coroutine stops when its owner becomes
			// inactive, so it must be started from a MonoBehaviour on another object, or the
			// object is never turned back on.
			col.gameObject.SetActive(false);
			RaycastHit2D[] results = Physics2D.BoxCastAll((Vector2)col.gameObject.transform.position+col.offset, col.size, 90, Vector2.down,0.1f, 1 << (int)layer);

			while (results != null && results.Count() > 0) {
				yield return new WaitForSeconds (0.2f);
				results = Physics2D.BoxCastAll((Vector2)col.gameObject.transform.position+col.offset, col.size,90, Vector2.down,0.1f, 1 << (int)layer);
			}
			col.gameObject.SetActive(true);
		}

		public static IEnumerator ApplyActionIfCollisionIfNotTouchingLayer(this Collider2D col, LayerMask layer,Action toApply)
		{
			// A disabled collider reports empty bounds. It is enabled briefly to read the real
			// size, and then its previous state is restored.
			var lastStatus = col.enabled;
			col.enabled = true;
			var size = col.bounds.size;
			col.enabled = lastStatus;
			// There is always at least one 0.2 s wait before the first test. Here the mask is
			// passed to BoxCastAll as given, not shifted.
			yield return new WaitForSeconds (0.2f);
			RaycastHit2D[] results = Physics2D.BoxCastAll((Vector2)col.bounds.center, size, 0, Vector2.down,0.1f, layer);
			while (results != null && results.Count() > 0) {
				yield return new WaitForSeconds (0.2f);
				results = Physics2D.BoxCastAll((Vector2)col.bounds.center, size,0, Vector2.down,0.1f, layer);
			}
			if (toApply != null)
				toApply ();
		}


		public static IEnumerator IgnoreCollisionBetweenTwoCollider(Collider2D col1, Collider2D col2, float duration,Action performAtEnd = null){
			// If the coroutine is stopped before the wait ends, the pair stays ignored and
			// performAtEnd never runs.
			Physics2D.IgnoreCollision (col1, col2, true);
			yield return new WaitForSeconds (duration);
			Physics2D.IgnoreCollision (col1, col2, false);
			if (performAtEnd != null) {
				performAtEnd ();
			}
		}

		public static IEnumerator IgnoreCollisionBetweenColliders(Collider2D[] colTab, Collider2D col2, float duration, Action performAtEnd = null){
			// Each collider in colTab is paired with col2. The pairs are restored together after
			// duration.
			foreach(var col in colTab)
				Physics2D.IgnoreCollision (col, col2, true);
			yield return new WaitForSeconds (duration);
			foreach(var col in colTab)
				Physics2D.IgnoreCollision (col, col2, false);
			if (performAtEnd != null) {
				performAtEnd ();
			}
		}

		public static void IgnoreCollisionBetweenColliders(Collider2D[] colTab, Collider2D col2, bool ignoreValue){
			// Immediate version: ignoreValue sets or clears the ignore for every pair, with no
			// timer.
			foreach(var col in colTab)
				Physics2D.IgnoreCollision (col, col2, ignoreValue);
		}

		/// <summary>
		/// The object's own active flag, the one SetActive writes (activeSelf).
		/// </summary>
		public static bool GetActive(this GameObject go) {
			return go.activeSelf;
		}

		/// <summary>
		/// Same body as GetOrAddComponent&lt;T&gt;: returns the existing T or adds one.
		/// </summary>
		public static T GetAddComponent<T>(this GameObject go) where T : Component {
			T component = go.GetComponent<T> ();
			if (component == null) {
				component = go.AddComponent<T> ();
			}
			return component;
		}

		public static T GetOrAddComponent<T>(this GameObject go) where T : Component {
			T component = go.GetComponent<T> ();
			if (component == null) {
				component = go.AddComponent<T> ();
			}
			return component;
		}

		public static Component GetOrAddComponent(this GameObject go, Type type) {
			Component component = go.GetComponent (type);
			if (component == null) {
				component = go.AddComponent (type);
			}
			return component;
		}

		public static void SetLocalscaleWithoutAffectingChildrens(Transform transform, Vector3 scale)
		{
			var arrayTr = new Transform[transform.childCount];
			int i = 0;
			foreach (Transform child in transform) {
				arrayTr [i++] = child;
			}
			// The children are detached so the scale change does not reach them. Assigning parent
			// afterwards keeps each child's world position, rotation and scale, and the array
			// keeps their sibling order.
			transform.DetachChildren();

			transform.localScale = new Vector3(scale.x, scale.y, scale.z);

			foreach (Transform child in arrayTr) {
					child.parent = transform;
			}
		}


		/// <summary>
		/// Vector3 is a struct, so this returns a modified copy and leaves the caller's variable
		/// unchanged.
		/// </summary>
		public static Vector3 SetZ(this Vector3 toChange,float newZ){
			toChange.z = newZ;
			return toChange;
		}

		/// <summary>
		/// The ref overload changes the caller's variable in place.
		/// </summary>
		public static void SetZ(ref Vector3 toChange,float newZ){
			toChange.z = newZ;
		}
	}
}
