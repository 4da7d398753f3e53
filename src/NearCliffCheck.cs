/*
 * Tracks the triggers tagged CliffCorner that this object currently overlaps, and reports whether
 * any exist and on which side by the sign of each trigger's x scale. Enter adds without duplicates
 * and exit removes. Every query first drops destroyed or inactive triggers, so those are never
 * counted.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;

public class NearCliffCheck : MonoBehaviour
{
    List<Transform> cliffTriggers = new List<Transform>();

    public bool AnyCliff
    {
        get { RemoveNullCliff(); return cliffTriggers.Count > 0; }
    }
    public bool CliffLeft
    {
        get
        {
            RemoveNullCliff();

            for (int i = 0; i < cliffTriggers.Count; i++)
            {
                // Positive x scale means a cliff on the left, and negative means one on the right.
                // A zero scale counts for neither side.
                if (cliffTriggers[i].transform.localScale.x > 0)
                {
                    return true;
                }
            }

            return false;
        }

    }

    public bool CliffRight
    {
        get
        {
            RemoveNullCliff();

            for (int i = 0; i < cliffTriggers.Count; i++)
            {
                if (cliffTriggers[i].transform.localScale.x < 0)
                {
                    return true;
                }
            }

            return false;
        }

    }

    void RemoveNullCliff()
    {
        for (int i = 0; i < cliffTriggers.Count; i++)
        {
            if (!cliffTriggers[i] || !cliffTriggers[i].gameObject.activeInHierarchy)
            {
                cliffTriggers.RemoveAt(i);
                // Stepping the index back keeps the element that slid into slot i from being
                // skipped.
                i--;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("CliffCorner"))
        {
            MagicGameObject.AddUniqueList(cliffTriggers, collision.transform);
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("CliffCorner"))
        {
            cliffTriggers.Remove(collision.transform);
        }
    }

    /// <summary>
    /// Empties the list directly, without waiting for exit events.
    /// </summary>
    public void Clear()
    {
        cliffTriggers.Clear();
    }
}
