/*
 * Copies a character's emote state when constructed, then recolours the left emote on each Update
 * with a colour that pulses back and forth. _pulseStep rises from 0 to 60 and falls back to 0.
 * _pulseColor records which way it is moving, and the shared lock covers the whole step.
 */
using Microsoft.Xna.Framework;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Components
{
    public class EmoteComponent
    {
        private object _emoteLock = new object();
        private bool _pulseColor;
        private int _pulseStep;

        public Color EmoteColor { get; set; } = Color.White;
        public EmoteType EmoteRight { get; set; }
        public EmoteType EmoteLeft { get; set; }
        public bool IsHidden { get; internal set; }

        public EmoteComponent(ICharacter character)
        {
            EmoteRight = character.EmoteRight;
            EmoteLeft = character.EmoteLeft;
            IsHidden = character.IsHidden;
        }

        public void Update(GameTime gameTime)
        {
            lock(_emoteLock)
            {
                if (EmoteLeft != EmoteType.None)
                {
                    // Shield and Helper pass the same start and end colour, so their colour stays
                    // fixed. Left emotes not listed here keep the last EmoteColor, but the step
                    // still advances.
                    if (EmoteLeft == EmoteType.Skull)
                        EmoteColor = GetGradient(Color.Red, Color.White, _pulseStep);
                    else if (EmoteLeft == EmoteType.Shield)
                        EmoteColor = GetGradient(Color.Yellow, Color.Yellow, _pulseStep);
                    else if(EmoteLeft == EmoteType.SkullAbuser)
                        EmoteColor = GetGradient(Color.Black, Color.White, _pulseStep);
                    else if(EmoteLeft == EmoteType.Helper)
                        EmoteColor = GetGradient(Color.Orange, Color.Orange, _pulseStep);

                    if (!_pulseColor)
                    {
                        _pulseStep++;

                        if (_pulseStep == 60)
                            _pulseColor = true;
                    }
                    else
                    {
                        _pulseStep--;

                        if (_pulseStep == 0)
                            _pulseColor = false;
                    }
                }
            }
        }

        /// <summary>
        /// Each channel steps by (end − start) / 59 using integer division, and the result is start
        /// plus that step times step. For Red to White, green steps by 4, so at step 60 green is
        /// 240, not 255.
        /// </summary>
        public Color GetGradient(Color start, Color end, int step)
        {
            var alpha = (end.A - start.A) / 59;
            var r = (end.R - start.R) / 59;
            var g = (end.G - start.G) / 59;
            var b = (end.B - start.B) / 59;

            return new Color(start.R + (r * step),
                             start.G + (g * step),
                             start.B + (b * step));
        }
    }
}
