// Stand-in for the engine's prefab assets (the host's extra, beside the EngineHost API of EngineHost.cs).
namespace UnityEngine
{
    public static partial class EngineHost
    {
        // A prefab asset as the editor would save it: not in any scene, inert (no Awake/Update; activeInHierarchy
        // false), found by Resources.FindObjectsOfTypeAll but not by FindObjectOfType/GameObject.Find; Resources.Load(name)
        // finds it, the name being its path under Resources. Children made with SetParent under it and components added
        // to it stay inert; Object.Instantiate makes live copies.
        public static GameObject CreatePrefab(string name)
        {
            return GameObject.CreatePrefabAsset(name);
        }
    }
}
