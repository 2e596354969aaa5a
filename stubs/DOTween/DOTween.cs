// Replacement for DOTween doing the real work: creates tweens and steps every live one once per player-loop frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T value);
}

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            Sequence sequence = new Sequence();
            TweenManager.Add(sequence);
            return sequence;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return ShortcutExtensions.To(null, getter, setter, endValue, duration);
        }

        public static Tweener To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration)
        {
            long start = 0;
            long change = 0;
            Tweener tweener = null;
            tweener = TweenManager.Create(null, duration,
                () =>
                {
                    start = getter();
                    change = tweener.isRelative ? endValue : endValue - start;
                },
                e => setter(start + (long)Math.Round(change * (double)e)));
            return tweener;
        }

        // Kills the tweens started on the given target, or the given tween itself.
        public static void Kill(object target)
        {
            // DOTween's own Kill also takes a complete flag and returns how many tweens it killed.
            // This stub has neither.
            foreach (Tween t in TweenManager.Live())
            {
                if (ReferenceEquals(t, target) || ReferenceEquals(t.target, target))
                {
                    t.Kill();
                }
            }
        }
    }

    // The live tweens that are not inside a sequence, stepped by Time.deltaTime before every frame's Update.
    internal static class TweenManager
    {
        private static readonly List<Tween> Tweens = new List<Tween>();

        static TweenManager()
        {
            PlayerLoop.BeforeUpdate += Update;
        }

        internal static Tweener Create(object target, float duration, Action startup, Action<float> setter)
        {
            Tweener tweener = new Tweener(target, duration, startup, setter);
            Add(tweener);
            return tweener;
        }

        internal static void Add(Tween t)
        {
            Tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            Tweens.Remove(t);
        }

        internal static Tween[] Live()
        {
            return Tweens.ToArray();
        }

        internal static Tween[] WithTarget(object target)
        {
            return Tweens.FindAll(t => t.active && ReferenceEquals(t.target, target)).ToArray();
        }

        private static void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (Tween t in Tweens.ToArray())
            {
                if (!t.active)
                {
                    continue;
                }
                if (t.TargetDestroyed)
                {
                    t.Kill();
                    continue;
                }
                try
                {
                    t.Step(deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.Kill();
                    continue;
                }
                if (t.completed)
                {
                    t.Kill();
                }
            }
        }
    }
}
