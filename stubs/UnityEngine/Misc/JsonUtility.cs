// Stand-in for the engine's JsonUtility (UnityEngine): JSON over public and [SerializeField] fields, by the engine's serialization rules.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// The engine's rules: fields that are public or [SerializeField], not static, const, readonly or
    /// [NonSerialized]; base-class fields first; nested [Serializable] classes and structs (a null one is
    /// written as a default instance), arrays and List&lt;T&gt; of those, enums as ints; Vector2/3/4,
    /// Quaternion, Color, Rect as their components; engine objects as {"instanceID":n}. Dictionaries,
    /// properties and nested collections are skipped. Nesting stops at depth 10.
    /// </summary>
    public static partial class JsonUtility
    {
        private const int MaxDepth = 10;

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            var type = obj.GetType();
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum || type.IsArray || IsList(type))
            {
                return "{}";
            }
            var sb = new StringBuilder();
            WriteObject(sb, obj, type, prettyPrint, 0);
            return sb.ToString();
        }

        // ---------- field rules ----------

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static bool IsEngineValue(Type t)
        {
            return t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Quaternion)
                || t == typeof(Color) || t == typeof(Color32) || t == typeof(Rect) || t == typeof(Vector2Int) || t == typeof(Vector3Int);
        }

        private static string[] EngineValueNames(Type t)
        {
            if (t == typeof(Vector2) || t == typeof(Vector2Int)) return new[] { "x", "y" };
            if (t == typeof(Vector3) || t == typeof(Vector3Int)) return new[] { "x", "y", "z" };
            if (t == typeof(Vector4) || t == typeof(Quaternion)) return new[] { "x", "y", "z", "w" };
            if (t == typeof(Color) || t == typeof(Color32)) return new[] { "r", "g", "b", "a" };
            return new[] { "x", "y", "width", "height" };
        }

        private static bool IsStubType(Type t)
        {
            return t.Assembly == typeof(JsonUtility).Assembly;
        }

        /// <summary>Whether a field of this type is written at all.</summary>
        private static bool IsSerializableType(Type t, int depth)
        {
            if (t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr)) return true;
            if (t == typeof(string) || t.IsEnum || IsEngineValue(t)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray)
            {
                var e = t.GetElementType();
                return t.GetArrayRank() == 1 && !e.IsArray && !IsList(e) && IsSerializableType(e, depth);
            }
            if (IsList(t))
            {
                var e = t.GetGenericArguments()[0];
                return !e.IsArray && !IsList(e) && IsSerializableType(e, depth);
            }
            // Any type declared in this stub's own assembly that gets this far, Bounds among them,
            // counts as unwritable, so fields of that type are left out of the output. Unity's
            // serializer writes built-in serializable structs such as Bounds.
            if (t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition || IsStubType(t)) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>) && !Attribute.IsDefined(t, typeof(SerializableAttribute))) return false;
            return Attribute.IsDefined(t, typeof(SerializableAttribute), false);
        }

        private static List<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && !IsStubType(t); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            var result = new List<FieldInfo>();
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (!f.IsPublic && !Attribute.IsDefined(f, typeof(SerializeField))) continue;
                    if (f.Name.Contains("<")) continue;
                    if (!IsSerializableType(f.FieldType, 0)) continue;
                    result.Add(f);
                }
            }
            return result;
        }

        private static object CreateInstance(Type t)
        {
            if (t == typeof(string)) return string.Empty;
            if (t.IsValueType) return Activator.CreateInstance(t);
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) return ctor.Invoke(null);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---------- writing ----------

        private static void Indent(StringBuilder sb, bool pretty, int level)
        {
            if (!pretty) return;
            sb.Append('\n');
            sb.Append(' ', level * 4);
        }

        private static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int level)
        {
            var receiver = obj as ISerializationCallbackReceiver;
            if (receiver != null) receiver.OnBeforeSerialize();
            sb.Append('{');
            bool first = true;
            foreach (var f in SerializedFields(type))
            {
                if (level >= MaxDepth && !IsLeaf(f.FieldType)) continue;
                if (!first) sb.Append(',');
                first = false;
                Indent(sb, pretty, level + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, level + 1);
            }
            if (!first) Indent(sb, pretty, level);
            sb.Append('}');
        }

        private static bool IsLeaf(Type t)
        {
            return t.IsPrimitive || t == typeof(string) || t.IsEnum || IsEngineValue(t);
        }

        private static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int level)
        {
            if (type == typeof(string))
            {
                WriteString(sb, (string)value ?? string.Empty);
            }
            else if (type == typeof(bool))
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (type == typeof(float))
            {
                sb.Append(FormatFloat((float)value));
            }
            else if (type == typeof(double))
            {
                double d = (double)value;
                sb.Append(double.IsNaN(d) || double.IsInfinity(d) ? FormatFloat((float)d) : WithPoint(d.ToString("R", CultureInfo.InvariantCulture)));
            }
            else if (type == typeof(char))
            {
                sb.Append(((int)(char)value).ToString(CultureInfo.InvariantCulture));
            }
            else if (type.IsPrimitive)
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (type.IsEnum)
            {
                sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            else if (IsEngineValue(type))
            {
                WriteEngineValue(sb, value, type, pretty, level);
            }
            else if (typeof(Object).IsAssignableFrom(type))
            {
                var o = value as Object;
                int id = o != null ? o.GetInstanceID() : 0;
                sb.Append('{');
                Indent(sb, pretty, level + 1);
                sb.Append(pretty ? "\"instanceID\": " : "\"instanceID\":");
                sb.Append(id.ToString(CultureInfo.InvariantCulture));
                Indent(sb, pretty, level);
                sb.Append('}');
            }
            else if (type.IsArray || IsList(type))
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = value as IList;
                sb.Append('[');
                bool first = true;
                if (list != null && (level < MaxDepth || IsLeaf(elementType)))
                {
                    foreach (var item in list)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Indent(sb, pretty, level + 1);
                        WriteValue(sb, item, elementType, pretty, level + 1);
                    }
                }
                if (!first) Indent(sb, pretty, level);
                sb.Append(']');
            }
            else
            {
                WriteObject(sb, value ?? CreateInstance(type), type, pretty, level);
            }
        }

        private static void WriteEngineValue(StringBuilder sb, object value, Type type, bool pretty, int level)
        {
            var names = EngineValueNames(type);
            var parts = EngineValueParts(value, type);
            sb.Append('{');
            for (int i = 0; i < names.Length; i++)
            {
                if (i > 0) sb.Append(',');
                Indent(sb, pretty, level + 1);
                WriteString(sb, names[i]);
                sb.Append(pretty ? ": " : ":");
                sb.Append(parts[i]);
            }
            Indent(sb, pretty, level);
            sb.Append('}');
        }

        private static string[] EngineValueParts(object value, Type type)
        {
            if (type == typeof(Vector2)) { var v = (Vector2)value; return new[] { FormatFloat(v.x), FormatFloat(v.y) }; }
            if (type == typeof(Vector3)) { var v = (Vector3)value; return new[] { FormatFloat(v.x), FormatFloat(v.y), FormatFloat(v.z) }; }
            if (type == typeof(Vector4)) { var v = (Vector4)value; return new[] { FormatFloat(v.x), FormatFloat(v.y), FormatFloat(v.z), FormatFloat(v.w) }; }
            if (type == typeof(Quaternion)) { var v = (Quaternion)value; return new[] { FormatFloat(v.x), FormatFloat(v.y), FormatFloat(v.z), FormatFloat(v.w) }; }
            if (type == typeof(Color)) { var v = (Color)value; return new[] { FormatFloat(v.r), FormatFloat(v.g), FormatFloat(v.b), FormatFloat(v.a) }; }
            if (type == typeof(Color32)) { var v = (Color32)value; return new[] { v.r.ToString(CultureInfo.InvariantCulture), v.g.ToString(CultureInfo.InvariantCulture), v.b.ToString(CultureInfo.InvariantCulture), v.a.ToString(CultureInfo.InvariantCulture) }; }
            if (type == typeof(Vector2Int)) { var v = (Vector2Int)value; return new[] { v.x.ToString(CultureInfo.InvariantCulture), v.y.ToString(CultureInfo.InvariantCulture) }; }
            if (type == typeof(Vector3Int)) { var v = (Vector3Int)value; return new[] { v.x.ToString(CultureInfo.InvariantCulture), v.y.ToString(CultureInfo.InvariantCulture), v.z.ToString(CultureInfo.InvariantCulture) }; }
            var r = (Rect)value;
            return new[] { FormatFloat(r.x), FormatFloat(r.y), FormatFloat(r.width), FormatFloat(r.height) };
        }

        private static string FormatFloat(float f)
        {
            if (float.IsNaN(f)) return "NaN";
            if (float.IsPositiveInfinity(f)) return "Infinity";
            if (float.IsNegativeInfinity(f)) return "-Infinity";
            return WithPoint(f.ToString("R", CultureInfo.InvariantCulture));
        }

        // The engine writes whole floats with a decimal point ("1.0").
        private static string WithPoint(string s)
        {
            return s.IndexOf('.') >= 0 || s.IndexOf('E') >= 0 || s.IndexOf('e') >= 0 ? s : s + ".0";
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
