/*
 * Spawns the fxToSpawn effect at positionToSpawn whenever this component is disabled, and reports
 * that effect name through FxReferences.
 */
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Assertions;

public class SpawnFxOnDisable : MonoBehaviour, IFxReferences
{
    [FxName]
    public string fxToSpawn;
    public Transform positionToSpawn;

    public List<string> FxReferences
    {
        get { return new List<string> { fxToSpawn }; }
    }

    private void OnDisable()
    {
        FxSpawner.SpawnFx(fxToSpawn, positionToSpawn.position, new Quaternion(), true);
    }
}
