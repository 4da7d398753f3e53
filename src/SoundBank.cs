/*
 * Serializable pair of a bundle reference and a persistence flag.
 */
using System;
using Magic.Helpers;
using UnityEngine;

[Serializable]
public class SoundBank
{
    public BundleReference soundBankBundlename;
    public bool persistent;
}
