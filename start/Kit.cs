using System;
using System.Linq;
using System.Reflection;
using TMPro;
using Tutorial;
using UI.Windows.Dialog;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LastHero.Start
{
    // What a scene or prefab file would hold, written in code: objects, components and their serialized fields.
    public static class Kit
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // A new object under parent; UI objects (under a RectTransform) get a RectTransform too.
        public static GameObject Obj(string name, Transform parent = null, params Type[] components)
        {
            var ui = parent is RectTransform && !components.Contains(typeof(RectTransform));
            var go = new GameObject(name, ui ? components.Prepend(typeof(RectTransform)).ToArray() : components);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        public static T Add<T>(Transform parent, string name) where T : Component
        {
            return Obj(name, parent, typeof(T)).GetComponent<T>();
        }

        // Sets a field (public or private, declared on the type or a base type), as a scene file would.
        public static T Set<T>(this T target, string field, object value)
        {
            FieldFor(target.GetType(), field).SetValue(target, value);
            return target;
        }

        public static object Get(this object target, string field)
        {
            return FieldFor(target.GetType(), field).GetValue(target);
        }

        // Fills the serialized references left null the way a scene file would: a component field gets a new child
        // carrying it, a GameObject a new child, art a blank placeholder, a ScriptableObject the content asset of its type.
        public static T Fill<T>(this T component) where T : Component
        {
            for (var type = component.GetType(); type != null && type.Assembly == typeof(GameManager).Assembly; type = type.BaseType)
            {
                foreach (var f in type.GetFields(Fields | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || !typeof(Object).IsAssignableFrom(f.FieldType) || (Object)f.GetValue(component) != null)
                    {
                        continue;
                    }
                    f.SetValue(component, Default(f.FieldType, f.Name, component.transform));
                }
            }
            return component;
        }

        static Object Default(Type type, string name, Transform parent)
        {
            if (type == typeof(GameObject))
            {
                return Obj(name, parent);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return type == typeof(Transform) || type == typeof(RectTransform)
                    ? Obj(name, parent).transform
                    : Obj(name, parent, type).GetComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return Content.First(type);
            }
            return Placeholder(type, name);
        }

        // Blank art (Sprite, AudioClip, Material, Texture...).
        public static Object Placeholder(Type type, string name)
        {
            var art = (Object)Activator.CreateInstance(type, true);
            art.name = name;
            return art;
        }

        public static Button Button(string name, Transform parent, UnityAction onClick)
        {
            var button = Add<Button>(parent, name);
            button.onClick.AddListener(onClick);
            return button;
        }

        // A button the tutorial points at: its marker is the button's name.
        public static Button MarkedButton(string name, Transform parent, UnityAction onClick)
        {
            var button = Button(name, parent, onClick);
            button.gameObject.AddComponent<TutorialButtonMarker>().Marker = name;
            return button;
        }

        // A game button with its label (a price, "Collect"...): a BasicButtonBehaviour and its text <name>Text.
        public static BasicButtonBehaviour TextButton(string name, Transform parent)
        {
            var button = Add<BasicButtonBehaviour>(parent, name);
            button.Set("_buttonTextTMP", Add<TextMeshProUGUI>(button.transform, name + "Text"));
            return button;
        }

        // A window as its prefab holds it: the window component and an Animator whose Show and Close states report back.
        public static T Window<T>(string name, Transform parent) where T : BaseWindow
        {
            var go = Obj(name, parent, typeof(Animator), typeof(T));
            var animator = go.GetComponent<Animator>();
            animator.AddStateBehaviour("Show", ScriptableObject.CreateInstance<WindowShowBehaviour>());
            animator.AddStateBehaviour("Close", ScriptableObject.CreateInstance<WindowCloseBehaviour>());
            return go.GetComponent<T>();
        }

        // A root canvas that UI objects go under.
        public static RectTransform Canvas(string name)
        {
            return (RectTransform)Obj(name, null, typeof(RectTransform), typeof(UnityEngine.Canvas)).transform;
        }

        public static GameObject Prefab(string name, params Type[] components)
        {
            var go = PlayerLoop.NewPrefab(name);
            foreach (var c in components)
            {
                go.AddComponent(c);
            }
            return go;
        }

        public static bool IsSerialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized
                   && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);
        }

        static FieldInfo FieldFor(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Fields | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return f;
                }
            }
            throw new MissingFieldException(type.Name, name);
        }
    }
}
