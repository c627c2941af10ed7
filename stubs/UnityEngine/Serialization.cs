// Stand-in for Unity's serialization of scripts: which fields it keeps (public or SerializeField),
// what a scene or prefab would have set in them, and Instantiate's copy of an object tree.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serialization
    {
        const int MaxChildDepth = 8;
        const int MaxDepth = 10;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> all = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly stubs = typeof(Object).Assembly;

        static bool IsBase(Type type)
        {
            return type == null || type == typeof(object) || type == typeof(ValueType) || type == typeof(Object) || type == typeof(Component)
                || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(ScriptableObject);
        }

        static FieldInfo[] Walk(Type type, Func<FieldInfo, bool> keep)
        {
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type current = type; !IsBase(current); current = current.BaseType)
            {
                list.InsertRange(0, current.GetFields(Declared).Where(keep));
            }
            return list.ToArray();
        }

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (!serialized.TryGetValue(type, out FieldInfo[] fields))
            {
                fields = Walk(type, field => !field.IsNotSerialized && !field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && Serializable(field.FieldType));
                serialized[type] = fields;
            }
            return fields;
        }

        /// <summary>Every field of an engine type but the [NonSerialized] ones.</summary>
        static FieldInfo[] AllFields(Type type)
        {
            if (!all.TryGetValue(type, out FieldInfo[] fields))
            {
                fields = Walk(type, field => !field.IsNotSerialized);
                all[type] = fields;
            }
            return fields;
        }

        internal static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        internal static Type Element(Type type)
        {
            return type.IsArray ? type.GetElementType() : IsList(type) ? type.GetGenericArguments()[0] : null;
        }

        static bool Serializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            Type element = Element(type);
            if (element != null)
            {
                return (!type.IsArray || type.GetArrayRank() == 1) && Element(element) == null && Serializable(element);
            }
            return IsSerializableClass(type);
        }

        internal static bool IsSerializableClass(Type type)
        {
            return (type.Attributes & TypeAttributes.Serializable) != 0 && !type.IsAbstract && !type.IsInterface && !type.IsPrimitive && !type.IsEnum
                && !typeof(Delegate).IsAssignableFrom(type) && !(type.Namespace ?? "").StartsWith("System");
        }

        internal static object New(Type type)
        {
            return type.IsValueType || type.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
        }

        /// <summary>Fills the serialized fields that hold nothing as a scene would have set them: strings
        /// "", arrays and lists empty, [Serializable] classes new, art a blank placeholder, a GameObject
        /// or Transform a new child, a component the one on this object or an ancestor, else a new
        /// child holding one (filled the same way).</summary>
        internal static void Fill(object target, GameObject owner, int level, int depth = 0)
        {
            if (target == null || target.GetType().Assembly == stubs)
            {
                return;
            }
            foreach (FieldInfo field in Fields(target.GetType()))
            {
                object value = field.GetValue(target);
                object filled = Filled(value, field.FieldType, field.Name, owner, level, depth);
                if (!ReferenceEquals(value, filled) || field.FieldType.IsValueType)
                {
                    field.SetValue(target, filled);
                }
            }
        }

        static object Filled(object value, Type type, string name, GameObject owner, int level, int depth)
        {
            if (type.IsPrimitive || type.IsEnum)
            {
                return value;
            }
            if (type == typeof(string))
            {
                return value ?? "";
            }
            if (type.IsArray)
            {
                return value ?? Array.CreateInstance(type.GetElementType(), 0);
            }
            if (IsList(type))
            {
                return value ?? Activator.CreateInstance(type);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                // Strings, arrays, lists and [Serializable] classes above are filled much as
                // Unity's deserializer does, but Unity leaves an Object reference that the scene
                // never set as null, while this stub puts in an object found or built by Make. A
                // script's null check on such a field can therefore see an object here where Unity
                // would give null.
                return value ?? Make(type, name, owner, level);
            }
            if (value == null && depth < MaxDepth)
            {
                value = New(type);
            }
            if (type.Assembly != stubs)
            {
                Fill(value, owner, level, depth + 1);
            }
            return value;
        }

        static object Make(Type type, string name, GameObject owner, int level)
        {
            if (type == typeof(GameObject) || type == typeof(Transform))
            {
                if (owner == null || level >= MaxChildDepth)
                {
                    return null;
                }
                GameObject child = Child(owner, name);
                return type == typeof(GameObject) ? (object)child : child.transform;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (owner == null)
                {
                    return null;
                }
                for (Transform parent = owner.transform; parent != null; parent = parent.parent)
                {
                    Component found = parent.gameObject.GetComponent(type);
                    if (found != null)
                    {
                        return found;
                    }
                }
                // Unity would give null for an unset Renderer or Collider field, as for any unset
                // reference. Here a Renderer field gets a MeshRenderer and a Collider field a
                // BoxCollider, each on a new child named after the field.
                Type componentType = type == typeof(Renderer) ? typeof(MeshRenderer) : type == typeof(Collider) ? typeof(BoxCollider) : type;
                if (componentType.IsAbstract || IsBase(componentType) || level >= MaxChildDepth)
                {
                    return null;
                }
                GameObject holder = Child(owner, name);
                Component component = holder.AddComponent(componentType);
                Fill(component, holder, level + 1);
                return component;
            }
            // Any other Object-derived field, such as an asset type, is null in Unity when unset.
            // Here it gets a blank object of the field's type named after the field, and that
            // object may never have run a constructor, because New falls back to
            // GetUninitializedObject when the type has no parameterless constructor.
            if (type.IsAbstract || type == typeof(Object))
            {
                return null;
            }
            Object placeholder = (Object)New(type);
            placeholder.name = name;
            return placeholder;
        }

        static GameObject Child(GameObject owner, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            return child;
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = Build(source, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component component && !(component is Transform))
                {
                    CopyFields(component, (Component)pair.Value, map);
                }
            }
            clone.name = source.name + "(Clone)";
            if (parent != null)
            {
                clone.transform.SetParent(parent, false);
                if (worldPositionStays)
                {
                    clone.transform.position = source.transform.position;
                    clone.transform.rotation = source.transform.rotation;
                }
            }
            clone.active = source.active;
            Engine.ActiveChanged(clone, false);
            return map[original];
        }

        static GameObject Build(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name) { tag = source.tag, hideFlags = source.hideFlags };
            copy.active = false;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components.Skip(1))
            {
                map[component] = copy.Attach(component.GetType());
            }
            foreach (Transform child in source.transform)
            {
                GameObject childCopy = Build(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.active = child.gameObject.active;
            }
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in from.GetType().Assembly == stubs ? AllFields(from.GetType()) : Fields(from.GetType()))
            {
                field.SetValue(to, Copy(field.GetValue(from), map, 0));
            }
            if (from is Behaviour behaviour)
            {
                ((Behaviour)to).isEnabled = behaviour.isEnabled;
            }
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || value is string)
            {
                return value;
            }
            if (value is Object original)
            {
                return map.TryGetValue(original, out Object mapped) ? mapped : original;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum)
            {
                return value;
            }
            if (value is Array array)
            {
                Array result = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int index = 0; index < array.Length; index++)
                {
                    result.SetValue(Copy(array.GetValue(index), map, depth), index);
                }
                return result;
            }
            if (IsList(type))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(Copy(item, map, depth));
                }
                return list;
            }
            if (!IsSerializableClass(type) || depth > MaxDepth)
            {
                return value;
            }
            object copy = type.IsValueType ? value : New(type);
            foreach (FieldInfo field in Fields(type))
            {
                field.SetValue(copy, Copy(field.GetValue(value), map, depth + 1));
            }
            return copy;
        }
    }
}
