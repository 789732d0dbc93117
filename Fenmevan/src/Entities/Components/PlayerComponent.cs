/*
 * Adapts a character to MonoGame.Extended's IMovable. Direction, Position, Z, Speed, IsMoving and
 * Movements pass straight through to Character, so writes here change the character itself.
 * Velocity, walk, collision, tile, distance, jump and key fields live only in this component. Tile
 * is copied from the character once, at construction, and is not synced afterwards.
 */
using Microsoft.Xna.Framework;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System.Collections.Concurrent;

namespace Fenmevan.Entities.Components
{
    public class PlayerComponent : MonoGame.Extended.IMovable
    {
        public PositionDelegate PositionDelegate;
        public string Handle => Character.Handle.ToString();
        public ICharacter Character { get; set; }
        public EntityType PcType => Character.EntityType;
        /// <summary>
        /// The setter writes only when the value differs, so setting the current direction again
        /// leaves Character.Direction untouched.
        /// </summary>
        public Vector2 Direction { get { return Character.Direction; } set { if (Character.Direction != value) Character.Direction = value; } }
        public Vector2 Position { get { return Character.Position; } set { Character.Position = value; } }
        public byte Z { get { return Character.Z; } set { Character.Z = value; } }
        public Vector2 Velocity { get; set; }
        public float WalkTime { get; set; }
        public float Speed { get { return Character.Speed; } set { Character.Speed = value; } }
        public bool Collision { get; internal set; }
        public bool IsTransitioning { get; internal set; }
        public int Tile { get; set; }
        public int PreviousTile { get; internal set; }
        public bool IsMoving { get { return Character.IsMoving; } set { Character.IsMoving = value; } }
        /// <summary>
        /// Returns the character's own queue object, so items queued here are seen by the
        /// character.
        /// </summary>
        public ConcurrentQueue<Movement> Movements { get { return Character.Movements; } set { Character.Movements = value; } }
        public float Distance { get; set; }
        public bool IsJumping { get; internal set; }
        public Vector2 JumpVelocity { get; internal set; }
        public Direction KeyPress { get; internal set; }
        public Vector2 JumpPosition { get; internal set; }

        public PlayerComponent(ICharacter character)
        {
            Character = character;
            Tile = (int)character.Tile;
        }
    }
}
