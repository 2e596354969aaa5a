// Stand-in for UnityEngine (engine core): Object.Instantiate, cloning a hierarchy with its components' serialized fields, references inside the clone pointing at the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static partial class Engine
    {
        private const int MaxCopyDepth = 10;

        private static readonly Assembly EngineAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<Type, bool> PlainValueTypes = new Dictionary<Type, bool>();

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3 position, Quaternion rotation)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject sourceRoot = original as GameObject;
            if ((object)sourceRoot == null && original is Component component)
            {
                sourceRoot = component.gameObject;
            }
            if ((object)sourceRoot == null)
            {
                var copy = (Object)NewInstance(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            GameObject cloneRoot;
            var components = new List<KeyValuePair<Component, Component>>();
            DeferDepth++;
            try
            {
                cloneRoot = CloneTree(sourceRoot, map, components);
                cloneRoot.name = sourceRoot.name + "(Clone)";
                foreach (var pair in components)
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
                if (Object.IsAlive(parent))
                {
                    parent.AttachChild(cloneRoot.transform);
                }
                else if (!worldSpace)
                {
                    cloneRoot.transform.position = sourceRoot.transform.position;
                    cloneRoot.transform.rotation = sourceRoot.transform.rotation;
                }
                if (worldSpace)
                {
                    cloneRoot.transform.position = position;
                    cloneRoot.transform.rotation = rotation;
                }
            }
            finally
            {
                DeferDepth--;
            }
            RefreshTree(cloneRoot);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> components)
        {
            var clone = new GameObject(source.name, false, source.transform is RectTransform);
            clone.ActiveSelfCore = source.ActiveSelfCore;
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.transform.CopyLocalValues(source.transform);
            if (source.transform is RectTransform sourceRect)
            {
                ((RectTransform)clone.transform).CopyRectValues(sourceRect);
            }
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source.Components)
            {
                if (component is Transform || component.IsDestroyed)
                {
                    continue;
                }
                var copy = Component.Create(component.GetType(), clone);
                clone.Components.Add(copy);
                Register(copy);
                if (component is Behaviour behaviour)
                {
                    ((Behaviour)copy).enabled = behaviour.enabled;
                }
                map[component] = copy;
                components.Add(new KeyValuePair<Component, Component>(component, copy));
            }
            foreach (var child in source.transform.Children)
            {
                clone.transform.AttachChild(CloneTree(child.gameObject, map, components).transform);
            }
            return clone;
        }

        // Engine base classes keep their own state; the cloner handles it above.
        private static bool IsCoreType(Type type)
        {
            return type == typeof(object) || type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour)
                || type == typeof(MonoBehaviour) || type == typeof(Transform) || type == typeof(RectTransform) || type == typeof(ScriptableObject);
        }

        // Fields declared by the engine's own types are all copied (they stand for the engine's native state);
        // fields declared by game types follow Unity's serialization (public or [SerializeField], serializable type).
        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            for (var type = source.GetType(); type != null && !IsCoreType(type); type = type.BaseType)
            {
                bool native = type.Assembly == EngineAssembly;
                foreach (var field in type.GetFields(DeclaredInstance))
                {
                    if (field.IsLiteral || field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (!native && (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || !IsSerializableFieldType(field.FieldType)))
                    {
                        continue;
                    }
                    if (TryCopyValue(field.GetValue(source), native, map, depth, out var value))
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static bool TryCopyValue(object value, bool native, Dictionary<object, object> map, int depth, out object result)
        {
            result = value;
            // A null field is copied as null here, whatever its type. Unity's serializer does not
            // keep null for a list, array or [Serializable] class field of a script, so in Unity
            // the clone gets an empty list or array, or a new default instance, there.
            if (value == null)
            {
                return true;
            }
            if (value is Object engineObject)
            {
                result = map.TryGetValue(engineObject, out var mapped) ? mapped : engineObject;
                return true;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string)
            {
                return true;
            }
            if (value is Delegate || depth > MaxCopyDepth)
            {
                return false;
            }
            if (type.IsValueType)
            {
                if (!IsPlainValueType(type))
                {
                    result = RuntimeHelpers.GetUninitializedObject(type);
                    CopyFields(value, result, map, depth + 1);
                }
                return true;
            }
            // Each copied object is recorded in map, so two fields holding the same list, array or
            // [Serializable] object share one copy in the clone. Unity's serializer, without
            // [SerializeReference], writes each such field separately, so its clone gets a
            // distinct copy per field.
            if (map.TryGetValue(value, out var done))
            {
                result = done;
                return true;
            }
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                var array = (Array)value;
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    if (TryCopyValue(array.GetValue(i), native, map, depth + 1, out var element))
                    {
                        copy.SetValue(element, i);
                    }
                }
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (var item in (IList)value)
                {
                    if (TryCopyValue(item, native, map, depth + 1, out var element))
                    {
                        copy.Add(element);
                    }
                }
                result = copy;
                return true;
            }
            if (native && value is IDictionary dictionary && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (DictionaryEntry entry in dictionary)
                {
                    TryCopyValue(entry.Value, true, map, depth + 1, out var element);
                    copy[entry.Key] = element;
                }
                result = copy;
                return true;
            }
            if (IsUserSerializable(type) || (native && type.Assembly == EngineAssembly))
            {
                var copy = NewInstance(type);
                map[value] = copy;
                CopyFields(value, copy, map, depth + 1);
                result = copy;
                return true;
            }
            // The engine's own state may hold other libraries' objects: shared, as references.
            return native;
        }

        private static bool IsSerializableFieldType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializableElement(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableElement(type.GetGenericArguments()[0]);
            }
            if (type.IsValueType && type.Assembly == EngineAssembly)
            {
                return true;
            }
            return IsUserSerializable(type);
        }

        private static bool IsSerializableElement(Type type)
        {
            return !type.IsArray && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableFieldType(type);
        }

        // A [Serializable] class or struct of the game or a library (not of the base class library).
        private static bool IsUserSerializable(Type type)
        {
            return (type.Attributes & TypeAttributes.Serializable) != 0
                && !type.IsInterface && !type.IsAbstract
                && !typeof(Delegate).IsAssignableFrom(type)
                && type.Assembly != typeof(object).Assembly
                && !(type.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
        }

        // A struct holding nothing but numbers (Vector3, Color...): copied as it is.
        private static bool IsPlainValueType(Type type)
        {
            if (PlainValueTypes.TryGetValue(type, out var plain))
            {
                return plain;
            }
            plain = true;
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var ft = field.FieldType;
                if (!(ft.IsPrimitive || ft.IsEnum || (ft.IsValueType && ft != type && IsPlainValueType(ft))))
                {
                    plain = false;
                    break;
                }
            }
            PlainValueTypes[type] = plain;
            return plain;
        }

        private static object NewInstance(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                try
                {
                    return Activator.CreateInstance(type, true);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
