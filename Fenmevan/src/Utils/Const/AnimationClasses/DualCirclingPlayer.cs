/*
 * Creates two matching copies that follow the character and are set to move and rotate, with the
 * second turned half a turn from the first. CreateWarning returns no tiles, so this pattern shows
 * no warning.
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
    class DualCirclingPlayer : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.DualCirclingPlayer;

        public AnimationData[] GetAnimation(AnimationData data)
        {
            var lo = new List<AnimationData>();
            var anim = data.Copy();
            // Both copies read GetPosition() on each evaluation and add (10,10), so they stay
            // attached as the character moves.
            var halfSize = new Vector2(10, 10);
            anim.Rotation = () => 0;
            anim.Position = () => data.Character.GetPosition() + halfSize;
            anim.DoesMove = true;
            anim.DoesRotate = true;
            anim.Depth = 0.5f;
            anim.Scale = new Vector2(1.5f, 1.5f);
            anim.Pattern = Id;
            lo.Add(anim);

            var anim2 = data.Copy();
            anim2.Position = () => data.Character.GetPosition() + halfSize;
            // PI radians, half a turn, is the only setting that differs from the first copy.
            anim2.RotationOffset = MathF.PI;
            anim2.Rotation = () => 0;
            anim2.DoesMove = true;
            anim2.DoesRotate = true;
            anim2.Depth = 0.5f;
            anim2.Scale = new Vector2(1.5f, 1.5f);
            anim2.Pattern = Id;
            lo.Add(anim2);
            return lo.ToArray();
        }
        public AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            // Returns an empty array, so no target tiles appear before this effect.
            return new AnimationData[0];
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
