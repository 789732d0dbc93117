/*
 * Gives a character or world object a light radius. The position is read through a delegate, so
 * the light follows its owner.
 */
using Microsoft.Xna.Framework;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System;

namespace Fenmevan.Entities.Components
{
    public class LightComponent
    {
        Func<Vector2> _position;
        int _intensity;

        public Vector2 Position => _position();
        public int Radius { get { return _intensity; } set { _intensity = value; } }

        public LightComponent(ICharacter character)
        {
            _position = character.GetPosition;
            _intensity = 0;

            // The local player gets 350 with necklace item 12002 equipped and 250 otherwise. NPCs,
            // bosses, realm bosses and other players get 250. Every other entity type keeps 0.
            if (character == Account.Instance.Player)
            {
                var player = (Player)character;

                if (player.Inventory.GetEquip()[EquipSlot.Necklace].Id == 12002)
                    _intensity = 350;
                else
                    _intensity = 250;
            }
            else if ((character.EntityType == EntityType.NPC || character.EntityType == EntityType.Boss || character.EntityType == EntityType.RealmBoss) || character.EntityType == EntityType.Player)
                _intensity = 250;
        }

        /// <summary>
        /// The radius is taken once from the object. Later changes to its LightRadius are not
        /// picked up.
        /// </summary>
        public LightComponent(IInteresting interesting)
        {
            _position = interesting.GetPosition;
            _intensity = interesting.LightRadius;
        }
    }
}
