/*
 * Serializable pairing of an audio language with a name string.
 */
using UnityEngine;

[System.Serializable]
public class LanguageSuffix
{
    public GameOption.AudioLanguage language;
	public string Name;
}
