/*
 * Builds a disk of animations about 9 tiles across. GetAnimation centers it on the character's
 * position, and GetAnimation2 centers it on startPos converted to pixels. Each point within 92
 * pixels becomes a copy of the given data. Copies named "arrow-rain" in GetAnimation2 get a random
 * start delay. CreateWarning throws for this pattern.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class MobCircle9x9 : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.MobCircle9x9;

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            var list = new List<Animations.AnimationData>();
            for (var x = -4; x < 6; x++)
            {
                for (var y = -4; y < 6; y++)
                {
                    var charPos = data.Character.Position;
                    var position = new Vector2(charPos.X + x * 20, charPos.Y + y * 20);
                    // The radius is 4*20+12 = 92 pixels. Example: offset (80,40) is about 89 away
                    // and is kept, while (80,60) is 100 away and is dropped. Offset (100,0) fails,
                    // so the 5 column and row never pass.
                    if (position.WithinPythagDistance(new Vector2(charPos.X, charPos.Y), 4 * 20 + 12))
                    {
                        var animClone = data.Copy();
                        animClone.Pattern = Id;
                        animClone.Position = () => position;
                        list.Add(animClone);
                    }
                }
            }

            return list.ToArray();
        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            throw new NotSupportedException();
        }

        public Animations.AnimationData[] GetAnimation2(Position startPos, Animations.AnimationData animationData)
        {
            var list = new List<Animations.AnimationData>();
            var rng = new Random();
            for (var x = -4; x < 6; x++)
            {
                for (var y = -4; y < 6; y++)
                {
                    var position = new Vector2((startPos.X * 20) + x * 20, (startPos.Y * 20) + y * 20);
                    if (position.WithinPythagDistance(new Vector2(startPos.X * 20, startPos.Y * 20), 4 * 20 + 12))
                    {
                        var animClone = animationData.Copy();
                        animClone.Position = () => position;
                        animClone.Pattern = Id;
                        if (animClone.Name == "arrow-rain")
                            animClone.StartDelay = rng.Next(0, 500);
                        list.Add(animClone);
                    }
                }
            }

            return list.ToArray();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            return new Animations.AnimationData[] { };
        }
    }
}
