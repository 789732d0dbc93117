/*
 * Holds the attack effects launched by one character, with a lock around the list so adding,
 * copying and pruning can come from different callers. AddAttack starts each new effect at the
 * attacker's sprite center, giving it its own sprite built from a factory loaded once in the
 * constructor. GetAttacks hands out a copy for iteration outside the lock, and Reset removes
 * effects whose IsAttacking has become false.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.Animations;
using MonoGame.Extended.Animations.SpriteSheets;
using Fenmevan.Entities.Helpers;
using System.Collections.Generic;

using Fenmevan.Utils.Const;

namespace Fenmevan.Entities.Components
{
	public class AttackComponentCollection
	{
		private Game _game;
		private SpriteSheetAnimationFactory _attackSpriteFactory;




		#region Properties

		public WorldContent.ICharacter Character { get; internal set; }
		public List<AttackComponent> AttackCollection { get; set; }

		#endregion

		private object _attackLock = new object();

		public AttackComponentCollection(Game game, WorldContent.ICharacter character)
		{
			this.AttackCollection = new List<AttackComponent>();
			this._game = game;
			this.Character = character;
			_attackSpriteFactory = AnimationHelper.LoadAttackAnimations(_game);
		}

		public void AddAttack(MonoGame.Extended.Entities.Entity targetEntity, AttackAnimation[] animations)
		{

			Vector2 position = Character.Entity.Get<MonoGame.Extended.Transform2>().Position;

			Vector2 attackerCenter = Character.Entity.Get<AnimationComponent>().GetCenter();
			AnimatedSprite sprite = new AnimatedSprite(_attackSpriteFactory);
			AttackComponent attackComponent = new AttackComponent(targetEntity, attackerCenter, sprite, animations);


			lock (_attackLock)
			{
				AttackCollection.Add(attackComponent);
			}

		}

		/// <summary>
		/// Returns a copy, so callers can iterate while attacks are added or removed.
		/// </summary>
		internal AttackComponent[] GetAttacks()
		{
			lock (_attackLock)
			{
				AttackComponent[] attackers = AttackCollection.ToArray();
				return attackers;
			}

		
		}

		/// <summary>
		/// Iterates backwards so that RemoveAt does not shift entries that are still to be checked.
		/// </summary>
		internal void Reset()
		{
			lock (_attackLock)
			{
				//Remove any attack that is done that way they don't play over and over
				for (int i = AttackCollection.Count - 1; i >= 0; i--)
				{
					
						if(!AttackCollection[i].IsAttacking)
						AttackCollection.RemoveAt(i);
			


				}
			}
		}
	}
}
