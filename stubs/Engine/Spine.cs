// Stand-in for the Spine runtime (namespace Spine): animation states whose animations only pass
// game time and raise Complete at the end of each play. The enums and interfaces that src/Spine
// already holds are not defined here.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Spine
{
    public class AtlasPage
    {
        public string name;
    }

    public class ExposedList<T>
    {
        public T[] Items = new T[0];
        public int Count { get { return Items.Length; } }
    }

    public class Animation
    {
        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        public float Duration { get; private set; }
    }

    public class SkeletonData
    {
        public ExposedList<Animation> Animations = new ExposedList<Animation>();

        public Animation FindAnimation(string name) { return Animations.Items.FirstOrDefault(a => a.Name == name); }
    }

    public class AnimationStateData
    {
        public AnimationStateData(SkeletonData skeletonData) { SkeletonData = skeletonData; }
        public SkeletonData SkeletonData { get; private set; }
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public bool Loop { get; internal set; }
        public int TrackIndex { get; internal set; }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        /// <summary>A blank skeleton's animations last one second.</summary>
        public const float BlankDuration = 1f;

        private readonly AnimationStateData _data;
        private readonly Behaviour _owner;
        private readonly Dictionary<int, TrackEntry> _tracks = new Dictionary<int, TrackEntry>();

        public event TrackEntryDelegate Complete;

        public AnimationState(AnimationStateData data, Behaviour owner)
        {
            _data = data;
            _owner = owner;
        }

        public AnimationStateData Data { get { return _data; } }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            // An unknown name becomes a blank one-second animation here, while the real Spine
            // runtime throws an ArgumentException for an animation it can't find.
            var animation = _data.SkeletonData.FindAnimation(animationName) ?? new Animation(animationName, BlankDuration);
            var entry = new TrackEntry { Animation = animation, Loop = loop, TrackIndex = trackIndex };
            _tracks[trackIndex] = entry;
            Schedule(entry);
            return entry;
        }

        private void Schedule(TrackEntry entry)
        {
            EngineRuntime.After(entry.Animation.Duration, _owner, () =>
            {
                if (!_tracks.TryGetValue(entry.TrackIndex, out var current) || current != entry) return;
                // When an animation ends and its owner is inactive, the track is dropped and
                // Complete is not raised, so it won't resume. The real runtime keeps the track and
                // only stops advancing it while the component isn't updated.
                if (!_owner.isActiveAndEnabled)
                {
                    _tracks.Remove(entry.TrackIndex);
                    return;
                }
                if (entry.Loop) Schedule(entry);
                Complete?.Invoke(entry);
            });
        }
    }
}
