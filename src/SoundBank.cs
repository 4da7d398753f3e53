using System;
using Magic.Helpers;
using UnityEngine;
using FMODUnity;

[Serializable]
public class SoundBank
{
    public BundleReference soundBankBundlename;
    public bool persistent;
}
