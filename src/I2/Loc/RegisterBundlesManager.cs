/*
 * Adds itself to ResourceManager's list of bundle managers while enabled and removes itself when
 * disabled.
 */
using UnityEngine;

namespace I2.Loc
{
	public class RegisterBundlesManager : MonoBehaviour, IResourceManager_Bundles
	{
		public void OnEnable()
		{
			// The Contains check keeps the component from being listed twice when it is enabled
			// again.
			if (!ResourceManager.pInstance.mBundleManagers.Contains(this))
			{
				ResourceManager.pInstance.mBundleManagers.Add(this);
			}
		}

		public void OnDisable()
		{
			ResourceManager.pInstance.mBundleManagers.Remove(this);
		}

		public T LoadFromBundle<T>(string path) where T : UnityEngine.Object
		{
			return null;
		}
	}
}
