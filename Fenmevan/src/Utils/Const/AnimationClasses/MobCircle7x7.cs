/*
 * Builds a disk of animations about 7 tiles across, either around a character or at a chosen tile.
 * GetAnimation keeps the centers of tiles within 74 pixels of the character's animation center and
 * skips the offset (0,0). Copies named "agro" point toward that center and follow the character as
 * it moves. GetAnimation2 places the same disk around startPos in pixels. CreateWarning throws, so
 * callers must not ask this pattern for a warning.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Fenmevan.Entities.Components;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class MobCircle7x7 : IAnimationPattern
    {
        public AnimationPatternId Id => AnimationPatternId.MobCircle7x7;

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            var list = new List<Animations.AnimationData>();
            for (var x = -3; x < 5; x++)
            {
                for (var y = -3; y < 5; y++)
                {
                    if( x == 0 && y == 0 )
                        continue;
                    var charPos = data.Character.Position;
                    var position = new Vector2(charPos.X + x * 20, charPos.Y + y * 20);
                    var halfsize = new Vector2(10, 10);
                    // Adding 10 pixels each way moves the point to the tile's center before the
                    // distance test.
                    position += halfsize;

                    var playerAnimComp = data.Character.Entity.Get<AnimationComponent>();
                    if (playerAnimComp == null)
                        return list.ToArray();
                    var playerCenter = playerAnimComp.GetCenter();

                    if (position.WithinPythagDistance(new Vector2(playerCenter.X, playerCenter.Y), 4 * 20 - 6))
                    {
                        var animClone = data.Copy();
                        if (animClone.Name == "agro")
                        {
                            // The angle from the tile to the character's center, plus a quarter
                            // turn.
                            var rotation = (float)Math.Atan2(playerCenter.Y - position.Y, playerCenter.X - position.X) + MathHelper.PiOver2;
                            // This is the vector (10,10) rotated by that angle. Subtracting it
                            // keeps the sprite centered on the tile after rotation.
                            var rotatePos = new Vector2(
                                (float)(10 * (Math.Cos(rotation) - Math.Sin(rotation))),
                                (float)(10 * (Math.Sin(rotation) + Math.Cos(rotation))));
                            var offset = new Vector2(x * 20, y * 20);
                            // Unlike the other copies, this position is worked out again on each
                            // read from the character's current position. The offset and rotation
                            // stay fixed.
                            animClone.Position = () => data.Character.GetPosition() + halfsize + offset - rotatePos;
                            animClone.Rotation = () => rotation;
                        }
                        else
                            animClone.Position = () => position;
                        animClone.Pattern = Id;
                        list.Add(animClone);
                    }
                }
            }

            return list.ToArray();
        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            throw new NotSupportedException();
        }

        public Animations.AnimationData[] GetAnimation2(Position startPos, Animations.AnimationData animationData)
        {
            var list = new List<Animations.AnimationData>();
            var rng = new Random();
            for (var x = -3; x < 5; x++)
            {
                for (var y = -3; y < 5; y++)
                {
                    var position = new Vector2((startPos.X * 20) + x * 20, (startPos.Y * 20) + y * 20);
                    // The radius is 74 pixels. Example: offset (60,40) is about 72 away and is
                    // kept, while (60,60) is about 85 away and is dropped. Offset (80,0) is 80
                    // away, so the x = 4 column never passes and the disk spans -3 to 3.
                    if (position.WithinPythagDistance(new Vector2(startPos.X * 20, startPos.Y * 20), 4 * 20 - 6))
                    {
                        var animClone = animationData.Copy();
                        animClone.Position = () => position;

                        animClone.Pattern = Id;
                        list.Add(animClone);
                    }
                }
            }

            return list.ToArray();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            return new Animations.AnimationData[] { };
        }
    }
}
