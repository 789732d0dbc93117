/*
 * Pairs an entity's numeric handle with its entity type. The constructor sets both, and both stay
 * writable afterwards.
 */
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Components
{
    public class HandleComponent
    {
        public HandleComponent(long handle, EntityType pcType)
        {
            Handle = handle;
            EntityType = pcType;
        }

        public long Handle { get; set; }
        public EntityType EntityType { get; set; }
    }
}
