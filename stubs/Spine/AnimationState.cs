// Stand-in for the Spine runtime (skeletal animation): tracks play named animations by time and raise their events and completion; nothing is posed or drawn.
using System;
using System.Collections.Generic;
using Spine.Unity;

namespace Spine
{
    public class Animation
    {
        public string name;
        internal float duration;
        internal Event[] events;
    }

    public class EventData
    {
        internal EventData(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Event
    {
        internal Event(float time, EventData data)
        {
            Time = time;
            Data = data;
        }

        internal float Time { get; }

        public EventData Data { get; }
    }

    public class TrackEntry
    {
        public Animation animation;
        public bool loop;
        internal float trackTime;
        internal bool completed;
    }

    public class AnimationState
    {
        private readonly Dictionary<int, TrackEntry> _tracks = new Dictionary<int, TrackEntry>();

        public event Action<TrackEntry> Complete;
        public event Action<TrackEntry, Event> Event;

        // The animation starts from its beginning, replacing what the track was playing.
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry entry = new TrackEntry
            {
                animation = SkeletonDataAsset.FindAnimation(animationName),
                loop = loop
            };
            _tracks[trackIndex] = entry;
            return entry;
        }

        internal TrackEntry GetCurrent(int trackIndex)
        {
            TrackEntry entry;
            _tracks.TryGetValue(trackIndex, out entry);
            return entry;
        }

        internal void ClearTrack(int trackIndex)
        {
            // Only forgets the track here; Spine's ClearTrack also raises the end event for the
            // entry the track was playing.
            _tracks.Remove(trackIndex);
        }

        // Advances every track; raises each event whose time is passed and Complete at the end of each play (every loop).
        internal void Update(float delta)
        {
            if (delta <= 0f)
            {
                return;
            }
            // Events and Complete are raised by Update itself, after every track has advanced, and
            // a handler that throws is logged and skipped; Spine's Update only advances time, and
            // these are raised when the state is applied to a skeleton.
            List<Action> raised = new List<Action>();
            foreach (TrackEntry entry in new List<TrackEntry>(_tracks.Values))
            {
                float last = entry.trackTime;
                float now = last + delta;
                entry.trackTime = now;
                float duration = entry.animation.duration;
                if (duration <= 0f || !entry.loop)
                {
                    if (entry.completed)
                    {
                        continue;
                    }
                    Collect(raised, entry, 0f, last, now);
                    if (now >= duration)
                    {
                        entry.completed = !entry.loop;
                        raised.Add(() => Complete?.Invoke(entry));
                    }
                    continue;
                }
                for (int play = (int)(last / duration); play * duration <= now; play++)
                {
                    float playStart = play * duration;
                    Collect(raised, entry, playStart, last, now);
                    float playEnd = playStart + duration;
                    if (playEnd > last && playEnd <= now)
                    {
                        raised.Add(() => Complete?.Invoke(entry));
                    }
                }
            }
            foreach (Action raise in raised)
            {
                try
                {
                    raise();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        private void Collect(List<Action> raised, TrackEntry entry, float playStart, float last, float now)
        {
            foreach (Event e in entry.animation.events)
            {
                float time = playStart + e.Time;
                if (time > last && time <= now)
                {
                    raised.Add(() => Event?.Invoke(entry, e));
                }
            }
        }
    }

    public class Skeleton
    {
        public bool flipX;
        internal readonly Dictionary<string, string> attachments = new Dictionary<string, string>();
        internal UnityEngine.Color color = UnityEngine.Color.white;

        public void SetAttachment(string slotName, string attachmentName)
        {
            // Any slot and attachment name is accepted and only recorded; Spine throws when the
            // slot or the attachment is not found.
            attachments[slotName] = attachmentName;
        }
    }
}
