using System;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.ViewportAdapters;
using Fenmevan.Utils;

namespace Fenmevan
{
    /// <summary>
    /// The world camera. Position is the top-left world point of the view, and the view spans the
    /// adapter's virtual size divided by ViewportScale. While it follows a position it keeps that
    /// position centred, without showing anything outside the map.
    /// </summary>
    public class Camera
    {
        private ViewportAdapter _viewportAdapter;
        private PositionDelegate _followPosition;

        public Camera(Game game, ViewportAdapter viewportAdapter)
        {
            _viewportAdapter = viewportAdapter;
        }

        public Vector2 Position { get; set; }

        /// <summary>
        /// World pixels are drawn this many times larger; 2 shows half the virtual width of world.
        /// </summary>
        public float ViewportScale { get; set; } = 1f;

        /// <summary>
        /// The map size in tiles.
        /// </summary>
        public Size2 MapSize { get; set; }

        /// <summary>
        /// The part of the world in view, in world pixels.
        /// </summary>
        public Rectangle MapRectangle => new Rectangle((int)Position.X, (int)Position.Y,
            (int)(_viewportAdapter.VirtualWidth / ViewportScale), (int)(_viewportAdapter.VirtualHeight / ViewportScale));

        public void SetViewPortAdapter(ViewportAdapter viewportAdapter)
        {
            _viewportAdapter = viewportAdapter;
        }

        public void FollowPosition(PositionDelegate position)
        {
            _followPosition = position;
        }

        public void RemoveFollowPosition()
        {
            _followPosition = null;
        }

        /// <summary>
        /// Centres the view on position, then pushes it back inside the map. A map smaller than
        /// the view is shown from its top-left corner.
        /// </summary>
        public void LookAt(Vector2 position)
        {
            var view = MapRectangle.Size.ToVector2();
            var last = new Vector2(MapSize.Width, MapSize.Height) * GameConfig.PixelSize - view;
            var topLeft = position - view / 2f;
            Position = new Vector2(MathHelper.Clamp(topLeft.X, 0, Math.Max(0, last.X)), MathHelper.Clamp(topLeft.Y, 0, Math.Max(0, last.Y)));
        }

        /// <summary>
        /// Moves the world so that Position lands on the origin; MainScreen's projection does the
        /// scaling.
        /// </summary>
        public Matrix GetViewMatrix()
        {
            return Matrix.CreateTranslation(-Position.X, -Position.Y, 0);
        }

        public void Update(GameTime gameTime)
        {
            if (_followPosition != null)
                LookAt(_followPosition());
        }
    }
}
