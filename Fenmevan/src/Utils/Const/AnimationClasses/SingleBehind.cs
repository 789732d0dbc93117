/*
 * Places one animation beside a character, turned a quarter turn back from the character's
 * rotation. The other methods put a single marker or copy at a fixed cell. GetAnimation fixes both
 * rotation and position at call time, so the result does not follow later movement. CreateWarning
 * and GetAnimation2 convert cell coordinates to pixels by multiplying by 20.
 */
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class SingleBehind : IAnimationPattern
    {
        public AnimationPatternId Id
        {
            get { return AnimationPatternId.SingleBehind; }
        }

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            Animations.AnimationData animation = data.Copy();

            animation.Pattern = this.Id;

            // The rotation is stored as a float and captured, so it is frozen at call time.
            float rotation = (float)(data.Character.GetRotation() - 1.5707963267948966);

            animation.Rotation = () => rotation;

            // The shifted rotation is divided by pi/2 and truncated toward zero to pick a side. A
            // character rotation of 3pi/4 gives pi/4, so i = 0 and the offset is (10, 0). A
            // character rotation of 5pi/4 gives 3pi/4, so i = 1 and the offset is (20, 10). Any i
            // outside -1..2 keeps the offset copied from data.
            int i = (int)((double)rotation / 1.5707963267948966);
            if (i == 0)
                animation.PositionOffset = new Vector2(10, 0);
            if (i == 1)
                animation.PositionOffset = new Vector2(20, 10);
            if (i == 2)
                animation.PositionOffset = new Vector2(10, 20);
            if (i == -1)
                animation.PositionOffset = new Vector2(0, 10);

            // sPos is computed now, so the animation stays put even if the character moves.
            Vector2 sPos = data.Character.GetPosition() + animation.PositionOffset;
            animation.Position = () => sPos;

            

            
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

            animation.Pattern = this.Id;

            // The animation sits 10 pixels left of the cell's pixel position, which is recomputed
            // from the captured cell on each read.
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
