// Replacement for DOTween doing the real work: controlling and setting up tweens (null-safe control, like the originals' extensions).
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        // Stops the tween where it is; with complete, sends it to its end first. Tweens inside a sequence are left to it.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active || t.parent != null)
            {
                return;
            }
            if (complete)
            {
                t.Complete();
            }
            t.active = false;
            Sequence sequence = t as Sequence;
            if (sequence != null)
            {
                sequence.KillNested();
            }
            TweenManager.Remove(t);
        }

        public static void Complete(this Tween t)
        {
            t.Complete(false);
        }

        // Sends the tween to its end and kills it; OnComplete fires. withCallbacks: a sequence's own callbacks fire too.
        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t == null || !t.active || t.parent != null || t.loops < 0)
            {
                return;
            }
            if (!t.TargetDestroyed)
            {
                try
                {
                    t.Goto(t.FullDuration, withCallbacks);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            t.Kill();
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            return includeLoops ? t.FullDuration : t.LoopDuration;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Tweener SetEase(this Tweener t, Ease ease)
        {
            t.ease = ease;
            return t;
        }

        public static Tweener SetDelay(this Tweener t, float delay)
        {
            t.delay = delay;
            return t;
        }

        // The end value becomes an offset from the start value.
        public static Tweener SetRelative(this Tweener t)
        {
            t.isRelative = true;
            return t;
        }

        // loops: -1 repeats forever.
        public static Tweener SetLoops(this Tweener t, int loops, LoopType loopType)
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
