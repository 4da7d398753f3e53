/*
 * Spawns an effect at positionToSpawn, with an optional camera shake, when an object on one of
 * layerMask's layers touches this collider. The trigger flag chooses whether trigger enters or
 * collision enters count. With triggerOnlyOnce the component removes itself after the first hit,
 * leaving its GameObject in place.
 */
using Magic;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Assertions;

[RequireComponent(typeof(Collider2D))]
public class SpawnFxOnTrigger : MonoBehaviour
{
    [FxName]
    public string fxToSpawn;
    public LayerMask layerMask;
    public Transform positionToSpawn;
    public bool triggerOnlyOnce;
    public bool camShake;
    public ShakeCam.ShakeCamPreset shakeCamPreset = ShakeCam.ShakeCamPreset.normal;
    public bool pooling = true;
    public bool trigger = true;        

    private void OnTriggerEnter2D(Collider2D col)
    {
        // The other object's layer becomes a single bit tested against the mask, so layer 3 tests
        // bit value 8.
        if (trigger && ((layerMask.value & (1 << col.gameObject.layer)) != 0))
        { 
            FxSpawner.SpawnFx(fxToSpawn, positionToSpawn.position, Quaternion.identity, pooling);
            if(camShake)
            {
                ShakeCam.ShakeCamInstance.StartCamShake(shakeCamPreset);
            }
            if (triggerOnlyOnce)
                Destroy(this);
        }
    }

    private void OnCollisionEnter2D(Collision2D col)
    {
        if (!trigger && ((layerMask.value & (1 << col.gameObject.layer)) != 0))
        {
            FxSpawner.SpawnFx(fxToSpawn, positionToSpawn.position, Quaternion.identity, pooling);
            if (camShake)
            {
                ShakeCam.ShakeCamInstance.StartCamShake(shakeCamPreset);
            }

            if (triggerOnlyOnce)
                Destroy(this);
        }
    }
}
