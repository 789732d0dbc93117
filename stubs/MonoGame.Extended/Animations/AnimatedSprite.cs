// Replacement of MonoGame.Extended written for this project: a sprite that plays the animations
// of a sprite sheet.
using System;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Animations.SpriteSheets;
using MonoGame.Extended.Sprites;

namespace MonoGame.Extended.Animations
{
    public class AnimatedSprite : Sprite
    {
        private readonly SpriteSheetAnimationFactory _animationFactory;
        private SpriteSheetAnimation _currentAnimation;

        public AnimatedSprite(SpriteSheetAnimationFactory animationFactory)
            : base(animationFactory.Frames[0])
        {
            _animationFactory = animationFactory;
        }

        /// <summary>
        /// Plays the named animation. While that animation is already running it goes on
        /// undisturbed; it starts over only once it has completed or another was playing. A name
        /// the sheet lacks stops the sprite on its current frame and gives null.
        /// </summary>
        public SpriteSheetAnimation Play(string name, Action onCompleted = null)
        {
            if (_currentAnimation == null || _currentAnimation.IsComplete || _currentAnimation.Name != name)
            {
                _currentAnimation = _animationFactory.Create(name);
                if (_currentAnimation != null)
                {
                    _currentAnimation.OnCompleted = onCompleted;
                    TextureRegion = _currentAnimation.CurrentFrame;
                }
            }
            return _currentAnimation;
        }

        /// <summary>Advances the animation and shows its current frame.</summary>
        public void Update(GameTime gameTime)
        {
            if (_currentAnimation == null)
                return;
            _currentAnimation.Update(gameTime);
            TextureRegion = _currentAnimation.CurrentFrame;
        }
    }
}
