/*
 * Declares an empty MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class UpdatePositionCharacterV3 : MonoBehaviour
    {
    }
}
