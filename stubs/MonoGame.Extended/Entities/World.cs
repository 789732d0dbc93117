// Replacement of MonoGame.Extended written for this project: the entities and the systems that
// update and draw them.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Entities.Systems;

namespace MonoGame.Extended.Entities
{
    public class World : SimpleDrawableGameComponent
    {
        private readonly List<EntitySystem> _systems = new List<EntitySystem>();
        private readonly List<IUpdateSystem> _updateSystems = new List<IUpdateSystem>();
        private readonly List<IDrawSystem> _drawSystems = new List<IDrawSystem>();

        internal World()
        {
            ComponentManager = new ComponentManager();
            EntityManager = new EntityManager(ComponentManager);
        }

        public ComponentManager ComponentManager { get; }
        public EntityManager EntityManager { get; }

        internal void RegisterSystem(ISystem system)
        {
            if (system is EntitySystem entitySystem)
                _systems.Add(entitySystem);
            if (system is IUpdateSystem updateSystem)
                _updateSystems.Add(updateSystem);
            if (system is IDrawSystem drawSystem)
                _drawSystems.Add(drawSystem);
            system.Initialize(this);
        }

        public Entity CreateEntity(object tag = null)
        {
            return EntityManager.Create(tag);
        }

        /// <summary>The update system of type T, or null when there is none.</summary>
        public T GetUpdateSystem<T>() where T : class
        {
            return _updateSystems.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Removes the destroyed entities, gives each system the entities that match its
        /// aspect, then runs the update systems in the order they were added.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            EntityManager.Update();
            var entityIds = EntityManager.EntityIds;
            foreach (var system in _systems)
                system.Refresh(ComponentManager, entityIds);
            foreach (var system in _updateSystems)
                system.Update(gameTime);
        }

        /// <summary>Runs the draw systems in the order they were added.</summary>
        public override void Draw(GameTime gameTime)
        {
            foreach (var system in _drawSystems)
                system.Draw(gameTime);
        }
    }

    public class WorldBuilder
    {
        private readonly List<ISystem> _systems = new List<ISystem>();

        public WorldBuilder AddSystem(ISystem system)
        {
            _systems.Add(system);
            return this;
        }

        /// <summary>A world with the systems added, each initialized with the world's mappers.</summary>
        public World Build()
        {
            var world = new World();
            foreach (var system in _systems)
                world.RegisterSystem(system);
            return world;
        }
    }
}
