/*
 * Counts the distinct objects inside its trigger that pass the collision options, and each frame
 * reports whether that count satisfies the comparison. Enter and exit add or remove either the
 * root transform or the collider's own transform, so with onlyRootObjects several colliders of one
 * hierarchy count once. Update drops destroyed entries before counting. With triggerOnlyOnce, the
 * first match reports true, clears the set and stops all further tracking and reporting.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.Helpers;

/// <summary>
/// Switch condition to check if the number of GameObject in a zone (with specified options) respect the condition 
/// (e.g more than, less than, equal to, etc.)
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class ObjectCountInZoneSwitchCondition : SwitchCondition
{
  public CollisionOptions options;

  [Header("Condition values")]
  public MagicMath.FloatConditionType conditionType;
  public int valueToCompare;
  public bool triggerOnlyOnce;

  public bool onlyRootObjects = true;

  private readonly HashSet<Transform> objects = new HashSet<Transform>();
  private bool alreadyTriggered = false;

  public void Start()
  {
    this.options.InitColliders(this);
  }

  public void OnTriggerEnter2D(Collider2D other)
  {
    if (this.alreadyTriggered || !this.options.CheckOptions(other))
    {
      return;
    }

    if (this.onlyRootObjects)
    {
      var collisionRoot = other.transform.root;
      // Root transforms are compared by identity, so two colliders under one root add a single
      // entry.
      this.objects.AddUniqueHashSet(collisionRoot);
    }
    else
    {
      this.objects.AddUniqueHashSet(other.transform);
    }
  }

  public void OnTriggerExit2D(Collider2D other)
  {
    if (this.alreadyTriggered || !this.options.CheckOptions(other))
    {
      return;
    }

    if (this.onlyRootObjects)
    {
      this.objects.Remove(other.transform.root);
    }
    else
    {
      this.objects.Remove(other.transform);
    }
  }

  private void Update()
  {
    if (this.alreadyTriggered)
    {
      return;
    }

    // Destroyed objects never send an exit, so they are pruned here before counting.
    this.objects.RemoveWhere(col => col == null);

    int count = this.objects.Count;
    if (MagicMath.CompareValues(count, this.valueToCompare, this.conditionType))
    {
      if (this.triggerOnlyOnce)
      {
        this.alreadyTriggered = true;
        this.objects.Clear();
      }
      this.OnConditionChanged(true, false);
    }
    else
    {
      // Reports false on every frame the comparison fails, so without triggerOnlyOnce the switch
      // follows the count in both directions.
      this.OnConditionChanged(false, false);
    }
  }
}
