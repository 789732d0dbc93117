/*
 * Builds the frames for the Center1_4 animation pattern. Each method returns an array of
 * AnimationData tagged with this pattern's Id, and each frame's Position is a lambda over a value
 * fixed when the frame is built. GetAnimation and GetAnimation2 return one copy of the given
 * frame, placed from the character or from a cell. CreateWarning returns four marker frames
 * covering a 2×2 block of cells. GetAnimation3 returns no frames.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using static Fenmevan.Utils.Const.Animations;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class Center1_4 : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.Center1_4;

        public AnimationData[] GetAnimation(AnimationData data)
        {
            var lo = new List<AnimationData>();
            var anim = data.Copy();
            // Captured once, so the frame does not follow the character, and it is raised by one
            // cell.
            var pos = new Vector2(data.Character.Position.X, data.Character.Position.Y - 20);
            anim.Position = () => pos;
            anim.Pattern = Id;
            lo.Add(anim);
            return lo.ToArray();
        }
        public AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            var res = new List<AnimationData>();
            // Marks the character's own two columns, from row Y-1 to row Y.
            var charBounds = new Rectangle((int)startPos.X, (int)startPos.Y, 2, 2);
            for (int i = 0; i < 2; i++)
                for (int j = -1; j < 1; j++)
                {
                    // Cells are 20 pixels wide. For example, with startPos (10, 10), i=0 and j=-1
                    // give (200, 180), and i=1 and j=0 give (220, 200).
                    var position = new Vector2((charBounds.X + i) * 20, (charBounds.Y + j) * 20);
                    var data = new AnimationData("target", 1, 1000);
                    data.Depth = 0.5f;
                    // position is declared inside the loop, so each lambda keeps its own cell
                    // rather than the last one.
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
            // Example: cell (10, 10) gives (190, 180); the 10-pixel shift is half a cell to the
            // left.
            var pos = new Vector2((float)startPos.X * 20 - 10, (float)startPos.Y * 20 - 20);
            anim.Position = () => pos;
            anim.Pattern = Id;
            lo.Add(anim);
            return lo.ToArray();
        }
        public AnimationData[] GetAnimation3(AnimationData data, Position targetPos)
        {
            // Callers get an empty array, not null, so looping over the result does nothing.
            return new AnimationData[0];

        }
    }
}
