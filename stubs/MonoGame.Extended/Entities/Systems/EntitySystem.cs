// Replacement of MonoGame.Extended written for this project: the systems a world runs.
using Microsoft.Xna.Framework;
using MonoGame.Extended.Collections;

namespace MonoGame.Extended.Entities.Systems
{
    /// <summary>
    /// Unlike the library's ISystem, this one does not extend IDisposable, so systems have no
    /// Dispose.
    /// </summary>
    public interface ISystem
    {
        void Initialize(World world);
    }

    public interface IUpdateSystem : ISystem
    {
        void Update(GameTime gameTime);
    }

    public interface IDrawSystem : ISystem
    {
        void Draw(GameTime gameTime);
    }

    public abstract class EntitySystem : ISystem
    {
        private readonly AspectBuilder _aspect;

        protected EntitySystem(AspectBuilder aspect)
        {
            _aspect = aspect;
        }

        /// <summary>The ids of the entities that matched the aspect at the last world update.</summary>
        public Bag<int> ActiveEntities { get; } = new Bag<int>();

        public void Initialize(World world)
        {
            Initialize(world.ComponentManager);
        }

        public abstract void Initialize(IComponentMapperService mapperService);

        internal void Refresh(ComponentManager componentManager, int[] entityIds)
        {
            ActiveEntities.Clear();
            foreach (var id in entityIds)
                if (_aspect.IsInterested(componentManager, id))
                    ActiveEntities.Add(id);
        }
    }

    public abstract class EntityUpdateSystem : EntitySystem, IUpdateSystem
    {
        protected EntityUpdateSystem(AspectBuilder aspect)
            : base(aspect)
        {
        }

        public abstract void Update(GameTime gameTime);
    }

    public abstract class EntityDrawSystem : EntitySystem, IDrawSystem
    {
        protected EntityDrawSystem(AspectBuilder aspect)
            : base(aspect)
        {
        }

        public abstract void Draw(GameTime gameTime);
    }

    /// <summary>An update system that processes its entities one by one.</summary>
    public abstract class EntityProcessingSystem : EntityUpdateSystem
    {
        protected EntityProcessingSystem(AspectBuilder aspect)
            : base(aspect)
        {
        }

        public override void Update(GameTime gameTime)
        {
            // Unlike the library's EntityProcessingSystem, no Begin or End hook is called around
            // this loop.
            foreach (var entityId in ActiveEntities)
                Process(gameTime, entityId);
        }

        public abstract void Process(GameTime gameTime, int entityId);
    }
}
