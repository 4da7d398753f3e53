/*
 * Component that only holds a reference to a LanguageSource and has no behavior of its own.
 */
using UnityEngine;

namespace I2.Loc
{
    public class LanguagePopup : MonoBehaviour
	{
		public LanguageSource Source;
	}
}
