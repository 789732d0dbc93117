/*
 * Builds the frames and warning markers for an attack that covers the character's own 2 by 2
 * cells. GetAnimation works in pixels from the character bounds, while CreateWarning takes a cell
 * position and scales it by 20. Both fix their positions when they run, so nothing follows the
 * character afterwards.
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
    class Center4 : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.Center4;

        public AnimationData[] GetAnimation(AnimationData data)
        {
            var lo = new List<AnimationData>();
            // One frame at each of the four 20-pixel cells that start at the character bounds
            // corner, in pixel units.
            var charBounds = data.Character.GetBounds();
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++)
                {
                    var position = new Vector2(charBounds.X + i * 20, charBounds.Y + j * 20);
                    var anim = data.Copy();
                    anim.Pattern = Id;
                    // The position is captured inside the loop, so each frame keeps its own cell
                    // and does not move with the character.
                    anim.Position = () => position;
                    lo.Add(anim);
                }
            return lo.ToArray();
        }
        public AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            var res = new List<AnimationData>();
            // The same 2 by 2 cells as the other Center patterns: rows Y-1 to Y.
            var charBounds = new Rectangle((int)startPos.X, (int)startPos.Y, 2, 2);
            for (int i = 0; i < 2; i++)
                for (int j = -1; j < 1; j++)
                {
                    // Example: start cell (10, 10) gives markers at pixels (200, 180), (200, 200),
                    // (220, 180) and (220, 200); endPos is not used.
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
            // Any call throws, so this pattern has no cell-based animation.
            throw new Exception();
        }
        public AnimationData[] GetAnimation3(AnimationData data, Position targetPos)
        {
            return new AnimationData[0];

        }
    }
}
