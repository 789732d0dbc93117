// Replacement of MonoGame.Extended written for this project: which entities a system works on.
using System;

namespace MonoGame.Extended.Entities
{
    public static class Aspect
    {
        /// <summary>Entities that have a component of every one of these types.</summary>
        public static AspectBuilder All(params Type[] types)
        {
            return new AspectBuilder(types);
        }
    }

    public class AspectBuilder
    {
        private readonly Type[] _allTypes;
        private ComponentMapper[] _mappers;

        public AspectBuilder(Type[] allTypes)
        {
            _allTypes = allTypes;
        }

        internal bool IsInterested(ComponentManager componentManager, int entityId)
        {
            if (_mappers == null)
                _mappers = new ComponentMapper[_allTypes.Length];
            for (var i = 0; i < _mappers.Length; i++)
            {
                // A type nothing has been attached as yet has no mapper; look again next time.
                var mapper = _mappers[i] ?? (_mappers[i] = componentManager.GetMapper(_allTypes[i]));
                if (mapper == null || !mapper.Has(entityId))
                    return false;
            }
            return true;
        }
    }
}
