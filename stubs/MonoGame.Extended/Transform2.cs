// Replacement of MonoGame.Extended written for this project: position, rotation and scale of an entity.
using Microsoft.Xna.Framework;

namespace MonoGame.Extended
{
    public interface IMovable
    {
        Vector2 Position { get; set; }
    }

    public class Transform2 : IMovable
    {
        public Transform2(Vector2? position = null, float rotation = 0, Vector2? scale = null)
        {
            Position = position ?? Vector2.Zero;
            Rotation = rotation;
            Scale = scale ?? Vector2.One;
        }

        public Vector2 Position { get; set; }
        public float Rotation { get; set; }
        public Vector2 Scale { get; set; }

        public Vector2 GetPosition()
        {
            return Position;
        }
    }
}
