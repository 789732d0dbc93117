/*
 * Builds one-element arrays of animation data whose Position is a closure, so it is worked out
 * each time it is read rather than fixed when built. GetAnimation ties the copy to a living
 * character, GetAnimation2 pins it to a tile, and CreateWarning places a "target" marker on the
 * start tile. GetAnimation3 yields nothing.
 */
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    /// <summary>
    /// Follows the character's X from GetPosition but takes Y from Position, keeping the vertical
    /// line separate from GetPosition's.
    /// </summary>
    class SingleFollowYLock : IAnimationPattern
    {
        public AnimationPatternId Id
        {
            get { return AnimationPatternId.SingleFollowYLock; }
        }

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Animations.AnimationData anim = data.Copy();
            anim.Pattern = this.Id;

            // Dead characters send the effect to float.MaxValue, off screen.
            anim.Position = () => data.Character.IsAlive ? new Vector2(data.Character.GetPosition().X + anim.PositionOffset.X , data.Character.Position.Y + anim.PositionOffset.Y) : new Vector2(float.MaxValue);

            animations.Add(anim);

            return animations.ToArray();
        }

        public Animations.AnimationData[] GetAnimation2(Position position, Animations.AnimationData data)
        {

            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Animations.AnimationData anim = data.Copy();
            anim.Pattern = this.Id;
            // Tile to pixel plus offset: tile (2, 5) with offset (3, 0) gives (43, 100).
            anim.Position = () => new Vector2(position.X * 20 + anim.PositionOffset.X, position.Y * 20 + anim.PositionOffset.Y);
            animations.Add(anim);

            return animations.ToArray();

        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Animations.AnimationData animation = new Animations.AnimationData("target", 1, 1000);

            // Only startPos sets the marker, so tile (1, 2) draws at (20, 40).
            animation.Position = () => new Vector2(startPos.X * 20, startPos.Y * 20);

            animation.Depth = .5f;
            animation.Pattern = this.Id;
            animations.Add(animation);
            return animations.ToArray();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            // Returns an empty array, not null, so callers can loop over it without a check.
            return new Animations.AnimationData[0];
        }
    }
}
