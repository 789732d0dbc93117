/*
 * Places one fixed, unrotated animation for a 3x3 area. GetAnimation puts it at the character's
 * position plus half its bounds. GetAnimation2 puts it one tile up and to the left of startPos's
 * pixel corner. Both turn off movement and rotation and use depth 0.5.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class Player3x3 : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.Player3x3;

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            var list = new List<Animations.AnimationData>();
            var appliedAnim = data.Copy();

            var rect = data.Character.GetBounds(false);
            // Width and Height are ints, so halving them truncates. For example, a width of 25
            // adds 12.
            var position = new Vector2(data.Character.Position.X + rect.Width / 2, data.Character.Position.Y + rect.Height / 2);
            appliedAnim.Position = () => position;
            appliedAnim.Rotation = () => 0;
            // The extra 20-pixel x offset is stored on the data, and the code that reads it
            // applies it.
            appliedAnim.PositionOffset = new Vector2(20, 0);
            appliedAnim.DoesMove = false;
            appliedAnim.DoesRotate = false;
            appliedAnim.Depth = 0.5f;

            appliedAnim.Pattern = Id;
            list.Add(appliedAnim);
            return list.ToArray();
        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            throw new System.NotSupportedException();
        }

        public Animations.AnimationData[] GetAnimation2(Position startPos, Animations.AnimationData animationData)
        {
            var list = new List<Animations.AnimationData>();
            var appliedAnim = animationData.Copy();

            // Example: startPos (10,10) gives (180,180), so a 60-pixel area covers tiles 9 to 11
            // and is centered on the target tile.
            var position = new Vector2((startPos.X * 20) - 20, (startPos.Y * 20) - 20);
            appliedAnim.Rotation = () => 0;
            if(appliedAnim.Name == "meteor")
            {
                // "meteor" is drawn twice as large. It moves up two tiles instead of one, to
                // (160,160) for startPos (10,10), so it stays centered.
                appliedAnim.Scale = new Vector2(2, 2);
                position = new Vector2((startPos.X * 20) - 40, (startPos.Y * 20) - 40);
            }
            appliedAnim.Pattern = Id;
            appliedAnim.Position = () => position;
            appliedAnim.DoesMove = false;
            appliedAnim.DoesRotate = false;
            appliedAnim.Depth = 0.5f;
            list.Add(appliedAnim);
            return list.ToArray();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            return new Animations.AnimationData[] { };
        }
    }
}
