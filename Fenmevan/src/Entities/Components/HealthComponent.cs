/*
 * Points, MaximumPoints and IsAlive read the character's stats live. Ratio is a cached value that
 * changes only when CalculateRatio or SetRatio is called.
 */
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Components
{
    //Used to controll and display Health.
    public class HealthComponent
    {
        public ICharacter Character { get; set; }
        public int Points => Character.Stats.Hp;
        public int MaximumPoints => Character.Stats.MaxHp;
        public float Ratio { get; private set; }
        public bool IsAlive => Points > 0;
        public bool IsHidden { get; internal set; }

        /// <summary>
        /// Uses float division, so a MaxHp of 0 gives infinity or NaN rather than throwing. For
        /// example, 30 of 120 HP gives 0.25.
        /// </summary>
        public void CalculateRatio()
        {
            Ratio = (float)Points / (float)MaximumPoints;
        }

        internal HealthComponent(ICharacter character)
        {
            Character = character;
            IsHidden = character.IsHidden;
            CalculateRatio();
        }

        internal void SetRatio(float hpRatio)
        {
            Ratio = hpRatio;
        }
    }
}
