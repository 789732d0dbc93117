// Replacement of MonoGame.Extended written for this project: an entity, a tag with components.
namespace MonoGame.Extended.Entities
{
    public class Entity
    {
        private readonly EntityManager _entityManager;
        private readonly ComponentManager _componentManager;

        internal Entity(int id, EntityManager entityManager, ComponentManager componentManager)
        {
            Id = id;
            _entityManager = entityManager;
            _componentManager = componentManager;
        }

        public int Id { get; }
        public object Tag { get; set; }

        /// <summary>Puts the component on, keyed by T; it can be read back at once.</summary>
        public void Attach<T>(T component) where T : class
        {
            _componentManager.GetMapper<T>().Put(Id, component);
        }

        /// <summary>The component of type T, or null when the entity has none.</summary>
        public T Get<T>() where T : class
        {
            return _componentManager.GetMapper<T>().Get(Id);
        }

        public void Detach<T>() where T : class
        {
            _componentManager.GetMapper<T>().Delete(Id);
        }

        /// <summary>Removes the entity at the world's next update; calling it again changes nothing.</summary>
        public void Destroy()
        {
            _entityManager.Destroy(this);
        }
    }
}
