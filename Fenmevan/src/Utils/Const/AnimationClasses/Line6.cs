/*
 * Moves a beam from the caster toward a target tile and lays out its warning corridor.
 * GetAnimation3 resets shared state and returns one copy. That copy's Position lambda calls
 * GetPosition each time it is read, so every read moves the beam one sixtieth of the way.
 * CreateWarning traces a Bresenham tile line and widens each tile to a 3x3 square. It then removes
 * duplicate tiles and emits one "target" marker for each.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class Line6 : IAnimationPattern
    {
        /// <summary>
        /// Shared by every animation this instance makes: _iteration counts Position reads,
        /// _prevPosition is the start point and _rotation is the beam angle. A new GetAnimation3
        /// call resets all three.
        /// </summary>
        private int _iteration;
        private Vector2 _prevPosition;
        private float _rotation;

        public AnimationPatternId Id => AnimationPatternId.Line6;

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            var list = new List<Animations.AnimationData>();

            return list.ToArray();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData animationData, Position targetPos)
        {
            _iteration = 0;
            var list = new List<Animations.AnimationData>();
            var anim = animationData.Copy();
            // The start point is the center of the caster's bounds, in pixels.
            _prevPosition = anim.Character.GetBounds(true).Center.ToVector2();

            anim.Position = () => GetPosition(anim, targetPos);
            anim.Pattern = Id;

            var posv2 = targetPos.ToVector2D() * 20;

            var distance = (posv2 - _prevPosition).Length();
            var halfsize = new Vector2(10, 10);
            // Subtracting the pixel target, offset by 5 pixels, from the start and adding Pi gives
            // the angle from caster to target. The Rotation lambda reads the field, so changes
            // made later in GetPosition show up.
            _rotation = (float)Math.Atan2(_prevPosition.Y - (posv2.Y + halfsize.Y / 2), _prevPosition.X - (posv2.X + halfsize.X / 2));
            _rotation += MathHelper.Pi;
            anim.Rotation = () => _rotation;

            list.Add(anim);

            return list.ToArray();
        }

        private Vector2 GetPosition(Animations.AnimationData data, Position targetPos)
        {
            _iteration++;

            var posv2 = targetPos.ToVector2D() * 20;
            posv2 = new Vector2(posv2.X + 10, posv2.Y + 10);

            var returnpos = Vector2.Zero;
            // Example: at the 30th read the beam is halfway between the start and the target
            // tile's center (tile * 20 + 10).
            returnpos = Vector2.Lerp(_prevPosition, posv2, _iteration / 60f);
            if (data.Name == "eye-beam")
            {
                // For "eye-beam", OnTerminate runs on exactly the 60th read, when the beam
                // arrives.
                if (_iteration == 60)
                    data.OnTerminate();
            }
            else if(data.Name == "BeamExplosion")
            {
                // "BeamExplosion" stays at the target with no rotation. Setting _iteration to 59
                // makes the next read count 60 again.
                _rotation = 0;
                _iteration = 59;
                returnpos = posv2;
            }

            // Subtracts the vector (10,10) rotated by _rotation. Example: BeamExplosion at tile
            // (5,5) gives center (110,110), and with rotation 0 the result is (100,100), the
            // tile's corner.
            var trx = -10 * Math.Cos(_rotation) + 10 * Math.Sin(_rotation) + returnpos.X;
            var trry = -10 * Math.Cos(_rotation) - 10 * Math.Sin(_rotation) + returnpos.Y;

            returnpos = new Vector2((float) trx, (float) trry);
            return returnpos;
        }


        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {
            var list = new List<Animations.AnimationData>();
            var tileLine = Extensions.LineBresnham(startPos.X, startPos.Y, endPos.X, endPos.Y);
            var buff = GetBuffer(tileLine);
            // The HashSet merges overlapping squares. Example: adjacent tiles (0,0) and (1,0) give
            // 12 distinct tiles instead of 18.
            var hash = new HashSet<Vector2>();
            foreach (var rect in buff)
            {
                // Rectangle.Right and Bottom are exclusive edges, so < keeps each square
                // at 3x3.
                for (var x = rect.Left; x < rect.Right; x++)
                {
                    for (var y = rect.Top; y < rect.Bottom; y++)
                    {
                        hash.Add(new Vector2(x, y));
                    }
                }
            }

            foreach (var posv2 in hash)
            {
                var position = new Vector2(posv2.X * 20, posv2.Y * 20);
                var animData = new Animations.AnimationData("target", 1, 1000, 1f);
                animData.Depth = 0.5f;
                animData.Pattern = Id;
                animData.Position = () => position;
                list.Add(animData);
            }

            var retVal = list.ToArray();

            return retVal;
        }

        public System.Collections.Generic.List<Rectangle> GetBuffer(System.Collections.Generic.List<Position> line)
        {
            var ret = new System.Collections.Generic.List<Rectangle>();
            foreach (var ele in line)
            {
                // Centers a 3-tile square on each line tile, so the warning is three tiles wide.
                ret.Add(new Rectangle(ele.X - 1, ele.Y - 1, 3, 3));
            }

            return ret;
        }

        public Animations.AnimationData[] GetAnimation2(Position startPos, Animations.AnimationData animationData)
        {
            throw new Exception();
        }
    }
}
