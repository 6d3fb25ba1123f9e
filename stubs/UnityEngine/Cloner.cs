// Stand-in for the Unity engine (UnityEngine): Instantiate's copy of a hierarchy and its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Each clone is made fresh (its field initialisers run), then the fields Unity serializes are
    /// copied: public or [SerializeField] instance fields of value types, strings, enums, Object
    /// references, arrays and List&lt;T&gt; of those, and [Serializable] classes, deeply. References to
    /// objects inside the cloned hierarchy point to their copies; anything else is not copied.
    /// </summary>
    static class Cloner
    {
        internal static Object Clone(Object original)
        {
            var map = new Dictionary<Object, Object>();
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var clone = CloneTree(go, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            clone.name = go.name + "(Clone)";
            Host.AddRoot(clone);
            if (clone.Live && clone.activeSelf)
            {
                Host.Wake(clone);
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject go, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(go.name, true) { tag = go.tag };
            clone.active = go.active;
            map[go] = clone;
            foreach (var c in go.components)
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.Attach(copy);
                if (copy is Transform t)
                {
                    clone.transform = t;
                }
                map[c] = copy;
            }
            foreach (var child in go.transform.children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.parentTransform = clone.transform;
                clone.transform.children.Add(childClone.transform);
            }
            return clone;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (var type = source.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized || field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
                    {
                        continue;
                    }
                    object value;
                    if (TryCopy(field.GetValue(source), field.FieldType, map, out value))
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, out object copy)
        {
            copy = null;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType)
            {
                copy = value;
                return true;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object mapped;
                copy = value != null && map.TryGetValue((Object)value, out mapped) ? mapped : value;
                return true;
            }
            if (type.IsArray)
            {
                var element = type.GetElementType();
                if (!Serialized(element))
                {
                    return false;
                }
                if (value != null)
                {
                    var source = (Array)value;
                    var array = Array.CreateInstance(element, source.Length);
                    for (int i = 0; i < source.Length; i++)
                    {
                        object item;
                        TryCopy(source.GetValue(i), element, map, out item);
                        array.SetValue(item, i);
                    }
                    copy = array;
                }
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var element = type.GetGenericArguments()[0];
                if (!Serialized(element))
                {
                    return false;
                }
                if (value != null)
                {
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var entry in (IList)value)
                    {
                        object item;
                        TryCopy(entry, element, map, out item);
                        list.Add(item);
                    }
                    copy = list;
                }
                return true;
            }
            if (Serialized(type))
            {
                // Here a null field of a [Serializable] class stays null on the copy, while
                // Unity's serializer never keeps such a field null and gives the clone a fresh
                // instance with default field values.
                if (value != null)
                {
                    copy = Activator.CreateInstance(value.GetType(), true);
                    CopyFields(value, copy, map);
                }
                return true;
            }
            return false;
        }

        static bool Serialized(Type type)
        {
            // Arrays and List<T> count as serialized elements here, so nested arrays and lists of
            // lists are copied, which Unity's serializer does not do.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType || typeof(Object).IsAssignableFrom(type)
                || type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                || (type.IsClass && !type.IsAbstract && type.IsSerializable && !(type.Namespace ?? string.Empty).StartsWith("System"));
        }
    }
}
