// Replacement for DOTween doing the real work: the tween types, their timing, easing, loops and callbacks.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// DOTween's Ease starts with Unset and has many more curves, such as Quad in, Cubic, Expo,
    /// Elastic and Bounce. Here only these seven exist, so their numeric values differ from
    /// DOTween's.
    /// </summary>
    public enum Ease
    {
        Linear,
        InSine,
        OutSine,
        InOutSine,
        OutQuad,
        InBack,
        OutBack
    }

    /// <summary>
    /// DOTween's LoopType also has Incremental, which this stub lacks.
    /// </summary>
    public enum LoopType
    {
        Restart,
        Yoyo
    }

    /// <summary>
    /// DOTween's RotateMode also has WorldAxisAdd and LocalAxisAdd, which this stub lacks.
    /// </summary>
    public enum RotateMode
    {
        Fast,
        FastBeyond360
    }

    /// <summary>
    /// DOTween's PathType also has Linear, which this stub lacks.
    /// </summary>
    public enum PathType
    {
        CatmullRom
    }

    // A tween or a sequence. Its position runs from 0 to its full duration (one loop times the loops), after its delay.
    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad; // a tweener's ease when none is set
        internal bool isRelative;
        internal TweenCallback onComplete;

        internal Sequence parent;
        internal bool active = true;
        internal bool started;
        internal bool completed;

        private float _delayElapsed;
        private float _position;

        internal abstract float LoopDuration { get; }

        internal float FullDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : LoopDuration * loops; }
        }

        internal bool TargetDestroyed
        {
            get
            {
                UnityEngine.Object unityObject = target as UnityEngine.Object;
                return target != null && unityObject == null;
            }
        }

        // Captures the start values when the tween first plays.
        internal virtual void Startup()
        {
        }

        // Sets the animated values for a position within the full duration.
        internal abstract void Apply(float position, bool withCallbacks);

        // One frame of a tween that is not inside a sequence.
        internal void Step(float deltaTime)
        {
            if (_delayElapsed < delay)
            {
                _delayElapsed += deltaTime;
                if (_delayElapsed < delay)
                {
                    return;
                }
                deltaTime = _delayElapsed - delay;
                _delayElapsed = delay;
            }
            Goto(_position + deltaTime, true);
        }

        internal void Goto(float position, bool withCallbacks)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            float full = FullDuration;
            if (position > full)
            {
                position = full;
            }
            _position = position;
            Apply(position, withCallbacks);
            if (position >= full && !completed)
            {
                completed = true;
                Invoke(onComplete);
            }
        }

        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }

    // A tween of one value: Startup captures where it starts, setter takes the eased progress (0 to 1, beyond for Back eases).
    public sealed class Tweener : Tween
    {
        private readonly float _duration;
        private readonly Action _startup;
        private readonly Action<float> _setter;

        internal Tweener(object target, float duration, Action startup, Action<float> setter)
        {
            this.target = target;
            _duration = duration;
            _startup = startup;
            _setter = setter;
        }

        internal override float LoopDuration
        {
            get { return _duration; }
        }

        internal override void Startup()
        {
            _startup();
        }

        internal override void Apply(float position, bool withCallbacks)
        {
            float time;
            if (_duration <= 0f)
            {
                time = 1f;
            }
            else
            {
                int loop;
                float loopTime;
                if (position >= FullDuration)
                {
                    loop = loops - 1;
                    loopTime = _duration;
                }
                else
                {
                    loop = (int)(position / _duration);
                    loopTime = position - loop * _duration;
                }
                if (loopType == LoopType.Yoyo && loop % 2 == 1)
                {
                    loopTime = _duration - loopTime;
                }
                time = loopTime / _duration;
            }
            _setter(EaseCurve.Evaluate(ease, time));
        }
    }

    // Tweens and callbacks placed on one timeline. Only forward play, once.
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float At;
            public Tween Tween;
            public TweenCallback Callback;
            public bool Done;
        }

        private readonly List<Item> _items = new List<Item>();
        private float _duration;
        private float _applied;

        internal Sequence()
        {
        }

        internal override float LoopDuration
        {
            get { return _duration; }
        }

        public Sequence Append(Tween t)
        {
            return Insert(_duration, t);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            TweenManager.Remove(t);
            t.parent = this;
            if (t.loops < 0)
            {
                t.loops = 1;
            }
            atPosition += t.delay;
            t.delay = 0f;
            Add(new Item { At = atPosition, Tween = t });
            _duration = Math.Max(_duration, atPosition + t.FullDuration);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            _duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return InsertCallback(_duration, callback);
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            Add(new Item { At = atPosition, Callback = callback });
            _duration = Math.Max(_duration, atPosition);
            return this;
        }

        // Keeps the items ordered by start time, in the order they were added at equal times.
        private void Add(Item item)
        {
            int index = _items.Count;
            while (index > 0 && _items[index - 1].At > item.At)
            {
                index--;
            }
            _items.Insert(index, item);
        }

        // Within one step, items are played up to each start and end that the step passes, so that
        // callbacks and nested completions fire in time order.
        internal override void Apply(float position, bool withCallbacks)
        {
            List<float> stops = new List<float>();
            foreach (Item item in _items)
            {
                if (item.Done)
                {
                    continue;
                }
                AddStop(stops, item.At, position);
                if (item.Tween != null)
                {
                    AddStop(stops, item.At + item.Tween.FullDuration, position);
                }
            }
            stops.Sort();
            stops.Add(position);
            foreach (float stop in stops)
            {
                PlayTo(stop, withCallbacks);
            }
            _applied = position;
        }

        private void AddStop(List<float> stops, float time, float position)
        {
            if (time > _applied && time < position)
            {
                stops.Add(time);
            }
        }

        private void PlayTo(float position, bool withCallbacks)
        {
            foreach (Item item in _items.ToArray())
            {
                if (item.Done || position < item.At)
                {
                    continue;
                }
                if (item.Tween == null)
                {
                    item.Done = true;
                    if (withCallbacks)
                    {
                        Invoke(item.Callback);
                    }
                    continue;
                }
                Tween t = item.Tween;
                if (!t.active || t.TargetDestroyed)
                {
                    t.active = false;
                    item.Done = true;
                    continue;
                }
                t.Goto(position - item.At, withCallbacks);
                item.Done = t.completed;
            }
        }

        internal void KillNested()
        {
            foreach (Item item in _items)
            {
                if (item.Tween != null)
                {
                    item.Tween.active = false;
                    Sequence nested = item.Tween as Sequence;
                    if (nested != null)
                    {
                        nested.KillNested();
                    }
                }
            }
        }
    }

    internal static class EaseCurve
    {
        private const float BackOvershoot = 1.70158f;

        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine:
                    return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.OutQuad:
                    return -t * (t - 2f);
                case Ease.InBack:
                    return t * t * ((BackOvershoot + 1f) * t - BackOvershoot);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((BackOvershoot + 1f) * t + BackOvershoot) + 1f;
                default:
                    return t;
            }
        }
    }
}
