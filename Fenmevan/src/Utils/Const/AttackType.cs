/*
 * Attack categories are numbered 0 to 4, with None as the default.
 */
namespace Fenmevan.Utils.Const
{
    public enum AttackType
    {
        None,
        Melee,
        Range,
        Magic,
        Direct
    }
}
