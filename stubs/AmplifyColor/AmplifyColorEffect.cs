// Stand-in for Amplify Color's camera effect (LUT colour grading; the real package can't be had here). Settings are kept; nothing is rendered.
using UnityEngine;

public partial class AmplifyColorEffect : MonoBehaviour
{
    public Texture LutTexture;
    public float Exposure = 1f;
}
