// Replacement of MonoGame.Extended written for this project: a picture, with an optional text
// drawn over it.
using System;
using Microsoft.Xna.Framework;

namespace MonoGame.Extended.Gui.Controls
{
    public class Image : ContentControl
    {
        public Image()
        {
        }

        public Image(TextureAtlases.TextureRegion2D image)
        {
            Image = image;
        }

        public string Text
        {
            get => ContentText;
            set => Content = value;
        }

        /// <summary>
        /// Without an ImageSize the picture fills the control, keeping its proportions.
        /// </summary>
        internal override Size2 GetNaturalImageSize(Rectangle target)
        {
            var size = Image.Size;
            if (size.Width <= 0 || size.Height <= 0 || target.Width <= 0 || target.Height <= 0)
                return size;
            var scale = Math.Min(target.Width / size.Width, target.Height / size.Height);
            return new Size2(size.Width * scale, size.Height * scale);
        }
    }
}
