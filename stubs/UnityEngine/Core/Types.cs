// Stand-in for the engine's core type hierarchy (declarations; members live in the other files of this folder).
namespace UnityEngine
{
    public partial class Object { }
    public sealed partial class GameObject : Object { }
    public partial class Component : Object { }
    public partial class Behaviour : Component { }
    public partial class MonoBehaviour : Behaviour { }
    public partial class Transform : Component, System.Collections.IEnumerable { }
    public sealed partial class RectTransform : Transform { }
    public partial class ScriptableObject : Object { }
    public partial class TextAsset : Object { }
    public partial class YieldInstruction { }
    public sealed partial class Coroutine : YieldInstruction { }
    public partial class AsyncOperation : YieldInstruction { }
    public partial class ResourceRequest : AsyncOperation { }
    public abstract partial class CustomYieldInstruction : System.Collections.IEnumerator { }
    public sealed partial class WaitForSeconds : YieldInstruction { }
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public partial class WaitForSecondsRealtime : CustomYieldInstruction { }
    public sealed partial class WaitUntil : CustomYieldInstruction { }
    public sealed partial class WaitWhile : CustomYieldInstruction { }
    public partial struct Vector2 { }
    public partial struct Vector3 { }
    public partial struct Vector4 { }
    public partial struct Vector2Int { }
    public partial struct Vector3Int { }
    public partial struct Quaternion { }
    public partial struct Matrix4x4 { }
    public partial struct Color { }
    public partial struct Color32 { }
    public partial struct Rect { }
    public partial struct Bounds { }
    public partial struct LayerMask { }
    public partial struct Keyframe { }
    public partial class AnimationCurve { }
    public partial class Gradient { }
    public partial struct GradientColorKey { }
    public partial struct GradientAlphaKey { }
    public static partial class Mathf { }
    public static partial class Time { }
    public static partial class Debug { }
    public static partial class Application { }
    public static partial class Random { }
    public static partial class Resources { }
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
    public enum Space
    {
        World = 0,
        Self = 1
    }
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }
}

namespace UnityEngine.SceneManagement
{
    public partial struct Scene { }
    public static partial class SceneManager { }
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    [System.Serializable]
    public abstract partial class UnityEventBase { }
    [System.Serializable]
    public partial class UnityEvent : UnityEventBase { }
    [System.Serializable]
    public abstract partial class UnityEvent<T0> : UnityEventBase { }
}

namespace UnityEngine.Profiling
{
    public static partial class Profiler { }
}
