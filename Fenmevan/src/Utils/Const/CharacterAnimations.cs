/*
 * Five animation names are numbered 0 to 4, with Shake at 0 as the default.
 */
namespace Fenmevan.Utils.Const
{
    public enum CharacterAnimations
    {
        Shake,
        WolfFlash,
        PumpUp,
        Punch,
        FlashVisible
    }
}
