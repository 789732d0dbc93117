// Replacement of MonoGame.Extended written for this project: creates entities and removes the
// destroyed ones.
using System.Collections.Generic;

namespace MonoGame.Extended.Entities
{
    public class EntityManager
    {
        private readonly object _lock = new object();
        private readonly ComponentManager _componentManager;
        private readonly List<Entity> _entities = new List<Entity>();
        private readonly HashSet<Entity> _destroyed = new HashSet<Entity>();
        private int _nextId;

        public EntityManager(ComponentManager componentManager)
        {
            _componentManager = componentManager;
        }

        /// <summary>
        /// A copy of the living entities, destroyed ones included until the world's next
        /// update, so that destroying while enumerating is safe.
        /// </summary>
        public IEnumerable<Entity> Entities
        {
            get
            {
                lock (_lock)
                    return _entities.ToArray();
            }
        }

        public Entity Create(object tag = null)
        {
            lock (_lock)
            {
                // Ids are not reused, so an entity kept after its removal finds no components.
                var entity = new Entity(_nextId++, this, _componentManager) { Tag = tag };
                _entities.Add(entity);
                return entity;
            }
        }

        internal void Destroy(Entity entity)
        {
            lock (_lock)
                _destroyed.Add(entity);
        }

        /// <summary>
        /// Removes the destroyed entities: each mapper holding a component of one raises
        /// EntityRemoved before the component is dropped.
        /// </summary>
        internal void Update()
        {
            Entity[] destroyed;
            lock (_lock)
            {
                if (_destroyed.Count == 0)
                    return;
                destroyed = new Entity[_destroyed.Count];
                _destroyed.CopyTo(destroyed);
                _destroyed.Clear();
            }
            var mappers = _componentManager.Mappers;
            foreach (var entity in destroyed)
            {
                foreach (var mapper in mappers)
                    mapper.Delete(entity.Id);
                lock (_lock)
                    _entities.Remove(entity);
            }
        }

        internal int[] EntityIds
        {
            get
            {
                lock (_lock)
                {
                    var ids = new int[_entities.Count];
                    for (var i = 0; i < ids.Length; i++)
                        ids[i] = _entities[i].Id;
                    return ids;
                }
            }
        }
    }
}
