/*
 * Builds a medium filled circle, 4 tiles in radius, around a 2x2 block of centers. The block's
 * lower-left corner is the character's position, or startPos for warnings. GetAnimation copies the
 * given data once for each pixel grid point inside any of the four circles. Copies named
 * "earthquake" get depth 0.5. CreateWarning does the same in tile units with new "target" markers
 * and scales them to pixels when read.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Fenmevan.Entities.Components;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class MediumCircle : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.MediumCircle;

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            var list = new List<Animations.AnimationData>();
            // x runs from -3 to 4 and y from -4 to 3. This skew matches the centers at X/X+20 and
            // Y-20/Y. Example: offset (4,0) is 60 pixels from (X+20, Y) and is kept. Offset
            // (-3,-4) is about 94 pixels from (X, Y-20) and is dropped.
            for (var x = -3; x < 5; x++)
            {
                for (var y = -4; y < 4; y++)
                {
                    var charPos = data.Character.Position;
                    var pos = new Vector2(charPos.X + x * 20, charPos.Y + y * 20);
                    if (pos.WithinPythagDistance(new Vector2(charPos.X, charPos.Y - 20), 4 * 20)
                        || pos.WithinPythagDistance(new Vector2(charPos.X + 20, charPos.Y - 20), 4 * 20)
                        || pos.WithinPythagDistance(new Vector2(charPos.X, charPos.Y), 4 * 20)
                        || pos.WithinPythagDistance(new Vector2(charPos.X + 20, charPos.Y), 4 * 20))
                    {
                        var animClone = data.Copy();
                        if (animClone.Name == "earthquake")
                            animClone.Depth = 0.5F;
                        // pos is declared inside the loop, so each lambda keeps its own grid
                        // point.
                        animClone.Position = () => pos;
                        animClone.Pattern = Id;
                        list.Add(animClone);
                    }
                }
            }

            return list.ToArray();
        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            var list = new List<Animations.AnimationData>();
            for (var x = -3; x < 5; x++)
            {
                for (var y = -4; y < 4; y++)
                {
                    // In tile units, so the radius is 4 rather than 80. The final value is
                    // multiplied by 20 only when the Position lambda runs.
                    var pos = new Vector2(startPos.X + x, startPos.Y + y);
                    if (pos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y - 1), 4)
                        || pos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y - 1), 4)
                        || pos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y), 4)
                        || pos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y), 4))
                    {
                        var animData = new Animations.AnimationData("target", 1, 1000, 1f);
                        animData.Depth = 0.5f;
                        animData.Pattern = Id;
                        animData.Position = () => pos * 20;
                        list.Add(animData);
                    }
                }
            }

            return list.ToArray();
        }

        public Animations.AnimationData[] GetAnimation2(Position startPos, Animations.AnimationData animationData)
        {
            throw new Exception();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            return new Animations.AnimationData[] { };
        }
    }
}
