using System;
using System.Collections.Generic;

namespace Fenmevan.Database
{
    /// <summary>
    /// Ability definition; property names are lower case, matching the data they are filled from.
    /// </summary>
    public class AbilityData
    {
        public Int16 id { get; set; }                   //A unique, primary identifier
        public string className { get; set; }           //Class Name that the ability belongs to
        public string name { get; set; }                //Display name of ability
        public string helpLine { get; set; }            //Shows up in the help of other abilities
        public string desc { get; set; }                //Shows up in the desc. of this ability.
        public Int16 maxLevel { get; set; }             //Maximum level this ability can be obtained/trained
        public float value { get; set; }                //Base damage for damage spells/abilities, base HP for HP healing spell/abilities. Not Miracle Drug or Double Jab because of their complexity.
        public string category { get; set; }            //This defines basic type of ability
        /// <summary>
        /// May list several items; empty means no equipment requirement.
        /// </summary>
        public int[] equip { get; set; }                //Items that are needed to equip for this ability
        public int mana { get; set; }                   //How much mana does this ability cost
        public string image { get; set; }               //Name of this abilities image in texture file
        public int cool { get; set; }                   //How long before this ability can be used again
        public bool passive { get; set; }               //This ability cannot be activated manually and will always take an effect when conditions are met.
        public bool click { get; set; }                 //Targeted. Cast spell -> click area.
        public float chance { get; set; }               //Successful to invoke AB regardless of other factors.
        public int size { get; set; }                   //Size of the aoe.
        /// <summary>
        /// Keys use dotted stat paths such as combat.dmgLow and values are kept as strings, so they
        /// need parsing before use.
        /// </summary>
        public Dictionary<string, string> bonus { get; set; } = new Dictionary<string, string>(); //This dictionary houses modifiers for various things on players. The string key the identification of the stat, for example: combat.dmgLow would equal to Damage Low in Combat Stats. Next, bonus = the frequency addition to pc's stat.
    }
}
