/*
 * Draws a line of "roots" animations from a start cell to an end cell in CreateWarning, one per
 * cell returned by Extensions.LineBresnham, each converted to pixels by multiplying by 20.
 * GetAnimation returns an empty array and GetAnimation2 throws.
 */
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class RunningLine : IAnimationPattern
    {
        public AnimationPatternId Id
        {
            get { return AnimationPatternId.RunningLine; }
        }

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();
            return animations.ToArray();
        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            // Animations are appended in the order of the returned list, so the output keeps the
            // line's cell order.
            List<Position> line = Extensions.LineBresnham(startPos.X, startPos.Y, endPos.X, endPos.Y);
            for (int i = 0; i < line.Count; i++)
            {
                Animations.AnimationData animation = new Animations.AnimationData("roots", 1, 350, 1).Copy();


                // pos2 is computed per cell before the closure captures it; for example, cell (3,
                // 7) is drawn at (60, 140).
                Vector2 pos2 = new Vector2(line[i].X * 20, line[i].Y * 20);
                animation.Position = () => { return pos2; };

                animation.Depth = .5f;
                animation.Pattern = this.Id;
                animations.Add(animation);
            }

            return animations.ToArray();
        }

        public Animations.AnimationData[] GetAnimation2(Position startPos, Animations.AnimationData animationData)
        {
            throw new Exception();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            return new Animations.AnimationData[0];
        }
    }
}
