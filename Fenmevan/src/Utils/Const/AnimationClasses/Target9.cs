/*
 * Places an animation on each cell of a 3 by 3 block, 20 units per cell. GetAnimation centres the
 * block on the character's position. CreateWarning and GetAnimation2 centre it on a tile position
 * scaled by 20, so the warning markers and the later animation cover the same nine cells.
 */
using Microsoft.Xna.Framework;
using Fenmevan.Entities.Components;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    using AnimationData = Animations.AnimationData;

    internal class Target9 : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.Target9;

        public AnimationData[] GetAnimation(AnimationData data)
        {
            var animation = new List<AnimationData>();

            // i and j each run -1..1, which gives nine offsets, the centre cell included.
            for (int i = -1; i < 2; i ++)
                for (int j = -1; j < 2; j += 1)
                {
                    var position = data.Character.GetPosition();
                    position = new Vector2(position.X + i * 20, position.Y + j * 20);
                    var data1 = data.Copy();
                    // position is declared in the loop body, so each lambda keeps its own cell.
                    data1.Position = () => position;
                    data1.Pattern = Id;
                    animation.Add(data1);
                }
            return animation.ToArray();
        }

        public AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            var animations = new List<AnimationData>();
            for (int i = -1; i < 2; i++)
                for (int j = -1; j < 2; j += 1)
                {
                    var pos = new Vector2(startPos.X + i, startPos.Y + j);
                    // The markers are new "target" animations at depth 0.5, and the lambda scales
                    // the tile point by 20 when it is read.
                    var ad = new AnimationData("target", 1, 1000)
                    {
                        Depth = 0.5f,
                        Pattern = Id,
                        Position = () => pos * 20
                    };
                    animations.Add(ad);
                }
            return animations.ToArray();
        }

        public AnimationData[] GetAnimation2(Position startPos, AnimationData animationData)
        {
            var animations = new List<AnimationData>();
            for (int i = -1; i < 2; i++)
                for (int j = -1; j < 2; j += 1)
                {
                    // The tile offset is added before scaling, which gives the same cells as
                    // CreateWarning's pos * 20, here with copies of the caller's animation.
                    var pos = new Vector2((startPos.X + i) * 20, (startPos.Y + j) * 20);
                    var ad = animationData.Copy();
                    ad.Position = () => pos;
                    ad.Pattern = Id;
                    animations.Add(ad);
                }
            return animations.ToArray();
        }

        public AnimationData[] GetAnimation3(AnimationData data, Position targetPos)
        {
            return Array.Empty<AnimationData>();
        }
    }
}
