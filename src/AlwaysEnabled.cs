/*
 * Turns its GameObject back on whenever OnDisable fires, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AlwaysEnabled : MonoBehaviour {

    private void OnDisable()
    {
        gameObject.SetActive(true);
    }
}
