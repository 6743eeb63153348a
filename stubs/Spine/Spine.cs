// Stand-in for the Spine runtime (Spine): skeleton data read from a skeleton JSON file (skin names, animations
// and their durations), the skeleton's colour and skin, and the animation state: tracks, queued entries and the
// Complete event, advanced by Update. Completes the repo's Spine sliver (enums, interfaces); no bone is posed.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Spine
{
    public class ExposedList<T> : List<T> { }

    public class Event { }

    public class Slot { }

    public class AtlasPage { }

    public class Animation
    {
        public readonly string name;
        internal readonly float duration;

        internal Animation(string name, float duration)
        {
            this.name = name;
            this.duration = duration;
        }
    }

    public class SkeletonData
    {
        internal readonly List<string> skins = new List<string>();
        internal readonly List<Animation> animations = new List<Animation>();

        public Animation FindAnimation(string animationName) { return animations.Find(a => a.name == animationName); }

        /// <summary>Reads skins (an object or, in newer files, an array) and each animation's length: its last key time.</summary>
        internal static SkeletonData FromJson(string json)
        {
            var root = JObject.Parse(json);
            var data = new SkeletonData();
            if (root["skins"] is JObject skinObject) data.skins.AddRange(skinObject.Properties().Select(p => p.Name));
            else if (root["skins"] is JArray skinArray) data.skins.AddRange(skinArray.Select(s => (string)s["name"]));
            if (root["animations"] is JObject animations)
                foreach (var p in animations.Properties())
                {
                    var times = p.Value.SelectTokens("$..time").Where(t => t.Type == JTokenType.Float || t.Type == JTokenType.Integer);
                    data.animations.Add(new Animation(p.Name, times.Select(t => (float)t).DefaultIfEmpty(0f).Max()));
                }
            return data;
        }
    }

    public class Skeleton
    {
        internal readonly SkeletonData data;
        public float r = 1f, g = 1f, b = 1f, a = 1f;

        public Skeleton(SkeletonData data) { this.data = data; }

        public void SetSkin(string skinName)
        {
            if (!data.skins.Contains(skinName)) throw new ArgumentException("Skin not found: " + skinName, "skinName");
        }

        public Color GetColor() { return new Color(r, g, b, a); }

        public void SetColor(Color color)
        {
            r = color.r;
            g = color.g;
            b = color.b;
            a = color.a;
        }
    }

    public class TrackEntry
    {
        internal Animation animation;
        internal bool loop;
        internal float delay, trackTime;
        internal int completed;
        internal TrackEntry next;

        public Animation Animation { get { return animation; } }

        /// <summary>Track time at which the current loop (or the whole animation) ends.</summary>
        internal float IterationEnd
        {
            get
            {
                float d = animation.duration;
                if (d == 0f) return trackTime;
                return loop ? d * (1 + (int)(trackTime / d)) : Math.Max(d, trackTime);
            }
        }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        readonly SkeletonData m_data;
        readonly List<TrackEntry> m_tracks = new List<TrackEntry>();

        public event TrackEntryDelegate Complete;

        public AnimationState(SkeletonData data) { m_data = data; }

        TrackEntry NewEntry(int trackIndex, string animationName, bool loop)
        {
            var animation = m_data.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, "animationName");
            while (m_tracks.Count <= trackIndex) m_tracks.Add(null);
            return new TrackEntry { animation = animation, loop = loop };
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = NewEntry(trackIndex, animationName, loop);
            m_tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>Queues an animation after the last one of the track; a delay of 0 or less counts from the end of
        /// that one's current loop, a positive delay from its start.</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var entry = NewEntry(trackIndex, animationName, loop);
            var last = m_tracks[trackIndex];
            if (last == null)
            {
                m_tracks[trackIndex] = entry;
                entry.trackTime = -Math.Max(0f, delay);
                return entry;
            }
            while (last.next != null) last = last.next;
            entry.delay = delay <= 0f ? delay + last.IterationEnd : delay;
            last.next = entry;
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex) { return trackIndex < m_tracks.Count ? m_tracks[trackIndex] : null; }

        public void ClearTrack(int trackIndex) { if (trackIndex < m_tracks.Count) m_tracks[trackIndex] = null; }

        public void ClearTracks() { m_tracks.Clear(); }

        /// <summary>Advances every track: raises Complete at the end of each loop (or of the animation), then starts
        /// the queued entry once its time has come.</summary>
        public void Update(float delta)
        {
            for (int i = 0; i < m_tracks.Count; i++)
            {
                var e = m_tracks[i];
                if (e == null) continue;
                e.trackTime += delta;
                float d = e.animation.duration;
                int loops = d > 0f ? (int)(Math.Max(0f, e.trackTime) / d) : 1;
                if (e.trackTime >= 0f && (e.loop ? loops > e.completed : e.completed == 0 && e.trackTime >= d))
                {
                    e.completed = loops;
                    Complete?.Invoke(e);
                }
                if (i >= m_tracks.Count || m_tracks[i] != e || e.next == null || e.trackTime < e.next.delay) continue;
                e.next.trackTime = e.trackTime - e.next.delay;
                m_tracks[i] = e.next;
            }
        }
    }
}
