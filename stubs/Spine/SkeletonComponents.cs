// Stand-in for the Spine Unity components (skeletal animation renderers): they tick their animation state every frame and hold what is set; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    // The animations' lengths and events, by animation name. Host side: art data is not loaded here.
    public static class SkeletonDataAsset
    {
        private static readonly Dictionary<string, Animation> Animations = new Dictionary<string, Animation>();

        // Length of an animation nobody added.
        public static float DefaultDuration = 0.5f;

        // Adds or replaces an animation; each named event is raised at half its duration.
        public static void AddAnimation(string name, float duration, params string[] eventsAtHalfTime)
        {
            Event[] events = new Event[eventsAtHalfTime.Length];
            for (int i = 0; i < events.Length; i++)
            {
                events[i] = new Event(duration / 2f, new EventData(eventsAtHalfTime[i]));
            }
            Animations[name] = new Animation { name = name, duration = duration, events = events };
        }

        internal static Animation FindAnimation(string name)
        {
            Animation animation;
            if (!Animations.TryGetValue(name, out animation))
            {
                animation = new Animation { name = name, duration = DefaultDuration, events = new Event[0] };
            }
            return animation;
        }
    }

    public interface ISkeletonAnimation
    {
        Skeleton Skeleton { get; }
    }

    public static class SkeletonExtensions
    {
        public static void SetColor(this Skeleton skeleton, Color color)
        {
            skeleton.color = color;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineSlot : Attribute
    {
        public string dataField;
    }

    // World skeleton; plays AnimationName (track 0) with loop, ticked by Time.deltaTime in Update.
    [RequireComponent(typeof(MeshRenderer))]
    public class SkeletonAnimation : MonoBehaviour, ISkeletonAnimation
    {
        public bool loop;

        [SerializeField] private string _animationName;

        [NonSerialized] private AnimationState _state;
        [NonSerialized] private Skeleton _skeleton;

        public AnimationState state
        {
            get
            {
                Initialize(false);
                return _state;
            }
        }

        public Skeleton skeleton
        {
            get
            {
                Initialize(false);
                return _skeleton;
            }
        }

        public Skeleton Skeleton
        {
            get { return skeleton; }
        }

        // The animation on track 0; setting another name starts it with loop, setting none clears the track.
        public string AnimationName
        {
            get
            {
                TrackEntry entry = state.GetCurrent(0);
                return entry == null ? null : entry.animation.name;
            }
            set
            {
                _animationName = value;
                if (string.IsNullOrEmpty(value))
                {
                    state.ClearTrack(0);
                }
                else if (AnimationName != value)
                {
                    state.SetAnimation(0, value, loop);
                }
            }
        }

        // overwrite: a new skeleton and state (handlers on the old state are dropped), starting AnimationName again.
        public void Initialize(bool overwrite)
        {
            if (_state != null && !overwrite)
            {
                return;
            }
            _state = new AnimationState();
            _skeleton = new Skeleton();
            if (!string.IsNullOrEmpty(_animationName))
            {
                _state.SetAnimation(0, _animationName, loop);
            }
        }

        private void Awake()
        {
            Initialize(false);
        }

        private void Update()
        {
            // Only the animation state is ticked. Spine also applies the state to the skeleton and
            // updates its world transform; here the skeleton never takes a pose.
            state.Update(Time.deltaTime);
        }
    }

    // UI skeleton; ticked by Time.deltaTime in Update, or by the caller with Update(delta).
    public class SkeletonGraphic : MaskableGraphic, ISkeletonAnimation
    {
        [NonSerialized] private AnimationState _state;
        [NonSerialized] private Skeleton _skeleton;

        public AnimationState AnimationState
        {
            get
            {
                if (_state == null)
                {
                    _state = new AnimationState();
                }
                return _state;
            }
        }

        public Skeleton Skeleton
        {
            get
            {
                if (_skeleton == null)
                {
                    _skeleton = new Skeleton();
                }
                return _skeleton;
            }
        }

        public void Update(float deltaTime)
        {
            // As in SkeletonAnimation, the state is ticked but never applied to the skeleton,
            // unlike Spine's SkeletonGraphic.
            AnimationState.Update(deltaTime);
        }

        private void Update()
        {
            Update(Time.deltaTime);
        }
    }
}
