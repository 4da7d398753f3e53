/*
 * Logs a single debug message from Start. The flag is static and shared by every instance, so only
 * the first instance to start writes it.
 */
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(PolygonCollider2D))]
    [ExecuteInEditMode]
    public class ProceduralSmoothMesh : MonoBehaviour
    {
        static bool isAlertLog;

        public void Start()
        {
            if (isAlertLog) return;
            MagicDebug.DebugLog("Old ProceduralSmoothMesh");
            isAlertLog = true;
        }
    }
}
