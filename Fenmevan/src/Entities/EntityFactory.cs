/*
 * Builds entities in the game world for characters and for interesting map objects, attaching the
 * components each kind needs and then storing the new entity back on its source object. Character
 * creation runs under a lock and first destroys any entity the character already had. Which extra
 * components a character gets depends on its entity type and on whether it is the account's own
 * player. Interesting objects get a sprite, a light and a transform whose position is shifted
 * according to their rotation.
 */
using Fenmevan.Entities.Components;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Tiled;
using System;

namespace Fenmevan.Entities
{
    public class EntityFactory
    {
        private Game _game;
        private readonly World _world;
        /// <summary>
        /// Serializes CreateCharacter calls, so the destroy-then-create sequence for a character
        /// never overlaps with another character creation.
        /// </summary>
        private object _lock = new object();

        public EntityFactory(World world, Game game, HandleManager manager)
        {
            _world = world;
            _game = game;
        }

        public void LoadContent(TiledMap map)
        {
        }
        public Entity CreateCharacter(ICharacter character)
        {
            lock (_lock)
            {
                // Characters spawned here start out protected from destruction. A character made
                // again (the hero, at each map load) clears the flag its old entity was destroyed
                // by, so that entity goes now.
                character.Entity?.Destroy();
                character.CanDestroy = false;
                Entity entity = _world.CreateEntity(character);
                try
                {
                    entity.Attach(new HandleComponent(character.Handle, character.EntityType));
                    entity.Attach(new MonoGame.Extended.Transform2(character.Position));
                    entity.Attach(new AnimationComponent(_game, character));
                    entity.Attach(new CollisionComponent(character));
                    entity.Attach(new PlayerComponent(character));
                    entity.Attach(new NameComponent(character));
                    entity.Attach(new ChatTextComponent(character));
                    entity.Attach(new RisingTextComponent());
                    entity.Attach(new AttackComponentCollection(_game, character));
                    entity.Attach(new EmoteComponent(character));
                    // NPCs get no health component, so only the other entity types carry health.
                    if (character.EntityType != EntityType.NPC)
                        entity.Attach(new HealthComponent(character));
                    // Buttons go only to the account's own player, matched by handle; the cast to
                    // Player relies on the type check before it.
                    if (character.EntityType == EntityType.Player && Account.Instance.Player.Handle == character.Handle)
                        entity.Attach(new ButtonComponent(_game, (Player)character));
                    entity.Attach(new LightComponent(character));

                    // The local player is matched here by name rather than by handle; it also gets
                    // targeting and is bound to the game controls. Both casts assume these
                    // concrete types.
                    if(Account.Instance.Player.Name == character.Name)
                    {
                        entity.Attach(new TargetComponent(character));
                        var fenmevan = (FenmevanGame)_game;
                        fenmevan.GameControls.Attach((Player)character);

                    }
                    // The entity is linked last, after every attach has succeeded; if one throws,
                    // the entity is still returned but character.Entity keeps its earlier value.
                    character.Entity = entity;
                }
                catch (Exception exc)
                {
                }
                return entity;
            }
        }
        public Entity CreateInteresting(IInteresting interesting)
        {
            Entity entity = _world.CreateEntity(interesting);
            try
            {
                entity.Attach(new HandleComponent(interesting.Handle, interesting.EntityType));
                var position = interesting.Position + new Vector2(10, 10);
                var rotationRatio = (int)(interesting.Rotation / (Math.PI / 2));
                // Rotation is in radians. At rotation 0 this gives (X+10-10, Y+10-10), the
                // original position. At π/2 it gives (X+20, Y), so the offset follows the object's
                // turn.
                var x =  -10 * Math.Cos(interesting.Rotation) + 10 * Math.Sin(interesting.Rotation) + position.X;
                var y = -10 * Math.Cos(interesting.Rotation) - 10 * Math.Sin(interesting.Rotation) + position.Y;
                position = new Vector2((float)x, (float)y);
                entity.Attach(new MonoGame.Extended.Transform2(position, interesting.Rotation, interesting.Scale));
                entity.Attach(new SpriteComponent(interesting));
                entity.Attach(new LightComponent(interesting));
                // As with characters, the entity is linked only when every attach succeeded.
                interesting.Entity = entity;
            }
            catch (Exception exc)
            {

            }
            return entity;
        }
    }
}
