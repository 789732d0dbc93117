/*
 * Holds a shared fade Alpha and Transition state in static fields, moved one step per call of the
 * GuiSystem extension methods FadeIn and FadeOut, and a private effect that recomputes its
 * material colour on every apply.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Database;
using MonoGame.Extended.Graphics.Effects;
using Effect = Microsoft.Xna.Framework.Graphics.Effect;

namespace Fenmevan.Gui
{
    public static  class GuiSystemExt
    {
        static public float Alpha = 1f;
        static public Transition Fade { get; set; }

        /// <summary>
        /// Lowers Alpha by 0.02 per call, so from 1 it reaches 0 after about 50 calls; it then
        /// clamps to 0 and switches the state to Idle.
        /// </summary>
        public static void FadeIn(this GuiSystem guiSystem, GraphicsDevice graphics)
        {
            if (Fade != Transition.In) Fade = Transition.In;
            Alpha -= 0.02f;
            if (Alpha < 0f)
            {
                Alpha = 0f;
                Fade = Transition.Idle;
            }
        }
        /// <summary>
        /// Rises half as fast, about 100 calls from 0 to 1, and after clamping at 1 the state stays
        /// Out.
        /// </summary>
        public static void FadeOut(this GuiSystem guiSystem, GraphicsDevice graphics)
        {
            if (Fade != Transition.Out) Fade = Transition.Out;
            Alpha += 0.01f;
            if (Alpha > 1f) Alpha = 1f;
        }
        public enum Transition
        {
            Idle, In, Out
        }
        class CustomEffect : DefaultEffect
        {
            public CustomEffect(GraphicsDevice graphicsDevice) : base(graphicsDevice)
            {
            }

            public CustomEffect(GraphicsDevice graphicsDevice, byte[] byteCode) : base(graphicsDevice, byteCode)
            {
            }

            public CustomEffect(Effect cloneSource) : base(cloneSource)
            {
            }

            /// <summary>
            /// Applies the base parameters first, then recomputes the material colour on each
            /// apply.
            /// </summary>
            protected override void OnApply()
            {
                base.OnApply();
                UpdateMaterialColor();
            }
        }
    }
}
