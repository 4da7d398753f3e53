/*
 * Serializable holder pairing an inspector-set lives prefab with unserialized internal icon, lives
 * and text references.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public  class ControllerUIData
{
    public GameObject livesPrefab;
    internal GameObject playerIconInstance;
    internal GameObject playerIconPreviewInstance;
    internal GameObject livesInstance;
    internal Text livesText;
}
