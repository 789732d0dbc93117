/*
 * Builds a single frame above the character for the attack, and the same four cell markers as
 * Center4 for its warning. GetAnimation reads the character's position when it runs and then keeps
 * that spot. CreateWarning works from a cell position scaled by 20.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using static Fenmevan.Utils.Const.Animations;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class Center6 : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.Center6;

        public AnimationData[] GetAnimation(AnimationData data)
        {
            var lo = new List<AnimationData>();
            // Only one frame is returned, unlike the patterns that place one frame per cell.
            var anim = data.Copy();
            // This is placed the same way as Center1_6, two cells above the character position and
            // fixed at creation time.
            var pos = new Vector2(data.Character.Position.X, data.Character.Position.Y - 40);
            anim.Position = () => pos;
            anim.Pattern = Id;
            lo.Add(anim);
            return lo.ToArray();
        }
        public AnimationData[] CreateWarning(Position startPos, Position endPos)
        {

            var res = new List<AnimationData>();
            // Marks the same 2 by 2 cells as Center4.
            var charBounds = new Rectangle((int)startPos.X, (int)startPos.Y, 2, 2);
            for (int i = 0; i < 2; i++)
                for (int j = -1; j < 1; j++)
                {
                    // Cell coordinates are scaled by 20 here, so startPos (10, 10) gives pixels
                    // (200, 180) through (220, 200); endPos plays no part.
                    var position = new Vector2((charBounds.X + i) * 20, (charBounds.Y + j) * 20);
                    var data = new AnimationData("target", 1, 1000);
                    data.Depth = 0.5f;
                    data.Pattern = Id;
                    data.Position = () => position;
                    res.Add(data);
                }
            return res.ToArray();

        }
        public AnimationData[] GetAnimation2(Position startPos, AnimationData animationData)
        {
            // Any call throws for this pattern.
            throw new Exception();
        }
        public AnimationData[] GetAnimation3(AnimationData data, Position targetPos)
        {
            // Returns an empty array, so there are no target-based frames.
            return new AnimationData[0];
        }
    }
}
