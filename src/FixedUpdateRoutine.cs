/*
 * Runs registered callbacks on every physics step until their ratio handle reaches 1 or
 * RemoveRoutine removes them. Each FixedRoutine pairs a callback with a handle that starts at 0
 * and with an untyped parameters object. FixedUpdate passes the handle and the parameters to the
 * callback, so the callback can advance the handle and end its own routine.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;

public class FixedUpdateRoutine : SingletonNoEdit<FixedUpdateRoutine>
{
    public class FixedRoutine
    {
        public System.Action<MagicUtility.Handle<float>, object> toRun;
        public MagicUtility.Handle<float> ratio;
        public object parameters;

        public FixedRoutine(System.Action<MagicUtility.Handle<float>, object> toRun, object parameters)
        {
            ratio = new MagicUtility.Handle<float>(0);
            this.toRun = toRun;
            this.parameters = parameters;
        }
    }

    /// <summary>
    /// Static, so the list belongs to the type and is shared by every instance of the component.
    /// </summary>
    static List<FixedRoutine> allRoutines = new List<FixedRoutine>();


    void FixedUpdate()
    {
        for (int i = 0; i < allRoutines.Count; i++)
        {
            // Null or finished entries are removed in place, and i-- revisits the index that now
            // holds the next entry. A routine whose ratio reaches 1 during its call is removed on
            // the following step.
            if (allRoutines[i] == null || allRoutines[i].toRun == null || allRoutines[i].ratio.value >= 1)
            {
                allRoutines.RemoveAt(i);
                i--;
            }
            else
            {
                allRoutines[i].toRun(allRoutines[i].ratio, allRoutines[i].parameters);
            }
        }
    }

    public static void AddRoutine(FixedRoutine newRoutine)
    {
        if(newRoutine!=null)
        {
            allRoutines.Add(newRoutine);
        }
    }

    public static void RemoveRoutine(FixedRoutine toDel)
    {
        if (toDel != null)
        {
            allRoutines.Remove(toDel);
        }
    }

}
