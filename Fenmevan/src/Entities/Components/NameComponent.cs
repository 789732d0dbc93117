/*
 * Holds a character's name and type, and lazily measures the name's on-screen width in the small
 * font.
 */
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Components
{
    public class NameComponent
    {
        private float _width;
        public string Name { get; set; }
        public EntityType PcType { get; set; }
        public ICharacter Character { get; set; }
        public float Width
        {
            get
            {
                // A width of 0 means not measured yet. After the first measurement the value is
                // cached, so later changes to Name do not update Width.
                if (_width == 0)
                    _width = GameConfig.Fonts["smallFont"].MeasureString(Name, Microsoft.Xna.Framework.Vector2.One).Width;

                return _width;
            }
        }

        public NameComponent(ICharacter character)
        {
            Name = character.Name;
            PcType = character.EntityType;
            Character = character;
        }
    }
}
