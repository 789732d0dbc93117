using Microsoft.Xna.Framework;
using MonoGame.Extended.Collisions;

using  Fenmevan.WorldContent;
using System;

namespace Fenmevan.Entities.Components
{
	public class CollisionComponent
	{
		/// <summary>
		/// Returns the character's position
		/// </summary>
		public Vector2 Position
		{
			get
			{
				return Character.Position;
			}
		}
		public byte Z { get { return this.Character.Z; } }

		public bool IsStatic { get; set; }


		/// <summary>
		/// Returns the direction
		/// </summary>
		public Vector2 Direction
		{
			get { return Character.Direction; }
		}

		/// <summary>
		/// Returns the character assigned to this component
		/// </summary>
		public ICharacter Character { get; set; }

		/// <summary>
		/// Occures when collision is triggered between this entity and another entity
		/// </summary>
		/// <FirstParam>This target</FirstParam>
		/// <SecondParam>Collided with</SecondParam>
		/// <ThirdParam>Depth of intersection</ThirdParam>
		public event Action<CollisionComponent, CollisionComponent, Vector2> Collision;


		/// <summary>
		/// Only the character whose name matches the account's player is dynamic; all others are
		/// static.
		/// </summary>
		public CollisionComponent(ICharacter character)
		{

			if (character.Name == Account.Instance.Player.Name)
				IsStatic = false;
			else
				IsStatic = true;
			this.Character = character;


		}

		/// <summary>
		/// Triggers the collision event
		/// </summary>
		/// <param name="bodyA"></param>
		/// <param name="bodyB"></param>
		/// <param name="depth"></param>
		public void OnCollision(CollisionComponent bodyA, CollisionComponent bodyB, Vector2 depth)
		{
			// bodyA must belong to an entity with a PlayerComponent, or this throws. The flag is
			// set before subscribers run, so they see it.
			var playerComponent = bodyA.Character.Entity.Get<PlayerComponent>();
			playerComponent.Collision = true;
			Collision?.Invoke(bodyA, bodyB, depth);
		}

		internal void Reset()
		{
			IsStatic = false;
		}
	}
}
