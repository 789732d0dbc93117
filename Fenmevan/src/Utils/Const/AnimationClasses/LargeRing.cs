/*
 * Builds a hollow ring of animations around a character or a warning tile. A point is kept when it
 * lies within 7 tiles of one of four centers but not within 6 tiles of that same center. The
 * centers form a 2x2 block whose lower-left is the character's position, or startPos for warnings.
 * GetAnimation works in pixels with copies of the given data. CreateWarning works in tiles with
 * new "target" markers and scales them by 20 when read. Copies named "wave" are also turned to
 * face the character's animation center.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Fenmevan.Entities.Components;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class LargeRing : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.LargeRing;

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            var list = new List<Animations.AnimationData>();
            for (var x = -6; x < 8; x++)
            {
                for (var y = -7; y < 7; y++)
                {
                    var charPos = data.Character.Position;
                    var pos = new Vector2(charPos.X + x * 20, charPos.Y + y * 20);
                    // C# binds && tighter than ||, so each outer/inner pair is tested against the
                    // same center before the results are joined. Example: offset (60,-140) is
                    // about 134 pixels from (X, Y-20), inside 140 and outside 120, so it is kept.
                    // Offset (0,0) lies within 120 of every center and is dropped.
                    if (pos.WithinPythagDistance(new Vector2(charPos.X, charPos.Y - 20), 7 * 20) &&
                        !pos.WithinPythagDistance(new Vector2(charPos.X, charPos.Y - 20), 6 * 20)
                        || pos.WithinPythagDistance(new Vector2(charPos.X + 20, charPos.Y - 20), 7 * 20) &&
                        !pos.WithinPythagDistance(new Vector2(charPos.X + 20, charPos.Y - 20), 6 * 20)
                        || pos.WithinPythagDistance(new Vector2(charPos.X, charPos.Y), 7 * 20) &&
                        !pos.WithinPythagDistance(new Vector2(charPos.X, charPos.Y), 6 * 20)
                        || pos.WithinPythagDistance(new Vector2(charPos.X + 20, charPos.Y), 7 * 20) &&
                        !pos.WithinPythagDistance(new Vector2(charPos.X + 20, charPos.Y), 6 * 20
                    ))
                    {
                        var animClone = data.Copy();
                        animClone.Position = () => pos;
                        if (animClone.Name == "wave")
                        {
                            // The component is fetched again for each kept tile. If it is null,
                            // the method returns only the tiles gathered so far, which ends the
                            // loops early.
                            var comp = data.Character.Entity.Get<AnimationComponent>();
                            if (comp == null)
                                return list.ToArray();
                            var cent = comp.GetCenter();
                            // Measures the angle from the tile's center (pos plus 10 pixels each
                            // way) to the component's center. The value is fixed once here, so the
                            // rotation does not follow later movement.
                            var rot = (float)Math.Atan2(cent.Y - pos.Y - 10, cent.X - pos.X - 10);
                            animClone.Rotation = () => rot;
                        }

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
            for (var x = -6; x < 8; x++)
            {
                for (var y = -7; y < 7; y++)
                {
                    var pos = new Vector2(startPos.X + x, startPos.Y + y);
                    // Uses the same paired ring test as GetAnimation, but in tile units with radii
                    // 7 and 6. The final positions are multiplied by 20 only when read.
                    if (pos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y - 1), 7) &&
                        !pos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y - 1), 6)
                        || pos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y - 1), 7) &&
                        !pos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y - 1), 6)
                        || pos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y), 7) &&
                        !pos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y), 6)
                        || pos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y), 7) &&
                        !pos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y), 6))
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
            throw new NotSupportedException();
        }
    }
}
