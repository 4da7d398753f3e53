/*
 * Before the attached camera renders, blits clearMat into the camera's target texture, with the
 * texture returned by the GetTexture delegate bound as _MainTex.
 */
using UnityEngine;
using System;

public class CustomClearFlag : MonoBehaviour
{
    public Material clearMat;

    private Camera thisCam;

    public Func<RenderTexture> GetTexture;

    private void OnEnable()
    {
        thisCam = GetComponent<Camera>();
    }

    void OnPreRender()
    {
        clearMat.SetTexture("_MainTex", GetTexture());
        Graphics.Blit(null, thisCam.targetTexture, clearMat);
    }
}
