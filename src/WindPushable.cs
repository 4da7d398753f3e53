/*
 * An IWindPushable for plain rigidbody objects. Wind calls ReceiveForceFromWind each physics step,
 * and AddWind and RemoveWind keep the list of winds currently acting, so Pushed stays true until
 * the last wind is removed.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

public class WindPushable : MonoBehaviour, IWindPushable
{

    public Rigidbody2D myRigidbody2D;
    public bool Pushed { get; set; }
    public bool massDependent = true;
    public float ratio = 1f;

    List<Wind> allWinds = new List<Wind>();

    private void Start()
    {
        if (myRigidbody2D == null)
        {
            myRigidbody2D = GetComponent<Rigidbody2D>();
        }
       
    }

    public void ReceiveForceFromWind(Vector2 force, bool massIndependent)
    {
        if (myRigidbody2D)
        {
            // The force is used as given only when massDependent is set and the wind is not
            // massIndependent; otherwise it is multiplied by mass, so the acceleration ignores
            // mass. For example, mass 2, force (3,0) and ratio 1 give (6,0).
            myRigidbody2D.AddForce((massDependent && !massIndependent ? force : force * myRigidbody2D.mass) * ratio);
        }
    }

    public void SetPushed(bool isPushed, Transform origin = null, bool disable = false)
    {
        Pushed = isPushed;
    }

    public Vector3 GetPosition()
    {
        if (myRigidbody2D)
        {
            return myRigidbody2D.position;
        }
        return transform.position;
    }

    public bool GetIsGrounded()
    {
        // Always false, so Wind.AbsoluteForce takes its direction branch for these objects.
        return false;
    }

    public Quaternion GetRotation()
    {
        return transform.rotation;
    }

    public bool CanBePushedByWind(bool affectPlayers, bool affetEnemies, bool affectWindPushable)
    {
        return affectWindPushable;
    }

    // Check if the object is destroyed (since using this script does not inheritate from the baseControllers)
    public bool IsNull()
    {
        // Inactive objects also count as gone, so Wind.CleanUp drops them.
        return this == null || !gameObject.activeInHierarchy;
    }

    public bool IsPushed()
    {
        return Pushed;
    }

    public void AddWind(Wind wind, Transform origin = null, bool disable = false)
    {
        allWinds.AddUniqueList(wind);
        SetPushed(true, origin, disable);
    }
    public void RemoveWind(Wind wind)
    {
        // Also strips destroyed winds. Once none remain, Pushed turns false, and Wind.CleanUp then
        // drops this object's entries.
        allWinds.Remove(wind);
        allWinds = allWinds.RemoveNull();
        if (allWinds.Count <= 0)
        {
            SetPushed(false);
        }
    }

    void OnEnable()
    {
        allWinds.Clear();
    }

}
