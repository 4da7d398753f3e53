/*
 * Keeps a live list of objects touching this collider. The list is fed by trigger and collision
 * callbacks and filtered by layer mask, an optional tag list, trigger state and a
 * player-or-controlled check on Custom2DController. With testRootObject it tracks each contact's
 * root object rather than the object that touched. A coroutine prunes entries each frame while the
 * list is non-empty, AddCollider restarts it, and the property getters drop stale entries when
 * read. With forceUpdateEvery above zero, a second coroutine polls overlaps and replays them
 * through OnTriggerEnter2D, which also picks up objects that were already inside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.Visual;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class CollidingEnumerator : MonoBehaviour {
	public bool needToBePlayerOrControlled = true;
	public LayerMask mask;
	public bool onTrigger = true, onCollision, tagMask;
	public string[] onlyTag;
	public bool testRootObject = true;
	public bool shouldNotBeTrigger = false;
	/// <summary>
	/// Seconds between overlap polls; zero or less turns polling off.
	/// </summary>
	public float forceUpdateEvery = -1f;
	private Collider2D myCol;
	private bool checking;
	/// <summary>
	/// Tracked objects, possibly roots, are kept apart from the colliders that produced them, and
	/// AddUniqueList keeps duplicates out of both lists.
	/// </summary>
	private readonly List<GameObject> objectsColliding = new List<GameObject>();
	private ContactFilter2D filter;
	private Collider2D[] colsForce;

	private readonly List<Collider2D> objectsCollidingCol = new List<Collider2D>();
	
	public event Action<GameObject> StartCollidingEvent, ExitCollidingEvent;
	public event Action<Collision2D> StartCollisionEvent;

	public Collider2D MyCol {
		get {
			if (myCol == null) {
				myCol = GetComponent<Collider2D>();
			}
			return myCol;
		}
	}

	public List<GameObject> ObjectsColliding {
		get {
			for(int i = 0; i < objectsColliding.Count; i++) {
				if(objectsColliding[i] == null || !(objectsColliding[i].activeInHierarchy)) {
					objectsColliding.RemoveAt(i);
					--i;
				}
			}
			return objectsColliding;
		}
	}

	public List<Collider2D> ObjectsCollidingCol {
		get {
			for(int i = 0; i < objectsCollidingCol.Count; i++) {
				// Also drops colliders no longer touching this one, so reading this property can
				// shrink the list without any exit callback.
				if(objectsCollidingCol[i] == null || !(objectsCollidingCol[i].gameObject.activeInHierarchy) || !MyCol.IsTouching(objectsCollidingCol[i])) {
					objectsCollidingCol.RemoveAt(i);
					--i;
				}
			}
			return objectsCollidingCol;
		}
	}


	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor, so the mask defaults
	/// to the Player layer.
	/// </summary>
	public void Reset() {
		mask = LayerMask.GetMask("Player");
	}

	void OnDisable() {
        Clear();
		checking = false;
	}

	void OnEnable() {
		if(forceUpdateEvery > 0) {
			// The filter and buffer exist only when polling is on, and ForceCheckColliders depends
			// on them. The buffer holds five results, so one poll sees at most five overlaps.
			filter = new ContactFilter2D();
			filter.useLayerMask = true;
			filter.layerMask = mask;
			colsForce = new Collider2D[5];
			StartCoroutine(UpdateForceCheck());
		}
	}

	IEnumerator UpdateForceCheck() {
		float time = 0;
		while(this.enabled) {
			while(time < forceUpdateEvery) {
				time += Time.deltaTime;
				yield return null;
			}
			ForceCheckColliders();
			time = 0;
		}
	}

	public void OnCollisionEnter2D(Collision2D col) {
        if(!onCollision) {
            return;
        }

        if(tagMask && !onlyTag.ContainsCustom(col.collider.tag)) {
            return;
        }

        if(testRootObject) {
				GameObject valf = col.transform.root.gameObject;
            if(!objectsColliding.ContainsCustom(valf)){
                // Bit test on the object's layer: an object on layer 8 matches when mask.value has
                // bit 256 set.
                if((mask.value & 1<<valf.layer) != 0) {
                    if(!needToBePlayerOrControlled || IsPlayer(valf)){
							// StartCollisionEvent fires only for collisions, just before
							// AddCollider raises StartCollidingEvent.
							if(StartCollisionEvent != null) StartCollisionEvent(col);
							AddCollider(valf, col.collider);
                    }
                }
            }
        }
        else {
            if(!objectsColliding.ContainsCustom(col.gameObject)){
                if((mask.value & 1<<col.gameObject.layer) != 0) {
                    if(!needToBePlayerOrControlled || IsPlayer(col.gameObject)){
							if(StartCollisionEvent != null) StartCollisionEvent(col);
							AddCollider(col.gameObject, col.collider);
						}
                }
            }
        }
	}

	public void OnCollisionExit2D(Collision2D col) {
        if(!onCollision) {
            return;
        }

		// Exits are filtered by layer and player check, but not by tag.
		GameObject exitObj = testRootObject ? col.transform.root.gameObject : col.gameObject;
		if((mask.value & (1<<exitObj.layer)) == 0 || (needToBePlayerOrControlled && !IsPlayer(exitObj))) {
			return;
		}
        
		if(testRootObject) {
			objectsColliding.Remove(col.transform.root.gameObject);
		}
		else {
			objectsColliding.Remove(col.gameObject);
		}
		ObjectsCollidingCol.Remove(col.collider);	
		// Listeners receive the contact's own object, even when the tracked entry was its root.
		if(ExitCollidingEvent != null) ExitCollidingEvent.Invoke(col.gameObject);
	}

	public void OnTriggerEnter2D(Collider2D col) {
		if(!onTrigger) {
			return;
		}
		
		if(tagMask && !onlyTag.ContainsCustom(col.tag)) {
			return;
		}

		if(shouldNotBeTrigger && col.isTrigger) {
			return;
		}

        if(testRootObject) {
				GameObject valf = col.transform.root.gameObject;
            if(!objectsColliding.ContainsCustom(valf)){
                if((mask.value & 1<<valf.layer) != 0) {
                    if(!needToBePlayerOrControlled || IsPlayer(valf)){
								AddCollider(valf, col);
						}
                }
            }
        }
        else {
            if(!objectsColliding.ContainsCustom(col.gameObject)){
                if((mask.value & 1<<col.gameObject.layer) != 0) {
                    if(!needToBePlayerOrControlled || IsPlayer(col.gameObject)){
								AddCollider(col.gameObject, col);
                    }
                }
            }
        }
	}

	public void OnTriggerExit2D(Collider2D col) {
		if(!onTrigger) {
			return;
		}
		
		if(tagMask && !onlyTag.ContainsCustom(col.tag)) {
			return;
		}
		
		if(shouldNotBeTrigger && col.isTrigger) {
			return;
		}

		GameObject valf = testRootObject ? col.transform.root.gameObject : col.gameObject;
		if((mask.value & (1<<valf.layer)) == 0 || (needToBePlayerOrControlled && !IsPlayer(valf))) {
			return;
		}
        
		if(testRootObject) {
			objectsColliding.Remove(valf);
		}
		else {
			objectsColliding.Remove(valf);
		}
		ObjectsCollidingCol.Remove(col);
		if(ExitCollidingEvent != null) ExitCollidingEvent.Invoke(col.gameObject);
	}

	public List<GameObject> GetCollidersPositions() {
		return objectsColliding;
	}

	public void AddCollider(GameObject colliding, Collider2D col) {
		MagicGameObject.AddUniqueList(objectsColliding, colliding);
		MagicGameObject.AddUniqueList(ObjectsCollidingCol, col);
		if(StartCollidingEvent != null) StartCollidingEvent(colliding);

		// Only one pruning coroutine runs at a time, and none starts while the object is inactive.
		if(!checking && gameObject.activeInHierarchy) {
			StartCoroutine(CheckObjectsColliding());
		}
	}

	public void RemoveCollider(GameObject colliding, Collider2D col) {
		if(ExitCollidingEvent != null) ExitCollidingEvent(colliding);
		objectsColliding.Remove(colliding);
		ObjectsCollidingCol.Remove(col);
	}

	public void Clear() {
		objectsColliding.Clear();
		ObjectsCollidingCol.Clear();
	}

	private IEnumerator CheckObjectsColliding() {
		checking = true;
		// Stops once the list empties, and clearing checking lets the next AddCollider restart it.
		// The collider list is not pruned here.
		while(objectsColliding.Count > 0) {
			for(int i = 0; i < objectsColliding.Count; i++) {
				if(RemovePredicate(objectsColliding[i])) {
					objectsColliding.RemoveAt(i);
					--i;
				}
			}
			yield return null;
		}
		checking = false;
	}

	private bool RemovePredicate(GameObject item) {
		// Drops destroyed or inactive objects and, when tag filtering is on, objects whose tag no
		// longer matches.
		return item == null || !item.GetActive() || (tagMask && !onlyTag.ContainsCustom(item.tag));
	}

	private bool IsPlayer(GameObject obj) {
		Custom2DController custom2DController = obj.GetComponent<Custom2DController>();
		return custom2DController != null && (custom2DController.isPlayer || custom2DController.isControlled);
	}


	public int GetCollidingObjectCount() {
		return objectsColliding.Count;
	}

	public void ForceCheckColliders() {
		// Each overlap is replayed as a trigger enter, so the same filters apply and objects
		// already tracked are skipped. With onTrigger off, polling adds nothing.
		int length = this.MyCol.OverlapCollider(filter, colsForce);		for(int i = 0; i < length; i++) {
			if(colsForce[i]) {
				OnTriggerEnter2D(colsForce[i]);
			}
		}	
	}
}
