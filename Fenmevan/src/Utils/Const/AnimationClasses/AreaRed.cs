/*
 * Produces the animation sets for the AreaRed pattern; Animations looks this instance up by Id and
 * passes a copy of the template it selected. One copy is tied to a living character and another to
 * a tile position times 20. The target-position request returns an empty array. The warnings are a
 * disc of "areaHpRegen" tiles with alpha 50 around a character and a "target" marker at a start
 * tile. Because Position is a delegate, each read recomputes it from the character, the tile and
 * the current PositionOffset.
 */
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class AreaRed : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.AreaRed;

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            List<Animations.AnimationData> ret = new List<Animations.AnimationData>();
            var anim = data.Copy();
            anim.Pattern = Id;
            // The character is checked on every read; after it dies the position is float.MaxValue
            // on both axes rather than its location.
            anim.Position = () => data.Character.IsAlive ? data.Character.GetPosition() + anim.PositionOffset : new Vector2(float.MaxValue);
            ret.Add(anim);
            return ret.ToArray();
        }
        public Animations.AnimationData[] GetAnimation2(Position position, Animations.AnimationData data)
        {
            List<Animations.AnimationData> ret = new List<Animations.AnimationData>();
            var anim = data.Copy();
            anim.Pattern = Id;
            // The tile coordinates and the offset are summed first and then scaled by 20, e.g.
            // (2,0) with offset (0,1) gives (40,20).
            anim.Position = () => new Vector2((position.X + anim.PositionOffset.X) * 20f, (position.Y + anim.PositionOffset.Y) * 20f);
            ret.Add(anim);
            return ret.ToArray();
        }
        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            return new Animations.AnimationData[0];
        }
        public Animations.AnimationData[] CreateWarning(ICharacter character)
        {
            List<Animations.AnimationData> ret = new List<Animations.AnimationData>();
            var bounds = character.GetBounds(true);
            for (int i = -3; i < 4; i++)
            {
                for (int j = -3; j < 4; j++)
                {
                    var position = new Vector2(i * 20, j * 20);
                    if (character.Position.WithinPythagDistance(new Vector2(position.X + character.Position.X, position.Y + character.Position.Y), 80))
                    {
                        // The byte-size constructor gives 7 frames of 500 looped 8 times, not the
                        // stored "areaHpRegen" template's 7 frames of 80.
                        var anim = new Animations.AnimationData("areaHpRegen", 7, 500, 1, 8);
                        anim.StartDelay = RandomProvider.Get().Next(0, 2000);
                        // The color stays white with alpha set to 50 out of 255, so the warning
                        // tiles draw faint.
                        anim.Color = new Color(Color.White, 50);
                        anim.Position = () => position + character.GetPosition() + anim.PositionOffset;
                        anim.Depth = 0.9f;
                        // Depth 0.9 differs from the 0.6 default and the 0.5 of the "target"
                        // marker.
                        anim.Pattern = Id;
                        ret.Add(anim);
                    }
                }
            }
            return ret.ToArray();
        }
        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            List<Animations.AnimationData> ret = new List<Animations.AnimationData>();
            var anim = new Animations.AnimationData("target", 1, 1000, 1f);
            anim.Position = () => new Vector2(startPos.X * 20, startPos.Y * 20);
            anim.Depth = 0.5f;
            anim.Pattern = Id;
            ret.Add(anim);
            return ret.ToArray();
        }
    }
}
