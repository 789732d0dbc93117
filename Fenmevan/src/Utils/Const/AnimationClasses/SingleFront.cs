/*
 * Puts one animation on a character that follows its position. For data with Id 2, it also tracks
 * the character's rotation and picks an offset by the side the character faces. CreateWarning
 * marks one cell with a "target". GetAnimation2 places a copy at a cell, shifted 10 pixels left,
 * at depth 0.9. Both convert cells to pixels by multiplying by 20.
 */
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class SingleFront : IAnimationPattern
    {
        public AnimationPatternId Id
        {
            get { return AnimationPatternId.SingleFront; }
        }

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Animations.AnimationData animation = data.Copy();

            if (data.Id == 2)
            {
                // Assigning the method group makes the rotation live: every read calls GetRotation
                // again.
                animation.Rotation = data.Character.GetRotation;

                // Unlike the rotation, the offset is chosen once, from the rotation now, divided
                // by pi/2 and truncated. A rotation of pi (about 3.14) gives i = 2 and offset (40,
                // -20), while 0.5 gives i = 0 and offset (0, 0). Values of i outside 0..3 keep the
                // copied offset.
                float rotation = (float)(data.Character.GetRotation());

                int i = (int)((double)rotation / 1.5707963267948966);
                if (i == 0)
                    animation.PositionOffset = new Vector2(0, 0);
                if (i == 1)
                    animation.PositionOffset = new Vector2(10, -20);
                if (i == 2)
                    animation.PositionOffset = new Vector2(40, -20);
                if (i == 3)
                    animation.PositionOffset = new Vector2(20, 20);
            }

            animation.Pattern = this.Id;

            // The closure reads animation.PositionOffset and the character's position on each
            // call, so later changes to either one move the animation.
            animation.Position =() => data.Character.GetPosition() + animation.PositionOffset;



            animations.Add(animation);

            return animations.ToArray();
        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {

            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Animations.AnimationData animation = new Animations.AnimationData("target", 1, 1000);


            animation.Position = () => new Vector2(startPos.X * 20, startPos.Y * 20);


            animation.Depth = .5f;
            animation.Pattern = this.Id;
            animations.Add(animation);
            return animations.ToArray();
        }

        public Animations.AnimationData[] GetAnimation2(Position position, Animations.AnimationData data)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Animations.AnimationData animation = data.Copy();

            animation.Depth = .9f;
            animation.Pattern = this.Id;

            animation.Position = () => new Vector2(position.X * 20 - 10, position.Y * 20);
            animations.Add(animation);

            return animations.ToArray();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            return new Animations.AnimationData[0];
        }
    }
}
