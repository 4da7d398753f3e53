/*
 * Lets code that is not a MonoBehaviour start Unity coroutines by running them all on one hidden
 * host object, which is created on first use.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace I2
{
    // http://wiki.unity3d.com/index.php/Coroutiner
    public class CoroutineManager : MonoBehaviour
    {
        public static UnityEngine.Coroutine Start(IEnumerator coroutine)
        {
            return pInstance.StartCoroutine(coroutine);
        }



        #region Static Wrapper
        private static CoroutineManager mInstance = null;
        public static CoroutineManager pInstance
        {
            get
            {
                // Unity's null check also catches a host that was destroyed, so a new one is
                // created in that case.
                if (mInstance == null)
                {
                    GameObject go = new GameObject("_Coroutiner");
                    // HideAndDontSave keeps the host out of the hierarchy and out of saved scenes.
                    go.hideFlags = HideFlags.HideAndDontSave;
                    mInstance = go.AddComponent<CoroutineManager>();
                    // DontDestroyOnLoad is called only in play mode, where it keeps the host and
                    // its running coroutines alive across scene loads.
                    if (Application.isPlaying)
                      DontDestroyOnLoad(go);
                }

                return mInstance;
            }
        }
        #endregion

    }
}
