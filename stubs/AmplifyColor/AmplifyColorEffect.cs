// Stand-in for Amplify Color's camera effect (LUT colour grading; the real package can't be had here). Settings are kept; nothing is rendered.
using UnityEngine;

public partial class AmplifyColorEffect : MonoBehaviour
{
    public Texture LutTexture;
    public Texture LutBlendTexture;
    public Texture MaskTexture;
    public float Exposure = 1f;
    [Range(0f, 1f)]
    public float BlendAmount;
    public bool UseDepthMask;
    public bool UseVolumes;
    public float EnterVolumeBlendTime = 1f;
    public float ExitVolumeBlendTime = 1f;
}
