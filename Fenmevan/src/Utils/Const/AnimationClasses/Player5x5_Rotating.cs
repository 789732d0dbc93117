/*
 * Builds one rotating animation anchored on a character. GetAnimation copies the given data, pins
 * it to the character's center as measured at call time, and marks it to move and rotate with a
 * fixed (20, 0) offset at depth 0.5. CreateWarning and GetAnimation2 throw, and GetAnimation3
 * returns an empty array.
 */
using Microsoft.Xna.Framework;
using Fenmevan.Entities.Components;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class Player5x5_Rotating : IAnimationPattern
    {
        public AnimationPatternId Id
        {
            get { return AnimationPatternId.Player5x5_Rotating; }
        }

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Animations.AnimationData animation = data.Copy();
            Rectangle cBounds = data.Character.GetBounds();
            // The center is computed once and captured, so the anchor stays where the character
            // was when the method ran. Width and Height are ints, so the halves truncate: a width
            // of 25 at X 100 gives 112.
            Vector2 startPos = new Vector2(data.Character.Position.X + cBounds.Width / 2, data.Character.Position.Y + cBounds.Height / 2);

            animation.Position = () => startPos;

            animation.Pattern = this.Id;
            animation.Rotation = () => 0;

            animation.PositionOffset = new Vector2(20, 0);


            animation.DoesMove = true;
            animation.DoesRotate = true;
            animation.Depth = 0.5f;

            animations.Add(animation);

            return animations.ToArray();
        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            throw new NotSupportedException();
        }

        public Animations.AnimationData[] GetAnimation2(Position startPos, Animations.AnimationData animationData)
        {
            throw new Exception();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            return new Animations.AnimationData[0];
        }
    }
}
