/*
 * Fills a small disc of cells around a 2 by 2 footprint. GetAnimation scans a 6 by 6 block of
 * pixel offsets around the character and copies the given data onto each cell within 40 pixels of
 * any of four footprint points. "wave" copies are turned toward the character's AnimationComponent
 * center. CreateWarning runs the same scan in cell units with radius 2 and places "target" markers
 * scaled by 20.
 */
using Microsoft.Xna.Framework;
using Fenmevan.Entities.Components;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class SmallCircle : IAnimationPattern
    {
        public AnimationPatternId Id
        {
            get { return AnimationPatternId.SmallCircle; }
        }

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {

            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();



            // i runs from -2 to 3 and j from -3 to 2, giving 36 candidates. The four test points
            // are the character position, one cell right, one cell up and one cell up-right. For
            // example, offset (-40, -60) is about 56.6 from its nearest point (x, y-20), so it is
            // skipped.
            for (int i = -2; i < 4; i++)
            {
                for (int j = -3; j < 3; j++)
                {
                    Vector2 oldPos = data.Character.Position;
                    Vector2 newPos = new Vector2(oldPos.X + i * 20, oldPos.Y + j * 20);

                    if (newPos.WithinPythagDistance(new Vector2(oldPos.X, oldPos.Y - 20), 40) ||
                        newPos.WithinPythagDistance(new Vector2(oldPos.X + 20, oldPos.Y - 20), 40) ||
                        newPos.WithinPythagDistance(new Vector2(oldPos.X, oldPos.Y), 40) ||
                        newPos.WithinPythagDistance(new Vector2(oldPos.X + 20, oldPos.Y), 40))
                    {
                        Animations.AnimationData animation = data.Copy();
                        animation.Position = () => newPos;
                        animation.Pattern = this.Id;

                        if(animation.Name == "wave")
                        {
                            // If the character has no AnimationComponent, the method returns at
                            // once with only the cells collected so far, dropping the rest of the
                            // scan.
                            AnimationComponent aEntity = data.Character.Entity.Get<AnimationComponent>();
                            if (aEntity == null)
                                return animations.ToArray();

                            Vector2 nextPosC = aEntity.GetCenter();

                            
                            // This is the angle from the cell, shifted by 10 in both axes, to the
                            // component center. It is computed once per cell and captured.
                            float rotation = (float)Math.Atan2(nextPosC.Y - newPos.Y - 10, nextPosC.X - newPos.X - 10);

                            animation.Rotation = () => rotation;
                        }

                        animations.Add(animation);
                    }
                }
            }

            return animations.ToArray();
        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {

            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            for (int i = -2; i < 4; i++)
            {
                for (int j = -3; j < 3; j++)
                {
                    // This scan is in cell units; a radius of 2 cells matches GetAnimation's 40
                    // pixels.
                    Vector2 newPos = new Vector2(startPos.X + i, startPos.Y + j);

                    if (newPos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y - 1), 2) ||
                        newPos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y - 1), 2) ||
                        newPos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y), 2) ||
                        newPos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y), 2))
                    {
                        Animations.AnimationData animation = new Animations.AnimationData("target", 1, 1000);

                        animation.Depth = .5f;
                        animation.Pattern = this.Id;
                        // newPos is declared per iteration and multiplied by 20 into pixels on
                        // each read.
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
