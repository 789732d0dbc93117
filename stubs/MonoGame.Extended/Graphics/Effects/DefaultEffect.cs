// Replacement of MonoGame.Extended written for this project: a textured, tinted effect with world,
// view and projection matrices, whose shader is MonoGame's BasicEffect unless bytecode is given.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MonoGame.Extended.Graphics.Effects
{
    public interface ITextureEffect
    {
        Texture2D Texture { get; set; }
    }

    public class DefaultEffect : Effect, ITextureEffect, IEffectMatrices
    {
        public DefaultEffect(GraphicsDevice graphicsDevice)
            : base(new BasicEffect(graphicsDevice) { TextureEnabled = true })
        {
        }

        public DefaultEffect(GraphicsDevice graphicsDevice, byte[] byteCode)
            : base(graphicsDevice, byteCode)
        {
        }

        public DefaultEffect(Effect cloneSource)
            : base(cloneSource)
        {
        }

        public Matrix World { get; set; } = Matrix.Identity;
        public Matrix View { get; set; } = Matrix.Identity;
        public Matrix Projection { get; set; } = Matrix.Identity;
        public Texture2D Texture { get; set; }
        public Color DiffuseColor { get; set; } = Color.White;
        public float Alpha { get; set; } = 1f;

        /// <summary>Hands the matrices and the texture to the shader.</summary>
        protected override void OnApply()
        {
            Parameters["WorldViewProj"]?.SetValue(World * View * Projection);
            Parameters["Texture"]?.SetValue(Texture);
        }

        /// <summary>Hands the tint, faded by Alpha, to the shader.</summary>
        protected virtual void UpdateMaterialColor()
        {
            var color = DiffuseColor.ToVector3() * Alpha;
            Parameters["DiffuseColor"]?.SetValue(new Vector4(color, Alpha));
        }
    }
}
