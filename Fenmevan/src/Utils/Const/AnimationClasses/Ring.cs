/*
 * Lays animations on a ring around a 2 by 2 footprint. Both methods scan the same 12 by 12 offsets
 * and keep cells near any of four corner points of the footprint but outside an inner area.
 * GetAnimation works in pixels on copies of the given data and skips the character's own bounds.
 * CreateWarning works in cells with "target" markers and scales each kept cell by 20 only when its
 * position is read.
 */
using Microsoft.Xna.Framework;
using Fenmevan.Entities.Components;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class Ring : IAnimationPattern
    {
        public AnimationPatternId Id
        {
            get { return AnimationPatternId.Ring; }
        }

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Rectangle bounds = data.Character.GetBounds();

            // There are 144 candidates, with i from -5 to 6 and j from -6 to 5. The offsets are in
            // pixels, 20 per cell.
            for (int i = -5; i < 7; i++)
            {
                for (int j = -6; j < 6; j++)
                {
                    Vector2 oldPos = data.Character.Position;
                    Vector2 newPos = new Vector2(oldPos.X + i * 20, oldPos.Y + j * 20);

                    // The four centers are the character position, one cell right, one cell up and
                    // one cell up-right. The kept area is therefore the union of four discs of
                    // radius 120, which is six cells. Cells inside the character's bounds are
                    // excluded, which leaves the hole.
                    if ((newPos.WithinPythagDistance(new Vector2(oldPos.X, oldPos.Y - 20), 120) ||
                        newPos.WithinPythagDistance(new Vector2(oldPos.X + 20, oldPos.Y - 20), 120) ||
                        newPos.WithinPythagDistance(new Vector2(oldPos.X, oldPos.Y), 120) ||
                        newPos.WithinPythagDistance(new Vector2(oldPos.X + 20, oldPos.Y), 120)) &&
                        !bounds.Contains(newPos))
                    {
                        Animations.AnimationData animation = data.Copy();

                        animation.Pattern = this.Id;
                        animation.Position = () => newPos;

                        animations.Add(animation);
                    }
                }
            }

            return animations.ToArray();

        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {

            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            // This is the inner exclusion area in cells. Rectangle.Contains excludes the right and
            // bottom edges, so it spans x from X-1 to X+2 and y from Y-2 to Y+1. For start (10,
            // 10), the cell (10, 10) itself falls inside and gets no marker.
            Rectangle Bounds = new Rectangle((startPos.X) - 1, (startPos.Y) - 2, 4, 4);


            for (int i = -5; i < 7; i++)
            {
                for (int j = -6; j < 6; j++)
                {
                    Vector2 newPos = new Vector2(startPos.X + i, startPos.Y + j);

                    // A radius of 6 cells matches the 120 pixels used in GetAnimation.
                    if ((newPos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y - 1), 6) ||
                        newPos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y - 1), 6)||
                        newPos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y), 6) ||
                        newPos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y), 6)) &&
                        !Bounds.Contains(newPos.X, newPos.Y))
                    {
                        Animations.AnimationData animation = new Animations.AnimationData("target", 1, 1000);

                        animation.Depth = .5f;
                        animation.Pattern = this.Id;
                        // newPos is declared per iteration, so each closure keeps its own cell; it
                        // is scaled to pixels by 20 on every read.
                        animation.Position = () => { return (Vector2)newPos * 20; };

                        animations.Add(animation);
                    }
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
