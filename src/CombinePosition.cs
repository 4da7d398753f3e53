using UnityEngine;

/// <summary>
/// Each frame, puts moveThis at x's X, y's Y and z's Z world coordinate; all three sources must be
/// assigned.
/// </summary>
public class CombinePosition : MonoBehaviour {
    public Transform x;
    public Transform y;
    public Transform z;
    public Transform moveThis;
    // Use this for initialization
    void Start () {
        if (!moveThis) {
            moveThis = GetComponent<Transform>();
        }
    }

    // Update is called once per frame
    void Update () {
        moveThis.position = new Vector3(x.position.x, y.position.y, z.position.z);
    }
}
