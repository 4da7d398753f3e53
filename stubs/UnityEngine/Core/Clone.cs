// Stand-in for the engine's Instantiate: a deep copy of a GameObject hierarchy, its components and their serialized
// fields, with references to objects inside the copied hierarchy remapped to the copies.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        // A copy of a plain asset (material, mesh, ...): fields copied one to one; stand-ins override for deeper copies.
        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceID = ++s_NextInstanceId;
            copy.m_Destroyed = false;
            copy.m_DestroyQueued = false;
            return copy;
        }
    }

    internal static class ObjectCloner
    {
        private const int MaxDepth = 8;
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> s_FieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsDead(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (go == null && comp != null)
            {
                go = comp.gameObject;
            }
            if (go != null)
            {
                Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                GameObject copy = CloneGameObject(go, parent, worldSpace, position, rotation, map);
                if (comp != null)
                {
                    Object mapped;
                    return map.TryGetValue(comp, out mapped) ? mapped : null;
                }
                return copy;
            }
            ScriptableObject so = original as ScriptableObject;
            if (so != null)
            {
                return CloneScriptableObject(so);
            }
            Object asset = original.CloneAsset();
            asset.name = original.name + "(Clone)";
            return asset;
        }

        private static ScriptableObject CloneScriptableObject(ScriptableObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            return ScriptableObject.CreateInstanceFilled(original.GetType(), original.name + "(Clone)", delegate (ScriptableObject copy)
            {
                map[original] = copy;
                BeforeSerialize(original);
                CopyFields(original, copy, map, 0);
                AfterDeserialize(copy);
            });
        }

        private static GameObject CloneGameObject(GameObject src, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation, Dictionary<Object, Object> map)
        {
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CreateCopies(src, map, pairs, true);
            root.name = src.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> p in pairs)
            {
                BeforeSerialize(p.Key);
                CopyFields(p.Key, p.Value, map, 0);
                AfterDeserialize(p.Value);
            }
            Transform t = root.m_Transform;
            Transform st = src.m_Transform;
            if (position.HasValue)
            {
                Attach(t, parent);
                t.position = position.Value;
                t.rotation = rotation.HasValue ? rotation.Value : Quaternion.identity;
            }
            else if (parent != null)
            {
                Attach(t, parent);
                if (worldSpace)
                {
                    t.position = st.position;
                    t.rotation = st.rotation;
                }
            }
            else
            {
                t.m_LocalPosition = st.position;
                t.m_LocalRotation = st.rotation;
            }
            root.m_ActiveSelf = src.m_ActiveSelf;
            PlayerLoop.ActivateHierarchy(root);
            PlayerLoop.NotifyParentChanged(t);
            return root;
        }

        private static void Attach(Transform t, Transform parent)
        {
            if (parent == null)
            {
                return;
            }
            t.m_Parent = parent;
            parent.m_Children.Add(t);
        }

        private static GameObject CreateCopies(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs, bool isRoot)
        {
            GameObject copy = new GameObject(src.name, isRoot ? false : src.m_ActiveSelf);
            copy.m_ActiveInHierarchyCached = false;
            copy.m_Layer = src.m_Layer;
            copy.m_Tag = src.m_Tag;
            copy.isStatic = src.isStatic;
            copy.hideFlags = src.hideFlags;
            map[src] = copy;
            Transform st = src.m_Transform;
            if (st.GetType() != typeof(Transform))
            {
                Transform replacement = (Transform)Activator.CreateInstance(st.GetType(), true);
                replacement.m_GameObject = copy;
                copy.m_Components[0] = replacement;
                copy.m_Transform = replacement;
            }
            Transform ct = copy.m_Transform;
            ct.m_LocalPosition = st.m_LocalPosition;
            ct.m_LocalRotation = st.m_LocalRotation;
            ct.m_LocalScale = st.m_LocalScale;
            map[st] = ct;
            pairs.Add(new KeyValuePair<Component, Component>(st, ct));
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component cc;
                try
                {
                    cc = (Component)Activator.CreateInstance(c.GetType(), true);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                    continue;
                }
                Behaviour b = c as Behaviour;
                if (b != null)
                {
                    ((Behaviour)cc).m_Enabled = b.m_Enabled;
                }
                PlayerLoop.Attach(copy, cc);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in st.m_Children)
            {
                if (child.m_GameObject.m_Destroyed)
                {
                    continue;
                }
                GameObject childCopy = CreateCopies(child.m_GameObject, map, pairs, false);
                childCopy.m_Transform.m_Parent = ct;
                ct.m_Children.Add(childCopy.m_Transform);
            }
            return copy;
        }

        private static void BeforeSerialize(object o)
        {
            ISerializationCallbackReceiver r = o as ISerializationCallbackReceiver;
            if (r == null) return;
            try
            {
                r.OnBeforeSerialize();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void AfterDeserialize(object o)
        {
            ISerializationCallbackReceiver r = o as ISerializationCallbackReceiver;
            if (r == null) return;
            try
            {
                r.OnAfterDeserialize();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static bool IsSer(Type t)
        {
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        private static bool IsCoreBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);
        }

        // The fields the engine would serialize for `type` (scripts: public or [SerializeField]; engine stand-ins: all
        // fields not marked [NonSerialized]), base classes included.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] cached;
            if (s_FieldCache.TryGetValue(type, out cached))
            {
                return cached;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsCoreBase(t); t = t.BaseType)
            {
                bool engine = t.Assembly == s_EngineAssembly;
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (f.IsStatic || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsLiteral)
                    {
                        continue;
                    }
                    if (engine)
                    {
                        list.Add(f);
                        continue;
                    }
                    if (f.IsInitOnly)
                    {
                        continue;
                    }
                    // A [SerializeReference] field whose declared type is an interface or an
                    // abstract script class fails IsSerializableType and is not copied, so the
                    // clone keeps whatever its constructor set. Unity copies such fields. It also
                    // keeps references shared within one object, which this cloner does for engine
                    // Objects only.
                    bool marked = f.IsPublic || Attribute.IsDefined(f, typeof(SerializeField)) || Attribute.IsDefined(f, typeof(SerializeReference));
                    if (marked && IsSerializableType(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
            }
            cached = list.ToArray();
            s_FieldCache[type] = cached;
            return cached;
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(t.GetGenericArguments()[0]);
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer)
            {
                return false;
            }
            if (t.IsValueType)
            {
                return t.Assembly == s_EngineAssembly || IsSer(t);
            }
            if (t.IsAbstract && t.Assembly != s_EngineAssembly)
            {
                return false;
            }
            return IsSer(t) || (t.Assembly == s_EngineAssembly && !t.IsGenericTypeDefinition && t.Namespace != null && t.Namespace.StartsWith("UnityEngine"));
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
            {
                object value = f.GetValue(src);
                bool engine = f.DeclaringType.Assembly == s_EngineAssembly;
                object copied = CopyValue(value, f.FieldType, map, depth + 1, engine);
                try
                {
                    f.SetValue(dst, copied);
                }
                catch (ArgumentException)
                {
                }
            }
        }

        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth, bool engine)
        {
            // A null field stays null in the copy. Unity's serializer instead gives the clone a
            // new default instance for a null field of a serializable custom class that has no
            // [SerializeReference].
            if (value == null)
            {
                return null;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            Object uo = value as Object;
            if (uo != null)
            {
                Object mapped;
                if (map.TryGetValue(uo, out mapped))
                {
                    return mapped;
                }
                return value;
            }
            if (depth > MaxDepth)
            {
                return engine ? value : null;
            }
            Array array = value as Array;
            if (array != null)
            {
                if (array.Rank != 1)
                {
                    return array.Clone();
                }
                Type et = t.GetElementType();
                Array result = Array.CreateInstance(et, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    result.SetValue(CopyValue(array.GetValue(i), et, map, depth + 1, engine), i);
                }
                return result;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.GetGenericArguments()[0];
                IList src = (IList)value;
                IList result = (IList)Activator.CreateInstance(t);
                foreach (object item in src)
                {
                    result.Add(CopyValue(item, et, map, depth + 1, engine));
                }
                return result;
            }
            // Unity does not serialize dictionaries, so its clones keep the field's initial value.
            // Here a dictionary that reaches CopyValue is rebuilt with the same key objects, and
            // each value is passed through CopyValue.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary src = (IDictionary)value;
                IDictionary result = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in src)
                {
                    result[e.Key] = CopyValue(e.Value, null, map, depth + 1, engine);
                }
                return result;
            }
            if (value is Delegate)
            {
                return engine ? value : null;
            }
            if (t.IsValueType)
            {
                if (t.Assembly == s_EngineAssembly || !IsSer(t) || SerializedFields(t).Length == 0)
                {
                    return value;
                }
                object boxed = Activator.CreateInstance(t);
                CopyFields(value, boxed, map, depth);
                return boxed;
            }
            if (IsSer(t) || (t.Assembly == s_EngineAssembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine")))
            {
                object copy = CreateInstance(t);
                if (copy == null)
                {
                    return engine ? value : null;
                }
                CopyFields(value, copy, map, depth);
                return copy;
            }
            return engine ? value : null;
        }

        internal static object CreateInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }
    }
}
