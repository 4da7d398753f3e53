/*
 * Serializable holder for one LoadingScreen.LoadingScreenParamExterior set.
 */
using System;

[Serializable]
public class LoadingScreenPerMapData
{
    public LoadingScreen.LoadingScreenParamExterior newParams;
}
