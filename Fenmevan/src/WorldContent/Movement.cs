using Microsoft.Xna.Framework;
using MonoGame.Extended;

namespace Fenmevan.WorldContent
{
    /// <summary>
    /// One queued step of a character, from StartPosition to EndPosition. It is a class because the
    /// collision and movement systems change the step at the head of the queue in place.
    /// </summary>
    public class Movement
    {
        public Vector2 StartPosition { get; set; }
        public Vector2 EndPosition { get; set; }
        public Vector2 Direction { get; set; }
        public float Speed { get; set; }
        public bool ProcessCollision { get; set; }

        public Movement(Vector2 startPosition, Vector2 endPosition, Vector2 direction, float speed)
        {
            StartPosition = startPosition;
            EndPosition = endPosition;
            Direction = direction;
            Speed = speed;
        }

        /// <summary>
        /// Takes the step at the head of the character's queue off it. With moveToEnd the drawn
        /// position jumps to where that step ends, as AnimationComponent does when it drops the
        /// queue, so a cancelled walk does not stop between two tiles.
        /// </summary>
        public void Dequeue(ICharacter character, bool moveToEnd)
        {
            if (!character.Movements.TryDequeue(out Movement movement) || !moveToEnd)
                return;
            var transform = character.Entity?.Get<Transform2>();
            if (transform == null)
                return;
            transform.Position = movement.EndPosition;
            character.AbsolutePosition = transform.Position;
        }
    }
}
