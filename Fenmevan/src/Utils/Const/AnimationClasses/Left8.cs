/*
 * Lays out warning markers for an L-like area of twelve tiles around startPos. GetAnimation always
 * returns an empty array. CreateWarning adds a 2-wide, 4-tall block to the left of startPos, then
 * a 2x2 block at startPos and the tile above it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class Left8 : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.Left8;

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            var list = new List<Animations.AnimationData>();
            return list.ToArray();
        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            var list = new List<Animations.AnimationData>();
            // Example with startPos (10,10): the rectangle covers columns 8-9 and rows 8-11. That
            // gives markers at pixel x 160 and 180, and pixel y 160 to 220.
            var rect = new Rectangle(startPos.X - 2, startPos.Y - 2, 2, 4);
            for (var x = 0; x < 2; x++)
            {
                for (var y = 0; y < 4; y++)
                {
                    // Unlike the circle patterns, the position is scaled to pixels here, before
                    // the lambda captures it.
                    var pos = new Vector2((rect.X + x) * 20, (rect.Y + y) * 20);
                    var animData = new Animations.AnimationData("target", 1, 1000, 1f);
                    animData.Depth = 0.5f;
                    animData.Pattern = Id;
                    animData.Position = () => pos;
                    list.Add(animData);
                }
            }

            for (var x = 0; x < 2; x++)
            {
                // y runs from -1 to 0, so with startPos (10,10) this adds columns 10-11 and rows
                // 9-10. None of these overlap the first block.
                for (var y = -1; y < 1; y++)
                {
                    var pos = new Vector2((startPos.X + x) * 20, (startPos.Y + y) * 20);
                    var animData = new Animations.AnimationData("target", 1, 1000, 1f);
                    animData.Depth = 0.5f;
                    animData.Pattern = Id;
                    animData.Position = () => pos;
                    list.Add(animData);
                }
            }

            return list.ToArray();
        }

        public Animations.AnimationData[] GetAnimation2(Position startPos, Animations.AnimationData animationData)
        {
            throw new System.Exception();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            return new Animations.AnimationData[] { };
        }
    }
}
