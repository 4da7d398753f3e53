/*
 * Logs 2D trigger enter, stay and exit with this object's and the other collider's names joined
 * without a separator; stay logs every physics step while overlapping.
 */
using UnityEngine;
using Magic.Helpers;

public class LogContacts : MonoBehaviour {

    private void OnTriggerEnter2D(Collider2D collision)
    {
        MagicDebug.DebugLog("Enter :" + gameObject.name + collision.name );
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        MagicDebug.DebugLog("Exit :" + gameObject.name + collision.name );
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        MagicDebug.DebugLog("Stay :" + gameObject.name + collision.name );
    }

}
