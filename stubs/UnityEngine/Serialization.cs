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
    internal static class Ser
    {
        const int MaxChildDepth = 8, MaxDepth = 10;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>(), all = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly stubs = typeof(Object).Assembly;

        static bool IsBase(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
                || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
        }

        static FieldInfo[] Walk(Type type, Func<FieldInfo, bool> keep)
        {
            var list = new List<FieldInfo>();
            for (var t = type; !IsBase(t); t = t.BaseType) list.InsertRange(0, t.GetFields(Declared).Where(keep));
            return list.ToArray();
        }

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (!serialized.TryGetValue(type, out var f))
            {
                serialized[type] = f = Walk(type, x => !x.IsNotSerialized && !x.IsInitOnly && (x.IsPublic || x.IsDefined(typeof(SerializeField), false)) && Serializable(x.FieldType));
            }
            return f;
        }

        /// <summary>Every field of an engine type but the [NonSerialized] ones.</summary>
        static FieldInfo[] AllFields(Type type)
        {
            if (!all.TryGetValue(type, out var f)) all[type] = f = Walk(type, x => !x.IsNotSerialized);
            return f;
        }

        internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static Type Element(Type t) { return t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null; }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            var e = Element(t);
            if (e != null) return (!t.IsArray || t.GetArrayRank() == 1) && Element(e) == null && Serializable(e);
            return IsSerializableClass(t);
        }

        internal static bool IsSerializableClass(Type t)
        {
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsInterface && !t.IsPrimitive && !t.IsEnum
                && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        internal static object New(Type t)
        {
            return t.IsValueType || t.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>Fills the serialized fields that hold nothing as a scene would have set them: strings
        /// "", arrays and lists empty, [Serializable] classes new, art a blank placeholder, a GameObject
        /// or Transform a new child, a component the one on this object or an ancestor, else a new
        /// child holding one (filled the same way).</summary>
        internal static void Fill(object target, GameObject owner, int level, int depth = 0)
        {
            if (target == null || target.GetType().Assembly == stubs) return;
            foreach (var f in Fields(target.GetType()))
            {
                object v = f.GetValue(target), n = Filled(v, f.FieldType, f.Name, owner, level, depth);
                if (!ReferenceEquals(v, n) || f.FieldType.IsValueType) f.SetValue(target, n);
            }
        }

        static object Filled(object v, Type t, string name, GameObject owner, int level, int depth)
        {
            if (t.IsPrimitive || t.IsEnum) return v;
            if (t == typeof(string)) return v ?? "";
            if (t.IsArray) return v ?? Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return v ?? Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t)) return v ?? Make(t, name, owner, level);
            if (v == null && depth < MaxDepth) v = New(t);
            if (t.Assembly != stubs) Fill(v, owner, level, depth + 1);
            return v;
        }

        static object Make(Type t, string name, GameObject owner, int level)
        {
            if (t == typeof(GameObject) || t == typeof(Transform))
            {
                if (owner == null || level >= MaxChildDepth) return null;
                var child = Child(owner, name);
                return t == typeof(GameObject) ? (object)child : child.transform;
            }
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (owner == null) return null;
                for (var p = owner.transform; p != null; p = p.parent)
                {
                    var c = p.gameObject.GetComponent(t);
                    if (c != null) return c;
                }
                var type = t == typeof(Renderer) ? typeof(MeshRenderer) : t == typeof(Collider) ? typeof(BoxCollider) : t;
                if (type.IsAbstract || IsBase(type) || level >= MaxChildDepth) return null;
                var go = Child(owner, name);
                var comp = go.AddComponent(type);
                Fill(comp, go, level + 1);
                return comp;
            }
            if (t.IsAbstract || t == typeof(Object)) return null;
            var o = (Object)New(t);
            o.name = name;
            return o;
        }

        static GameObject Child(GameObject owner, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            return go;
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = Build(go, map);
            foreach (var kv in map.ToList())
            {
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, (Component)kv.Value, map);
            }
            clone.name = go.name + "(Clone)";
            if (parent != null)
            {
                clone.transform.SetParent(parent, false);
                if (worldPositionStays)
                {
                    clone.transform.position = go.transform.position;
                    clone.transform.rotation = go.transform.rotation;
                }
            }
            clone.active = go.active;
            Engine.ActiveChanged(clone, false);
            return map[original];
        }

        static GameObject Build(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, hideFlags = source.hideFlags };
            go.active = false;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Skip(1)) map[c] = go.Attach(c.GetType());
            foreach (Transform child in source.transform)
            {
                var cg = Build(child.gameObject, map);
                cg.transform.SetParent(go.transform, false);
                cg.active = child.gameObject.active;
            }
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (var f in from.GetType().Assembly == stubs ? AllFields(from.GetType()) : Fields(from.GetType()))
            {
                f.SetValue(to, Copy(f.GetValue(from), map, 0));
            }
            if (from is Behaviour b) ((Behaviour)to).isEnabled = b.isEnabled;
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth), i);
                return r;
            }
            if (IsList(t))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) l.Add(Copy(x, map, depth));
                return l;
            }
            if (!IsSerializableClass(t) || depth > MaxDepth) return v;
            var c = t.IsValueType ? v : New(t);
            foreach (var f in Fields(t)) f.SetValue(c, Copy(f.GetValue(v), map, depth + 1));
            return c;
        }
    }
}
