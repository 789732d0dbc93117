// Replacement of MonoGame.Extended written for this project: an image that cycles through its
// frames (a walking hero), one frame every 0.2 seconds.
using MonoGame.Extended.TextureAtlases;

namespace MonoGame.Extended.Gui.Controls
{
    public class AnimatedImage : Image
    {
        private const float FrameDuration = 0.2f;

        private TextureRegion2D[] _imageArray;
        private float _frameTime;
        private int _frameIndex;

        public TextureRegion2D[] ImageArray
        {
            get => _imageArray;
            set
            {
                _imageArray = value;
                _frameIndex = 0;
                _frameTime = 0;
                Image = value != null && value.Length > 0 ? value[0] : null;
            }
        }

        public override void Update(IGuiContext context, float deltaSeconds)
        {
            var frames = _imageArray;
            if (frames != null && frames.Length > 1)
            {
                _frameTime += deltaSeconds;
                while (_frameTime >= FrameDuration)
                {
                    _frameTime -= FrameDuration;
                    _frameIndex = (_frameIndex + 1) % frames.Length;
                }
                Image = frames[_frameIndex];
            }
            base.Update(context, deltaSeconds);
        }
    }
}
