/*
 * On Start moves the GameObject to layer 2, remembering its previous layer in thisLayer, and
 * restores that layer in OnDestroy.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LockMemLayer : MonoBehaviour
{
    public int thisLayer = 2;

    void Initialize()
    {
        thisLayer = gameObject.layer;
        gameObject.layer = 2;
    }

    void Start()
    {
        LockMemLayer[] sameScripts = gameObject.GetComponents<LockMemLayer>();

        // With several copies, the last copy whose thisLayer is not 2 supplies the layer, so all
        // copies restore the same original.
        if( sameScripts.Length > 1 )
        {
            int sameScriptLayer = gameObject.layer;

            foreach(LockMemLayer script in sameScripts )
            {
                if( script.thisLayer != 2 )
                {
                    sameScriptLayer = script.thisLayer;
                }
            }

            thisLayer = sameScriptLayer;
            gameObject.layer = 2;
            return;
        }


        // Already on layer 2: thisLayer keeps its current value.
        if( gameObject.layer == 2 )
            return;

        thisLayer = gameObject.layer;
        gameObject.layer = 2;
    }

    void OnDestroy()
    {
        gameObject.layer = thisLayer;
    }
}
