/*
 * Holds the named list of level descriptors as a project asset; ReplaceDescriptor swaps the first
 * entry whose name matches and ignores unknown names.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Magic/GlobalLevelDescriptor")]
public class GlobalLevelDescriptor : ScriptableObject
{
    public List<DescriptorLinker> levels;

    public const string descriptorRootPath = "Assets/GlobalParam/LevelData/";

    public void ReplaceDescriptor(DescriptorLinker toReplace)
    {
        int i = levels.FindIndex(d => d.name == toReplace.name);
        if (i != -1)
        {
            levels[i] = toReplace;
        }

    }

}
