/*
 * Links a character to its current target. Target and Position are read through Character.Target
 * on every access, while IsDirty is only a flag stored here.
 */
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Components
{
    public class TargetComponent
    {
        public ICharacter Character { get; set; }
        public bool IsDirty { get; set; }
        public Vector2 Position => Character.Target.Position;
        public ICharacter Target => Character.Target;

        public TargetComponent(ICharacter character)
        {
            Character = character;
        }
    }
}
