/*
 * Builds the tiles for the yellow area pattern. They are copies of a caller's AnimationData, tied
 * either to a live character or to a grid cell multiplied by 20, plus warning tiles shown around a
 * character or at a start cell. Positions are lambdas evaluated when read, and every copy is
 * tagged with this pattern's Id.
 */
using MonoGame.Extended;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Fenmevan.WorldContent;
using static Fenmevan.Utils.Const.Animations;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class AreaYellow : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.AreaYellow;

        public AnimationData[] GetAnimation(AnimationData data)
        {
            var lo = new List<AnimationData>();
            var anim = data.Copy();
            anim.Pattern = Id;
            // Reads the character and PositionOffset on every evaluation, so the tile follows the
            // character and later offset changes apply; once the character dies it jumps to
            // float.MaxValue on both axes.
            anim.Position = () => data.Character.IsAlive ? data.Character.GetPosition() + anim.PositionOffset : new Vector2(float.MaxValue);
            lo.Add(anim);
            return lo.ToArray();

        }
        public AnimationData[] GetAnimation2(Position position, AnimationData data)
        {
            var lo = new List<AnimationData>();
            var anim = data.Copy();
            // Example: position (3,4) with offset (1,0) gives (80,80).
            anim.Position = () => new Vector2((position.X + anim.PositionOffset.X) * 20, (position.Y + anim.PositionOffset.Y) * 20);
            anim.Pattern = Id;
            lo.Add(anim);
            return lo.ToArray();
        }

        public AnimationData[] GetAnimation3(AnimationData data, Position targetPos)
        {
            return new AnimationData[0];

        }
        public AnimationData[] CreateWarning(ICharacter character)
        {
            var res = new List<AnimationData>();
            Rectangle charBounds = character.GetBounds();
            // Scans offsets from -60 to 60 on each axis and keeps those WithinPythagDistance
            // accepts at radius 80; by straight-line measure a corner such as (60,60) lies about
            // 84.9 away, beyond 80.
            for (int i = -3; i < 4; i++)
            {
                for (int j = -3; j < 4; j++)
                {
                    Vector2 pos = new Vector2(i * 20, j * 20);
                    if (character.Position.WithinPythagDistance(new Vector2(pos.X + character.Position.X, pos.Y + character.Position.Y), 80))
                    {
                        var anim = new AnimationData("areaAtkUp", 7, 500);
                        anim.StartDelay = RandomProvider.Get().Next(0, 500);
                        anim.Color = new Color(Color.White, 50);
                        // pos is declared per iteration, so each lambda keeps its own offset while
                        // still following the character.
                        anim.Position = () => pos + character.GetPosition() + anim.PositionOffset;
                        anim.Depth = 0.9f;
                        anim.Pattern = Id;
                        res.Add(anim);
                    }
                }
            }
            return res.ToArray();
        }

        public AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            var res = new List<AnimationData>();
            var dat = new AnimationData("target", 1, 1000);
            // The single target sits at startPos times 20; for example, (4,2) gives (80,40).
            dat.Position = () => new Vector2(startPos.X * 20, startPos.Y * 20);
            dat.Depth = 0.5f;
            res.Add(dat);
            return res.ToArray();
        }
    }
}
