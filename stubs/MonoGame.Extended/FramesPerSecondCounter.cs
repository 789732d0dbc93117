// Replacement of MonoGame.Extended written for this project: counts the frames drawn each second.
using System;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended
{
    public class FramesPerSecondCounter
    {
        private static readonly TimeSpan OneSecond = TimeSpan.FromSeconds(1);
        private TimeSpan _elapsed = TimeSpan.Zero;
        private int _frames;

        /// <summary>The frames counted during the last full second.</summary>
        public int FramesPerSecond { get; private set; }

        public void Update(GameTime gameTime)
        {
            _elapsed += gameTime.ElapsedGameTime;
            if (_elapsed < OneSecond)
                return;
            FramesPerSecond = _frames;
            _frames = 0;
            _elapsed -= OneSecond;
        }

        public void Draw(GameTime gameTime)
        {
            _frames++;
        }
    }

    public static class GameTimeExtensions
    {
        public static float GetElapsedSeconds(this GameTime gameTime)
        {
            return (float)gameTime.ElapsedGameTime.TotalSeconds;
        }
    }
}
