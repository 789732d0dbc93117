/*
 * Places a single effect copy 40 units above a character or grid position, and marks a 2x2 block
 * of warning cells. Positions are computed when the arrays are built, so nothing follows the
 * character afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using static Fenmevan.Utils.Const.Animations;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class Center1_6 : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.Center1_6;

        public AnimationData[] GetAnimation(AnimationData data)
        {
            var lo = new List<AnimationData>();
            var anim = data.Copy();
            // Uses Position rather than GetPosition() and reads it once, so the tile stays where
            // the character stood at the call.
            var pos = new Vector2(data.Character.Position.X, data.Character.Position.Y - 40);
            anim.Position = () => pos;
            anim.Pattern = Id;
            lo.Add(anim);
            return lo.ToArray();
        }
        public AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            var res = new List<AnimationData>();
            var charBounds = new Rectangle((int)startPos.X, (int)startPos.Y, 2, 2);
            // Covers cells x and x+1 on rows y-1 and y; charBounds only supplies X and Y.
            for (int i = 0; i < 2; i++)
                for (int j = -1; j < 1; j++)
                {
                    var position = new Vector2((charBounds.X + i) * 20, (charBounds.Y + j) * 20);
                    var data = new AnimationData("target", 1, 1000);
                    data.Depth = 0.5f;

                    data.Position = () => position;
                    data.Pattern = Id;
                    res.Add(data);
                }
            return res.ToArray();

        }
        public AnimationData[] GetAnimation2(Position startPos, AnimationData animationData)
        {
            var lo = new List<AnimationData>();
            var anim = animationData.Copy();
            // Example: startPos (5,5) gives (90,60), ten units left and forty up from the cell's
            // scaled corner.
            var pos = new Vector2((float)startPos.X * 20 - 10, (float)startPos.Y * 20 - 40);
            anim.Position = () => pos;
            anim.Pattern = Id;
            lo.Add(anim);
            return lo.ToArray();
        }
        public AnimationData[] GetAnimation3(AnimationData data, Position targetPos)
        {
            return new AnimationData[0];
        }
    }
}
