/*
 * Builds the tile layout for a large filled circle. GetAnimation copies the given animation once
 * for each 20-pixel grid point within 120 pixels of any corner of a 20x20 square at the
 * character's bounds origin, so the shape is four overlapping disks joined together. CreateWarning
 * draws the same disk in tile units around startPos and the tile above it. It uses new "target"
 * markers whose tile positions are turned into pixels when read.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class LargeCircle : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.LargeCircle;

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            var list = new List<Animations.AnimationData>();
            var bounds = data.Character.GetBounds(true);
            // Offsets run from -5 to 6 tiles, which covers the 120-pixel radius plus the 20-pixel
            // spread of the centers. Example: offset (6,0) is 100 pixels from (X+20, Y) and is
            // kept. Offset (-5,-5) is about 141 pixels from (X, Y), the nearest center, and is
            // dropped.
            for (var x = -5; x < 7; x++)
            {
                for (var y = -5; y < 7; y++)
                {
                    // pos is declared inside the loop, so each Position lambda captures its own
                    // point; hoisting it out would make every copy report the last one.
                    var pos = new Vector2(bounds.X + x * 20, bounds.Y + y * 20);
                    if (pos.WithinPythagDistance(new Vector2(bounds.Location.X, bounds.Location.Y), 6 * 20)
                        || pos.WithinPythagDistance(new Vector2(bounds.Location.X + 20, bounds.Location.Y), 6 * 20)
                        || pos.WithinPythagDistance(new Vector2(bounds.Location.X + 20, bounds.Location.Y + 20), 6 * 20)
                        || pos.WithinPythagDistance(new Vector2(bounds.Location.X, bounds.Location.Y + 20), 6 * 20))
                    {
                        var appliedAnim = data.Copy();
                        appliedAnim.Pattern = Id;
                        appliedAnim.Position = () => pos;
                        list.Add(appliedAnim);
                    }
                }
            }

            return list.ToArray();
        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            var list = new List<Animations.AnimationData>();
            for (var x = -5; x < 7; x++)
            {
                // Here y runs from -6 to 5 because the centers are startPos and the tile above it;
                // the 6-tile radius equals the 120 pixels used in GetAnimation.
                for (var y = -6; y < 6; y++)
                {
                    var pos = new Vector2(startPos.X + x, startPos.Y + y);
                    if (pos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y - 1), 6)
                        || pos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y - 1), 6)
                        || pos.WithinPythagDistance(new Vector2(startPos.X, startPos.Y), 6)
                        || pos.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y), 6))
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
            throw new System.Exception();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            return new Animations.AnimationData[] { };
        }
    }
}
