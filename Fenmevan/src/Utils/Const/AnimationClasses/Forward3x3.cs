/*
 * Strikes a 3x3 block two cells ahead of the character in the direction it faces, with tiles
 * starting in waves that move away from the character. CreateWarning marks a fixed 3x3 block one
 * to three cells below startPos, whatever the facing. Positions are fixed at creation.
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
    class Forward3x3 : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.Forward3x3;

        public AnimationData[] GetAnimation(AnimationData data)
        {
            var lo = new List<AnimationData>();
            var charBounds = data.Character.GetBounds();

            var direction = data.Character.Direction.ToPoint();
            int dX = direction.X;
            int dY = direction.Y;
            int d = 100; // Delay between waves

            for (int i = -1; i < 2; i++)
                for (int j = -1; j < 2; j++)
                {
                    var anim = data.Copy();
                    // The centre lands two cells, 40 units, ahead along the direction; facing
                    // (1,0) shifts the block 40 to the right.
                    int x = charBounds.X + i * 20 + direction.X * 2 * 20;
                    int y = charBounds.Y + j * 20 + direction.Y * 2 * 20;
                    var position = new Vector2(x, y);
                    anim.Position = () => position;
                    anim.Pattern = Id;
                    // For vertical facing the delay grows by row, otherwise by column; facing down
                    // (0,1) gives rows j=-1, 0 and 1 delays of 0, 100 and 200, so the row nearest
                    // the character starts first.
                    if (dX == 0)
                    {
                        anim.StartDelay = Math.Abs(dY + j) * d;
                    }
                    else
                    {
                        anim.StartDelay = Math.Abs(i + dX) * d;
                    }
                    lo.Add(anim);
                }
            return lo.ToArray();
        }
        public AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            var res = new List<AnimationData>();
            // For startPos (10,10) this covers cells x 9 to 11 and y 11 to 13.
            var charBounds = new Rectangle((int)startPos.X - 1, (int)startPos.Y + 1, 3, 3);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++){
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
            throw new Exception();
        }
        public AnimationData[] GetAnimation3(AnimationData data, Position targetPos)
        {
            return new AnimationData[0];
        }
    }
}
