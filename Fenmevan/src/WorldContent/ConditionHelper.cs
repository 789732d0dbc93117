using Microsoft.Xna.Framework;
using Fenmevan.Entities;
using Fenmevan.Network;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.Utils.Const.AnimationClasses;

namespace Fenmevan.WorldContent
{
    public static class ConditionHelper
    {
        /// <summary>
        /// Reads SP_APPLY_CONDITION (int handle, short condition id, int duration in ms) and builds
        /// the condition's icon over that character for the duration. Null when the character is
        /// not in view or the condition has no icon.
        /// </summary>
        public static IInteresting CreateAnimation(Packet packet, Game game, EntityRenderer entityRenderer)
        {
            var handle = packet.GetInt();
            var conditionId = packet.GetShort();
            var duration = packet.GetInt();
            var character = entityRenderer.GetCharacter(handle);
            var icon = ConditionIds.GetIcon(conditionId);
            if (character == null || string.IsNullOrEmpty(icon))
                return null;
            // A held one-frame animation of the icon, a tile above the character, following it.
            var data = new Animations.AnimationData(icon, duration) { Character = character, PositionOffset = new Vector2(0, -20) };
            var animation = new SpriteAnimation(WorldObject.GetHandle(), new SingleFollow().GetAnimation(data)[0], game);
            animation.EntityType = EntityType.Condition;
            return animation;
        }
    }
}
