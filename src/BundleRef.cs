/*
 * Exposes the inspector-set array of bundle references through IBundleReferences, returned as a
 * new list on each read.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BundleRef : MonoBehaviour , IBundleReferences
{
    public BundleReference[] bundleReferences;
    public List<BundleReference> BundleReferences
    {
        get { return bundleReferences.ToList(); }
    }
}
