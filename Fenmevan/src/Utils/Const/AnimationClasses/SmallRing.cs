/*
 * Builds a ring of animation copies around a character. A 10 by 10 grid of points, spaced 20 units
 * apart, is tested against four centres that form a 2 by 2 block. A point is kept when it is
 * within 96 units of some centre but not within 72 of it. CreateWarning runs the same test in tile
 * units and scales the kept points by 20, so its markers fall on the cells GetAnimation fills.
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

    internal class SmallRing : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.SmallRing;

        /// <summary>
        /// i runs -4..5 and j runs -5..4, which centres the grid on the block of centres at offsets
        /// (0,-20) to (20,0).
        /// </summary>
        public AnimationData[] GetAnimation(AnimationData data)
        {
            var animation = new List<AnimationData>();
            for (int i = -4; i < 6; i ++)
                for (int j = -5; j < 5; j += 1)
                {
                    var pos = data.Character.Position;
                    var p = new Vector2(pos.X + i * 20, pos.Y + j * 20);
                    // The negated conjunction keeps a point if any one centre has it in its 72–96
                    // band. For example, offset (80,-20) is 80 from centre (0,-20), so it is kept,
                    // while the character's own cell is within 72 of every centre and is dropped.
                    if(!((!p.WithinPythagDistance(new Vector2(pos.X, pos.Y - 20), 96) 
                        || p.WithinPythagDistance(new Vector2(pos.X, pos.Y - 20), 72))
                        && (!p.WithinPythagDistance(new Vector2(pos.X + 20, pos.Y - 20), 96)
                        || p.WithinPythagDistance(new Vector2(pos.X + 20, pos.Y - 20), 72))
                        && (!p.WithinPythagDistance(new Vector2(pos.X, pos.Y), 96)
                        || p.WithinPythagDistance(new Vector2(pos.X, pos.Y), 72))
                        && (!p.WithinPythagDistance(new Vector2(pos.X + 20, pos.Y), 96)
                        || p.WithinPythagDistance(new Vector2(pos.X + 20, pos.Y), 72))))
                    {
                        var data1 = data.Copy();
                        // p is declared inside the loop body, so each lambda captures its own
                        // point rather than the last one.
                        data1.Position = () => p;
                        data1.Pattern = Id;
                        // "wave" copies are turned toward the centre of the character's animation
                        // component, with 10 taken off p before atan2 gives the angle in radians.
                        if(data1.Name == "wave")
                        {
                            var ac = data.Character.Entity.Get<AnimationComponent>();
                            // Without that component the method stops early and returns only the
                            // cells collected so far.
                            if (ac is null)
                                return animation.ToArray();
                            var center = ac.GetCenter();
                            var rotation = (float)Math.Atan2(center.Y - p.Y - 10, center.X - p.X - 10);
                            data1.Rotation = () => rotation;
                        }
                        animation.Add(data1);
                    }
                }
            return animation.ToArray();
        }

        public AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            var animations = new List<AnimationData>();
            for (int i = -4; i < 6; i++)
                for (int j = -5; j < 5; j += 1)
                {
                    // These are tile coordinates: offsets of 1 and radii of 4.8 and 3.6 are
                    // GetAnimation's 20, 96 and 72 divided by 20.
                    var pos = new Vector2(startPos.X + i, startPos.Y + j);
                    if (!((!pos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y - 1), 4.8f)
                        || pos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y - 1), 3.6f))
                        && (!pos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y - 1), 4.8f)
                        || pos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y - 1), 3.6f))
                        && (!pos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y), 4.8f)
                        || pos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y), 3.6f))
                        && (!pos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y), 4.8f)
                        || pos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y), 3.6f))))
                    {
                        // Each marker is a new "target" animation at depth 0.5, not a copy of the
                        // caller's data.
                        var ad = new AnimationData("target", 1, 1000)
                        {
                            Depth = 0.5f,
                            Pattern = Id,
                            Position = () => pos * 20
                        };
                        animations.Add(ad);
                    }
                }
            return animations.ToArray();
        }

        public AnimationData[] GetAnimation2(Position startPos, AnimationData animationData)
        {
            throw new Exception();
        }

        public AnimationData[] GetAnimation3(AnimationData data, Position targetPos)
        {
            return Array.Empty<AnimationData>();
        }
    }
}
