// Stand-in for the engine's message dispatch: script methods found by name with reflection (private ones too), cached per type.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class LoopMethods
    {
        public MethodInfo awake;
        public MethodInfo onEnable;
        public MethodInfo start;
        public MethodInfo update;
        public MethodInfo fixedUpdate;
        public MethodInfo lateUpdate;
        public MethodInfo onDisable;
        public MethodInfo onDestroy;
        public int order;
    }

    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, LoopMethods> s_Loop = new Dictionary<Type, LoopMethods>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_ByName = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

        internal static LoopMethods GetLoopMethods(Type type)
        {
            LoopMethods lm;
            if (s_Loop.TryGetValue(type, out lm))
            {
                return lm;
            }
            lm = new LoopMethods();
            lm.awake = FindParameterless(type, "Awake");
            lm.onEnable = FindParameterless(type, "OnEnable");
            lm.start = FindParameterless(type, "Start");
            lm.update = FindParameterless(type, "Update");
            lm.fixedUpdate = FindParameterless(type, "FixedUpdate");
            lm.lateUpdate = FindParameterless(type, "LateUpdate");
            lm.onDisable = FindParameterless(type, "OnDisable");
            lm.onDestroy = FindParameterless(type, "OnDestroy");
            DefaultExecutionOrder order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
            lm.order = order != null ? order.order : 0;
            s_Loop[type] = lm;
            return lm;
        }

        // Methods called `name` declared by the script's type or its script base types (nearest first).
        internal static MethodInfo[] FindAll(Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!s_ByName.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo[]>();
                s_ByName[type] = byName;
            }
            MethodInfo[] found;
            if (byName.TryGetValue(name, out found))
            {
                return found;
            }
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition)
                    {
                        bool overridden = false;
                        foreach (MethodInfo seen in list)
                        {
                            if (seen.GetBaseDefinition() == m.GetBaseDefinition() && SameParameters(seen, m))
                            {
                                overridden = true;
                                break;
                            }
                        }
                        if (!overridden) list.Add(m);
                    }
                }
            }
            found = list.ToArray();
            byName[name] = found;
            return found;
        }

        private static bool SameParameters(MethodInfo a, MethodInfo b)
        {
            ParameterInfo[] pa = a.GetParameters();
            ParameterInfo[] pb = b.GetParameters();
            if (pa.Length != pb.Length) return false;
            for (int i = 0; i < pa.Length; i++)
            {
                if (pa[i].ParameterType != pb[i].ParameterType) return false;
            }
            return true;
        }

        internal static MethodInfo FindParameterless(Type type, string name)
        {
            foreach (MethodInfo m in FindAll(type, name))
            {
                if (m.GetParameters().Length == 0) return m;
            }
            return null;
        }

        // A method `name` that takes no argument or one argument fitting `value`.
        internal static MethodInfo FindMethod(Type type, string name, object value)
        {
            MethodInfo none = null;
            foreach (MethodInfo m in FindAll(type, name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1)
                {
                    Type pt = ps[0].ParameterType;
                    if (value == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(value))
                    {
                        return m;
                    }
                }
                else if (ps.Length == 0 && none == null)
                {
                    none = m;
                }
            }
            return none;
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
                return null;
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
                return null;
            }
        }

        internal static object CallLoop(Object target, MethodInfo m)
        {
            if (m == null)
            {
                return null;
            }
            return Invoke(target, m, null);
        }

        // Calls `name` on every script of the object (disabled ones too, as the engine does); true when one was found.
        internal static bool SendToGameObject(GameObject go, string name, object value)
        {
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed)
                {
                    continue;
                }
                MethodInfo m = FindMethod(mb.GetType(), name, value);
                if (m == null)
                {
                    continue;
                }
                received = true;
                ParameterInfo[] ps = m.GetParameters();
                object[] args = null;
                if (ps.Length == 1)
                {
                    object arg = value;
                    if (arg == null && ps[0].ParameterType.IsValueType)
                    {
                        arg = Activator.CreateInstance(ps[0].ParameterType);
                    }
                    args = new object[] { arg };
                }
                Invoke(mb, m, args);
            }
            return received;
        }
    }
}
