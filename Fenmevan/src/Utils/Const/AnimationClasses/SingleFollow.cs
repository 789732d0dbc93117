/*
 * Attaches one animation to a character so that it follows it. GetAnimation's position delegate
 * calls GetPosition on every read, which combines the character's current position, the data's
 * PositionOffset and a correction for Scale. CreateWarning puts a "target" marker at a cell.
 * GetAnimation2 places a copy at a cell plus its offset; both scale by 20.
 */
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class SingleFollow : IAnimationPattern
    {
        public AnimationPatternId Id
        {
            get { return AnimationPatternId.SingleFollow; }
        }

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {

            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Animations.AnimationData animation = data.Copy();
            animation.Pattern = this.Id;

            // The delegate passes the original data, not the copy. GetPosition therefore reads and
            // writes data's PositionOffset and Scale, not animation's.
            animation.Position = () => GetPosition(data);



            animations.Add(animation);


            return animations.ToArray();
        }

        public Vector2 GetPosition(Animations.AnimationData data)
        {
            // For "shadow", PositionOffset is rewritten on every call to sit 10 below the
            // character's OffsetPosition.Y, replacing any offset set before.
            if (data.Name == "shadow")
            {
                float offset = data.Character.OffsetPosition.Y;
                data.PositionOffset = new Vector2(0, offset + 10);
            }
            // This pulls scaled sprites up and left by their extra size over 20. Scale (2, 2)
            // gives (40, 40) minus 20, so the position moves by (-20, -20); Scale 1 gives no
            // shift.
            Vector2 aimationSize = data.Scale * 20;
            aimationSize = new Vector2(aimationSize.X - 20, aimationSize.Y - 20);

            // A dead character yields float.MaxValue in both axes instead of its position.
            return data.Character.IsAlive ? data.Character.GetPosition() + data.PositionOffset - aimationSize : new Vector2(float.MaxValue);
        }

        public Animations.AnimationData[] GetAnimation2(Position position, Animations.AnimationData data)
        {

            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Animations.AnimationData anim = data.Copy();
            anim.Pattern = this.Id;
            // PositionOffset is read from anim on each call and added in cell units before
            // scaling. For example, offset (1, 0) at cell (5, 5) gives (120, 100).
            anim.Position = () => new Vector2((position.X + anim.PositionOffset.X) * 20, (position.Y + anim.PositionOffset.Y) * 20);
            animations.Add(anim);

            return animations.ToArray();

        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Animations.AnimationData animation = new Animations.AnimationData("target", 1, 1000);

            animation.Position = () => new Vector2(startPos.X * 20, startPos.Y*20);

            animation.Depth = .5f;
            animation.Pattern = this.Id;
            animations.Add(animation);
            return animations.ToArray();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            return new Animations.AnimationData[0];
        }
    }
}
