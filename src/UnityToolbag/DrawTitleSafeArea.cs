/*
 * Inspector settings for a title-safe area, run in edit mode too: yellow inner and red outer
 * colours at 0.15 alpha, a percentage size mode, and sizes of 5.
 */
using UnityEngine;

namespace UnityToolbag
{
    [ExecuteInEditMode]
    [AddComponentMenu("UnityToolbag/Draw Title Safe Area")]
    public class DrawTitleSafeArea : MonoBehaviour
    {
        [SerializeField]
        Color _innerColor = new Color(1f, 1f, 0f, 0.15f);

        [SerializeField]
        Color _outerColor = new Color(1f, 0f, 0f, 0.15f);

        [SerializeField]
        TitleSafeSizeMode _sizeMode = TitleSafeSizeMode.Percentage;

        [SerializeField]
        int _sizeX = 5;

        [SerializeField]
        int _sizeY = 5;
    }
}
