/*
 * Builds a ring of tiles around a 2x2 footprint. It keeps tiles within 120 units, or 6 cells, of
 * any of the footprint's four corner points, minus those inside the footprint. GetAnimation
 * measures from a character's bounds in world units. CreateWarning runs the same test in cell
 * units and scales by 20 only inside the position lambda. Positions are fixed when built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using static Fenmevan.Utils.Const.Animations;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class Donut : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.Donut;

        public AnimationData[] GetAnimation(AnimationData data)
        {
            var lo = new List<AnimationData>();
            var charBounds = data.Character.GetBounds();
            // Scans offsets from -5 to 6 cells on each axis, a 12x12 square, before filtering.
            for (int i = -5; i < 5 + 2; i++)
                for (int j = -5; j < 5 + 2; j++)
                {
                    var position = new Vector2(charBounds.X + i * 20, charBounds.Y + j * 20);
                    // The Contains check drops tiles whose corner falls inside the character's
                    // bounds, which leaves the hole of the donut.
                    if ((position.WithinPythagDistance(new Vector2(charBounds.Location.X, charBounds.Location.Y), 120) ||
                        position.WithinPythagDistance(new Vector2(charBounds.Location.X + 20, charBounds.Location.Y), 120) ||
                        position.WithinPythagDistance(new Vector2(charBounds.Location.X + 20, charBounds.Location.Y + 20), 120) ||
                        position.WithinPythagDistance(new Vector2(charBounds.Location.X, charBounds.Location.Y + 20), 120))
                        && !charBounds.Contains(position.X, position.Y))
                    {
                        var anim = data.Copy();
                        anim.Position = () => position;
                        anim.Pattern = Id;
                        lo.Add(anim);
                    }
                }
            return lo.ToArray();
        }
        public AnimationData[] CreateWarning(Position startPos, Position endPos)
        {

            var res = new List<AnimationData>();
            // The footprint is startPos and the row above it, matching the four centres tested
            // below; cells inside it are skipped.
            var charBounds = new Rectangle((int)startPos.X, (int)startPos.Y - 1, 2, 2);
            for (int i = -5; i < 5 + 2; i++)
                for (int j = -6; j < 4 + 2; j++)
                {
                    // Kept in cell units, so the radius is 6 here; with startPos (10,10), cell
                    // (10,4) is 5 from (10,9) and kept, while (4,4) is about 7.8 from the nearest
                    // centre and dropped.
                    var position = new Vector2((startPos.X + i), (startPos.Y + j));
                    if ((position.WithinPythagDistance(new Vector2(startPos.X, startPos.Y - 1), 6) ||
                        position.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y - 1), 6) ||
                        position.WithinPythagDistance(new Vector2(startPos.X, startPos.Y), 6) ||
                        position.WithinPythagDistance(new Vector2(startPos.X + 1, startPos.Y), 6))
                        && !charBounds.Contains(position.X, position.Y))
                    {
                        var data = new AnimationData("target", 1, 1000);
                        data.Depth = 0.5f;
                        data.Pattern = Id;
                        data.Position = () => position * 20;
                        res.Add(data);
                    }
                }
            return res.ToArray();

        }
        public AnimationData[] GetAnimation2(Position startPos, AnimationData animationData)
        {
            throw new Exception();
        }
        public AnimationData[] GetAnimation3(AnimationData data, Position targetPos)
        {
            return new AnimationData[0];

        }
    }
}
