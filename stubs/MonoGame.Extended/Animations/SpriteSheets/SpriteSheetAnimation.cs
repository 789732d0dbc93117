// Replacement of MonoGame.Extended written for this project: frame animations over a list of
// texture regions.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended.TextureAtlases;

namespace MonoGame.Extended.Animations.SpriteSheets
{
    /// <summary>Which frames an animation shows, for how long each, and whether it loops.</summary>
    public class SpriteSheetAnimationData
    {
        public SpriteSheetAnimationData(int[] frameIndices, float frameDuration = 0.2f, bool isLooping = true)
        {
            FrameIndices = frameIndices;
            FrameDuration = frameDuration;
            IsLooping = isLooping;
        }

        public int[] FrameIndices { get; }
        public float FrameDuration { get; }
        public bool IsLooping { get; }
    }

    /// <summary>The frames of a sprite sheet and the named animations over them.</summary>
    public class SpriteSheetAnimationFactory
    {
        private readonly Dictionary<string, SpriteSheetAnimationData> _animations = new Dictionary<string, SpriteSheetAnimationData>();

        public SpriteSheetAnimationFactory(IEnumerable<TextureRegion2D> frames)
        {
            Frames = frames.ToList();
        }

        public List<TextureRegion2D> Frames { get; }

        public void Add(string name, SpriteSheetAnimationData data)
        {
            _animations.Add(name, data);
        }

        /// <summary>A fresh run of the named animation, or null when there is none of that name.</summary>
        public SpriteSheetAnimation Create(string name)
        {
            if (!_animations.TryGetValue(name, out var data))
                return null;
            var keyFrames = data.FrameIndices.Select(i => Frames[i]).ToArray();
            return new SpriteSheetAnimation(name, keyFrames, data.FrameDuration, data.IsLooping);
        }
    }

    /// <summary>One run of an animation.</summary>
    public class SpriteSheetAnimation
    {
        private readonly TextureRegion2D[] _keyFrames;
        private float _elapsed;

        public SpriteSheetAnimation(string name, TextureRegion2D[] keyFrames, float frameDuration, bool isLooping)
        {
            Name = name;
            _keyFrames = keyFrames;
            FrameDuration = frameDuration;
            IsLooping = isLooping;
        }

        public string Name { get; }
        public float FrameDuration { get; }
        public bool IsLooping { get; }
        public bool IsComplete { get; private set; }
        public int CurrentFrameIndex { get; private set; }
        public TextureRegion2D CurrentFrame => _keyFrames[CurrentFrameIndex];

        /// <summary>Called each time a looping run wraps around, and when a run that does not loop ends.</summary>
        public Action OnCompleted { get; set; }

        public void Update(GameTime gameTime)
        {
            if (IsComplete)
                return;
            _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
            var index = (int)(_elapsed / FrameDuration);
            if (index >= _keyFrames.Length)
            {
                if (IsLooping)
                {
                    _elapsed %= FrameDuration * _keyFrames.Length;
                    index = (int)(_elapsed / FrameDuration) % _keyFrames.Length;
                }
                else
                {
                    index = _keyFrames.Length - 1;
                    IsComplete = true;
                }
                CurrentFrameIndex = index;
                OnCompleted?.Invoke();
                return;
            }
            CurrentFrameIndex = index;
        }
    }
}
