/*
 * Places one unrotated animation at a character's position, at depth 0.4, with an extra adjustment
 * for characters 40 wide. CreateWarning puts a "target" at a cell and GetAnimation2 places a copy
 * at a cell, each multiplying the cell by 20.
 */
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class SingleStill : IAnimationPattern
    {
        public AnimationPatternId Id
        {
            get { return AnimationPatternId.SingleStill; }
        }

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Animations.AnimationData animation = data.Copy();

            animation.Pattern = this.Id;

            animation.Depth = .4f;

            // For a 40-wide character, the offset aligns the animation's right edge with x 40 and
            // its bottom edge with y 20; AnimationSize (30, 10) gives (10, 10). Other character
            // sizes keep the offset copied from data.
            if(data.Character.GetSize().X == 40)
            {
                animation.PositionOffset = new Vector2(40 - animation.AnimationSize.X, 20 - animation.AnimationSize.Y);

                // A 20 by 20 animation is moved a further half its size up and left, so (20, 0)
                // becomes (10, -10).
                if(animation.AnimationSize.X == 20 && animation.AnimationSize.Y == 20)
                animation.PositionOffset = new Vector2(animation.PositionOffset.X - animation.AnimationSize.X / 2, animation.PositionOffset.Y - animation.AnimationSize.Y / 2);

                

            }
            animation.Rotation = () => 0;
            // Character.Position is read on every call, so the animation moves with the character
            // while its rotation stays pinned at 0.
            animation.Position = () => data.Character.Position + animation.PositionOffset;



            animations.Add(animation);

            return animations.ToArray();
        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Animations.AnimationData animation = new Animations.AnimationData("target", 1, 1000);

            

            animation.Position = () => new Vector2(startPos.X * 20, startPos.Y * 20);
            

            animation.Depth = .5f;
            animation.Pattern = this.Id;
            animations.Add(animation);
            return animations.ToArray();
        }

        public Animations.AnimationData[] GetAnimation2(Position position, Animations.AnimationData data)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Animations.AnimationData animation = data.Copy();

            animation.Pattern = this.Id;

            animation.Position = () => new Vector2(position.X * 20, position.Y * 20);
            animations.Add(animation);

            return animations.ToArray();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            return new Animations.AnimationData[0];
        }
    }
}
