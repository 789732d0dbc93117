// Replacement of MonoGame.Extended written for this project: the components of one type, by entity id.
using System;
using MonoGame.Extended.Collections;

namespace MonoGame.Extended.Entities
{
    public abstract class ComponentMapper
    {
        protected ComponentMapper(Type componentType)
        {
            ComponentType = componentType;
        }

        public Type ComponentType { get; }

        public abstract bool Has(int entityId);

        /// <summary>Raises EntityRemoved while the component is still there, then drops it.</summary>
        internal abstract void Delete(int entityId);
    }

    public class ComponentMapper<T> : ComponentMapper where T : class
    {
        private readonly object _lock = new object();

        public ComponentMapper()
            : base(typeof(T))
        {
        }

        public Bag<T> Components { get; } = new Bag<T>();

        /// <summary>Once for each entity a component of this type is put on.</summary>
        public event EventHandler<int> EntityAdded;

        /// <summary>Once for each entity whose component goes, before it goes.</summary>
        public event EventHandler<int> EntityRemoved;

        /// <summary>The entity's component, or null when it has none.</summary>
        public T Get(int entityId)
        {
            return Components[entityId];
        }

        public override bool Has(int entityId)
        {
            return Components[entityId] != null;
        }

        /// <summary>
        /// Puts the component on the entity, in place of one it had; EntityAdded is raised only
        /// when the entity had none.
        /// </summary>
        public void Put(int entityId, T component)
        {
            bool added;
            lock (_lock)
            {
                added = !Has(entityId);
                Components[entityId] = component;
            }
            if (added)
                EntityAdded?.Invoke(this, entityId);
        }

        internal override void Delete(int entityId)
        {
            if (!Has(entityId))
                return;
            EntityRemoved?.Invoke(this, entityId);
            lock (_lock)
                Components[entityId] = null;
        }
    }

    public interface IComponentMapperService
    {
        ComponentMapper<T> GetMapper<T>() where T : class;
    }

    /// <summary>
    /// One mapper per component type, shared by the entities and the systems of a world.
    /// </summary>
    public class ComponentManager : IComponentMapperService
    {
        private readonly object _lock = new object();
        private readonly System.Collections.Generic.Dictionary<Type, ComponentMapper> _mappers =
            new System.Collections.Generic.Dictionary<Type, ComponentMapper>();

        public ComponentMapper<T> GetMapper<T>() where T : class
        {
            lock (_lock)
            {
                if (!_mappers.TryGetValue(typeof(T), out var mapper))
                {
                    mapper = new ComponentMapper<T>();
                    _mappers.Add(typeof(T), mapper);
                }
                return (ComponentMapper<T>)mapper;
            }
        }

        internal ComponentMapper GetMapper(Type componentType)
        {
            lock (_lock)
                return _mappers.TryGetValue(componentType, out var mapper) ? mapper : null;
        }

        internal ComponentMapper[] Mappers
        {
            get
            {
                lock (_lock)
                {
                    var mappers = new ComponentMapper[_mappers.Count];
                    _mappers.Values.CopyTo(mappers, 0);
                    return mappers;
                }
            }
        }
    }
}
