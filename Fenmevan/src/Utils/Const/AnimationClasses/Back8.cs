/*
 * Produces the Back8 pattern: a warning made of two target blocks, and an effect built as a 6x6
 * block of copies around the character. Tile positions are captured once, so neither set moves
 * after creation. CreateWarning works in grid cells scaled by 20, while GetAnimation offsets from
 * the character's bounds in steps of 20.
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
    public class Back8 : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.Back8;

        public AnimationData[] GetAnimation(AnimationData data)
        {
            var lo = new List<AnimationData>();
            var charBounds = data.Character.GetBounds();
            // Same layout as Around36: offsets from -2 to 3 on each axis give 36 tiles.
            for (int i = -2; i < 4; i++)
                for (int j = -2; j < 4; j++)
                {
                    // Not relative to the character, so we can insert 'last-known' position information
                    var topLeft = new Vector2(charBounds.X + i * 20, charBounds.Y + j * 20);
                    var anim = data.Copy();
                    anim.Rotation = () => 0;
                    anim.Position = () => topLeft;
                    anim.Pattern = Id;
                    lo.Add(anim);
                }
            return lo.ToArray();
        }
        public AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            var res = new List<AnimationData>();

            // A 4x2 block starting one cell left of and three cells above startPos; for startPos
            // (10,10) it covers cells x 9 to 12 and y 7 to 8.
            var charBounds = new Rectangle((int)startPos.X - 1, (int)startPos.Y - 3, 4, 2);
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 2; j++)
                {
                    var position = new Vector2((charBounds.X + i) * 20, (charBounds.Y + j) * 20);
                    var data = new AnimationData("target", 1, 1000);
                    data.Depth = 0.5f;
                    data.Position = () => position;
                    data.Pattern = Id;
                    res.Add(data);
                }
            // Then a 2x2 block on startPos and the row above it, which is cells x 10 to 11 and y 9
            // to 10 in the same example, for 12 warning tiles in all.
            for (int i = 0; i < 2; i++)
                for (int j = -1; j < 1; j++)
                {
                    var position = new Vector2((startPos.X + i) * 20, (startPos.Y + j) * 20);
                    var data = new AnimationData("target", 1, 1000);
                    data.Depth = 0.5f;
                    data.Position = () => position;
                    data.Pattern = Id;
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
