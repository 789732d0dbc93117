/*
 * Holds a sprite built from the attack animation sheet for one character. LoadContent must run
 * before Sprite or Character is read, since both stay null until then.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.Animations;
using MonoGame.Extended.Animations.SpriteSheets;


using Fenmevan.Entities.Helpers;
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Components
{
	public class ConditionComponent
	{

		public AnimatedSprite Sprite { get; internal set; }
		public ICharacter Character { get; internal set; }


		

        public void LoadContent(Game game, ICharacter character)
        {
            Character = character;

            SpriteSheetAnimationFactory spriteSheetAnimationFactory = AnimationHelper.LoadAttackAnimations(game);
            Sprite = new AnimatedSprite(spriteSheetAnimationFactory);
        }
    }
}
