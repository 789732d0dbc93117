/*
 * Contract for animation patterns identified by an AnimationPatternId, with overloads that build
 * AnimationData arrays from existing data, from start and end positions, or from data plus a
 * target position.
 */
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    public interface IAnimationPattern
    {
        public AnimationPatternId Id { get; }

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data);

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos);

        public Animations.AnimationData[] GetAnimation2(Position startPos, Animations.AnimationData animationData);

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos);

    }
}
