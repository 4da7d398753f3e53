/*
 * Serializable holder for a cell's UpdateOnVisible components.
 */
using UnityEngine;
using Magic.Visual;

[System.Serializable]
public class CellData {
    public UpdateOnVisible[] updateOnVisibles;
}
