/*
 * Describes an attack whose only visuals are warning markers: a strip of cells below the character
 * and the character's own cells. GetAnimation and GetAnimation3 both yield no frames, while
 * GetAnimation2 throws.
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
    class Forward8 : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.Forward8;

        public AnimationData[] GetAnimation(AnimationData data)
        {
            var lo = new List<AnimationData>();
            // Always returns no frames, so this pattern shows only its warning.
            return lo.ToArray();
        }
        public AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            var res = new List<AnimationData>();
            // Example: a start cell of (10, 10) gives a 4 by 2 strip covering columns 9 to 12 and
            // rows 11 to 12, below the character.
            var charBounds = new Rectangle((int)startPos.X - 1, (int)startPos.Y + 1, 4, 2);
            // Eight markers from this strip plus four from the loop below make twelve in all;
            // endPos is never read.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 2; j++)
                {
                    // Cell coordinates are scaled by 20 to pixels, so column 9, row 11 lands at
                    // (180, 220).
                    var position = new Vector2((charBounds.X + i) * 20, (charBounds.Y + j) * 20);
                    var data = new AnimationData("target", 1, 1000);
                    data.Depth = 0.5f;
                    data.Pattern = Id;
                    // The position is fixed when the warning is made, so it does not follow the
                    // character if it moves.
                    data.Position = () => position;
                    res.Add(data);
                }
            // Also marks the character's own 2 by 2 cells, the same ones Back8 marks.
            for (int i = 0; i < 2; i++)
                for (int j = -1; j < 1; j++)
                {
                    var position = new Vector2((startPos.X + i) * 20, (startPos.Y + j) * 20);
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
            // Any call throws, so the cell-based animation cannot be used with this pattern.
            throw new Exception();
        }
        public AnimationData[] GetAnimation3(AnimationData data, Position targetPos)
        {
            return new AnimationData[0];
        }
    }
}
