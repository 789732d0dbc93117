/*
 * Lays out a 6x6 block of copies, 36 in all, for the Around36 pattern, with every tile's position
 * fixed when the array is built. GetAnimation anchors the block on a live character's bounds.
 * CreateWarning and GetAnimation2 work from a grid position scaled by 20 and use the same offsets,
 * so the warning and the later effect cover the same cells.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using static Fenmevan.Utils.Const.Animations;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    public class Around36 : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.Around36;

        public AnimationData[] GetAnimation(AnimationData data)
        {

            var lo = new List<AnimationData>();
            var charBounds = data.Character.GetBounds();
            // Offsets run from -2 to 3 on both axes; with bounds at (100,200) the tiles span x 60
            // to 160 and y 160 to 260.
            for (int i = -2; i < 4; i++)
                for (int j = -2; j < 4; j++)
                {
                    // Not relative to the character, so we can insert 'last-known' position information
                    var topLeft = new Vector2(charBounds.X + i * 20, charBounds.Y + j * 20);
                    var anim = data.Copy();
                    anim.Rotation = () => 0;
                    anim.Position = () => topLeft;
                    anim.Pattern = Id;
                    lo.Add(anim);
                }
            return lo.ToArray();
        }
        public AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            var res = new List<AnimationData>();
            var charBounds = new Rectangle((int)startPos.X, (int)startPos.Y, 2, 2);
            for (int i = -2; i < 4; i++)
                for (int j = -3; j < 3; j++)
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
            // Uses the same offsets as CreateWarning, so each copy lands on one of the warned
            // cells.
            for (int i = -2; i < 4; i++)
                for (int j = -3; j < 3; j++)
                {
                    // Not relative to the character, so we can insert 'last-known' position information
                    var topLeft = new Vector2((startPos.X + i) * 20, (startPos.Y + j) * 20);
                    var anim = animationData.Copy();
                    anim.Rotation = () => 0;
                    anim.Position = () => topLeft;
                    anim.Pattern = Id;
                    lo.Add(anim);
                }
            return lo.ToArray();
        }
        public AnimationData[] GetAnimation3(AnimationData data, Position targetPos)
        {
            // No third-stage animation; callers get an empty array.
            return new AnimationData[0];

        }
    }
}
