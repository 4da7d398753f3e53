/*
 * Each time the object is enabled and isRotate is set, it gets a random z rotation between 0 and
 * 360 degrees.
 */
using UnityEngine;

public class RandomTransform : MonoBehaviour {
    public bool isRotate;
    void OnEnable() {

        var trans = GetComponent<Transform>();
        if (isRotate)
        {
            trans.rotation = Quaternion.Euler(0, 0, Random.value * 360);
        }
    }
}
