/*
 * Places one fixed, unrotated animation for a 5x5 area. GetAnimation anchors it at the character's
 * position plus half its bounds. GetAnimation2 anchors it two tiles up and to the left of
 * startPos's pixel corner. Both turn off movement and rotation and set depth 0.5.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class Player5x5 : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.Player5x5;

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            var list = new List<Animations.AnimationData>();
            var appliedAnim = data.Copy();

            var rect = data.Character.GetBounds(false);
            // Integer division on the bounds size truncates odd widths and heights.
            var position = new Vector2(data.Character.Position.X + rect.Width / 2, data.Character.Position.Y + rect.Height / 2);
            appliedAnim.Position = () => position;
            appliedAnim.Rotation = () => 0;
            appliedAnim.Pattern = Id;
            appliedAnim.PositionOffset = new Vector2(20, 0);
            appliedAnim.DoesMove = false;
            appliedAnim.DoesRotate = false;
            appliedAnim.Depth = 0.5f;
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

            // Example: startPos (10,10) gives (160,160), so a 100-pixel area covers tiles 8 to 12
            // and is centered on the target tile.
            var position = new Vector2((startPos.X * 20) - 40, (startPos.Y * 20) - 40);
            appliedAnim.Position = () => position;
            appliedAnim.Rotation = () => 0;
            appliedAnim.DoesMove = false;
            appliedAnim.DoesRotate = false;
            appliedAnim.Depth = 0.5f;
            appliedAnim.Pattern = Id;
            list.Add(appliedAnim);
            return list.ToArray();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            return new Animations.AnimationData[] { };
        }
    }
}
