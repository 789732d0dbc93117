/*
 * Finds the World's entities through the IHandle each one carries as its Tag. It looks up
 * characters by handle or name, sprites by type and handle, and animations by their parent
 * character. Picking under the pointer ranks the candidates by range and kind. Removal is
 * deferred: DestroyAll only sets CanDestroy, and Update destroys the flagged entities.
 * EntityRenderer holds the lock returned by GetLock around Update and the World update, and the
 * animation, sprite and DestroyAll methods here take the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Fenmevan;
using Fenmevan.WorldContent;
using Fenmevan.Map;
using MonoGame.Extended.Entities;
using MonoGame.Extended;
using Fenmevan.Utils;
using EntityType = Fenmevan.Utils.Const.EntityType;

namespace Fenmevan.Entities
{
    public class HandleManager
    {
        private Game _game;

        private World _world;

        public HandleManager(Game game, World world)
        {
            _game = game;
            _world = world;
        }

        internal void DestroyAll()
        {
            // Only marks entities; nothing is removed until Update runs.
            lock (_entityLock)
            {
                foreach (var entity in _world.EntityManager.Entities)
                {
                    // Every entity must carry a non-null IHandle Tag. Any other Tag throws
                    // InvalidCastException here and in every loop below, and a null Tag throws
                    // NullReferenceException.
                    IHandle handle = (IHandle)entity.Tag;
                    handle.CanDestroy = true;
                }
            }
        }
        /// <summary>
        /// Gets an entity at the pointer position
        /// uses bounds to check if the pointer is within the sprite
        /// left mouse down
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        internal IHandle GetEntityAtPosition(Vector2 position)
        {
            if (Account.Instance.Player == null)
                return null;

            // Range is measured from the local player to the pointer, not to each entity, so it is
            // the same for every entity in one call.
            Vector2 pos = Account.Instance.Player.Position;

            IHandle first = null;
            IHandle second = null;
            IHandle third = null;

            foreach (var entity in _world.EntityManager.Entities)
            {
                IHandle handle = (IHandle)entity.Tag;
                ICharacter character = entity.Tag as ICharacter;
                IInteresting sprite = entity.Tag as IInteresting;

                // Candidates: first is the earliest selectable IInteresting under the pointer and
                // second the earliest dead player, both only while the pointer is within 100 of
                // the player. Third is any living character under the pointer at any range, and a
                // later match replaces an earlier one.
                Rectangle rect = handle.GetBounds(false);

                if (character != null && character.IsAlive && rect.Contains(position))
                    third = handle;

                if (pos.WithinDistance(position, 100))
                {
                    if (first == null && sprite != null && sprite.IsSelectable && rect.Contains(position))
                        first = handle;

                    // Map actions are checked on each in-range iteration. A true result ends the
                    // search with null even if a candidate was already found, and when there are
                    // no entities the check never runs.
                    MapRenderer mapRenderer = _game.Services.GetService<MapRenderer>();
                    bool result = mapRenderer.GetMapActions(position, _game);
                    if (result == true)
                        return null;

                    if (second == null && character != null && !character.IsAlive && character.EntityType == EntityType.Player && rect.Contains(position))
                        second = handle;

                }
            }
            // Priority example: a pointer 80 from the player over a selectable loot sprite and a
            // dead player returns the loot. At 150 over a living monster only third is set, so the
            // monster is returned.
            if (first != null)
                return first;
            if (second != null)
                return second;
            if (third != null)
                return third;

            return null;
        }

        public SpriteAnimation GetAnimation(ICharacter character, short animationId)
        {
            lock(_entityLock)
            {
                foreach (var entity in _world.EntityManager.Entities)
                {
                    IHandle handle = (IHandle)entity.Tag;
                    if (handle is SpriteAnimation)
                    {
                        SpriteAnimation animation = (SpriteAnimation)handle;
                        // Returns the first animation whose Parent has the character's handle and
                        // whose Id matches, and character must not be null.
                        if (animation.Parent != null && animation.Parent.Handle == character.Handle && animation.Id == animationId)
                            return animation;
                    }
                }
            }

            return null;
        }

        public List<SpriteAnimation> GetAnimations(ICharacter character)
        {
            List<SpriteAnimation> array = new List<SpriteAnimation>();

            lock (_entityLock)
            {
                foreach (var entity in _world.EntityManager.Entities)
                {
                    IHandle handle = (IHandle)entity.Tag;
                    if (handle is SpriteAnimation)
                    {
                        SpriteAnimation animation = (SpriteAnimation)handle;
                        // Collects every animation parented to the character, in entity order, and
                        // the list is empty when there are none.
                        if (animation.Parent != null && animation.Parent.Handle == character.Handle)
                            array.Add(animation);
                    }
                }
            }

            return array;
        }

        /// <summary>
        /// gets an ICharacter from the handleId
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        internal ICharacter GetCharacter(long handle)
        {
            // Both GetCharacter overloads take no lock, unlike the animation and sprite lookups,
            // and each returns the first match or null.
            foreach (var entity in _world.EntityManager.Entities)
            {
                IHandle iHandle = (IHandle)entity.Tag;
                ICharacter charHandle = iHandle as ICharacter;

                if (charHandle != null && charHandle.Handle == handle)
                    return charHandle;
            }

            return null;
        }

        /// <summary>
        /// gets an ICharacter from the name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal ICharacter GetCharacter(string name)
        {
            foreach (var entity in _world.EntityManager.Entities)
            {
                IHandle iHandle = (IHandle)entity.Tag;
                ICharacter charHandle = iHandle as ICharacter;

                if (charHandle != null && charHandle.Name == name)
                    return charHandle;
            }

            return null;
        }


        /// <summary>
        /// Shared with EntityRenderer through GetLock.
        /// </summary>
        private object _entityLock = new object();

        public object GetLock()
        {
            return _entityLock;
        }

        /// <summary>
        /// gets an IInteresting from the handle id,
        /// not from this renderer and not an ICharacter thought.
        /// this function gets from the handle of IInteresting
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="entityType"></param>
        /// <returns></returns>
        internal IInteresting GetSprite(int handle, EntityType entityType)
        {
            lock(_entityLock)
            {
                foreach (var entity in _world.EntityManager.Entities)
                {
                    IHandle iHandle = (IHandle)entity.Tag;
                    // The first entity that matches both type and handle ends the search. If it is
                    // not an IInteresting, null is returned without searching further.
                    if (iHandle.EntityType == entityType && iHandle.Handle == handle)
                    {
                        IInteresting interesting = iHandle as IInteresting;
                        return interesting;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// updates the handle
        /// automaticall deletes the added sprite from the room
        /// when the flag to CanDestroy is True.
        /// Just remove the component from the world and Destroy to remove it
        /// </summary>
        /// <param name="gameTime"></param>
        internal void Update(GameTime gameTime)
        {
            // Takes no lock itself; EntityRenderer.Update calls it while holding the lock.
            foreach (var entity in _world.EntityManager.Entities)
            {
                IHandle iHandle = (IHandle)entity.Tag;
                // Each entity whose IHandle has CanDestroy set is destroyed, whatever its type.
                if (iHandle.CanDestroy)
                {
                    entity.Destroy();
                }
            }
        }
    }
}
