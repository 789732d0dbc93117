/*
 * Marks a fixed group of twelve cells relative to a start cell with "target" warnings.
 * GetAnimation returns an empty array and GetAnimation2 throws, so CreateWarning is the only
 * method here that yields animations.
 */
using Microsoft.Xna.Framework;
using Fenmevan.Entities.Components;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class Right8 : IAnimationPattern
    {
        public AnimationPatternId Id
        {
            get { return AnimationPatternId.Right8; }
        }

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            return animations.ToArray();
        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {

            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            // Only Bounds.X and Bounds.Y are read below. The loops use the literals 2 and 4 to
            // cover cells from (X+2, Y-2) to (X+3, Y+1); for start (10, 10) that is x 12-13 and y
            // 8-11.
            Rectangle Bounds = new Rectangle((startPos.X) + 2, (startPos.Y) - 2, 2, 4);


            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    Vector2 pos2 = new Vector2((Bounds.X + i) * 20, (Bounds.Y + j) * 20);

                    Animations.AnimationData animation = new Animations.AnimationData("target", 1, 1000);

                    animation.Depth = .5f;
                    animation.Pattern = this.Id;
                    animation.Position = () => { return pos2; };

                    animations.Add(animation);

                }
            }
            // The second block covers 2 by 2 cells from (X, Y-1) to (X+1, Y), so for start (10,
            // 10) it is x 10-11 and y 9-10. The blocks don't overlap, giving 8 + 4 markers.
            for (int i = 0; i < 2; i++)
            {
                for (int j = -1; j < 1; j++)
                {
                    Vector2 pos2 = new Vector2((startPos.X + i) * 20, (startPos.Y + j) * 20);

                    Animations.AnimationData animation = new Animations.AnimationData("target", 1, 1000);

                    animation.Depth = .5f;
                    animation.Pattern = this.Id;
                    animation.Position = () => { return pos2; };

                    animations.Add(animation);

                }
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
