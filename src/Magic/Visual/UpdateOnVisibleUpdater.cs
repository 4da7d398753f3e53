/*
 * Stores a single serialized link to an UpdateOnVisible component.
 */
namespace Magic.Visual
{
    using UnityEngine;

	public class UpdateOnVisibleUpdater : MonoBehaviour
	{
		public UpdateOnVisible link;
	}
	
}
