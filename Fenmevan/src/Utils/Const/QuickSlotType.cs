namespace Fenmevan.Utils.Const
{
    /// <summary>
    /// What a quick slot holds (QuickSlot.SlotType, as QuickSlotDialog stores it): an item (or
    /// nothing), a menu screen, or an ability.
    /// </summary>
    public static class QuickSlotType
    {
        public const int Item = 0;
        public const int Menu = 1;
        public const int Ability = 3;
    }
}
