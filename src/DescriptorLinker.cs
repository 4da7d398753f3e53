/*
 * Pairs a level name with its level descriptor; either constructor sets the name, and only the
 * second also sets the descriptor.
 */
using System;
using UnityEngine;

[Serializable]
public class DescriptorLinker
{
    public string name;
    public LevelDescriptor descriptor;

    public DescriptorLinker(string name)
    {

        this.name = name;

    }

    public DescriptorLinker(string name, LevelDescriptor desc)
    {

        this.name = name;
        descriptor = desc;

    }
}
