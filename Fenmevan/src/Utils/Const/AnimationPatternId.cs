/*
 * Pattern identifiers are numbered implicitly from SingleFront at 0 to Forward3x3 at 35. Values
 * follow declaration order, so inserting a member mid-list shifts every later number wherever
 * those numbers are stored or exchanged.
 */
namespace Fenmevan.Utils.Const
{
    public enum AnimationPatternId
    {
        SingleFront,
        Around36,
        Center4,
        Donut,
        Line6,
        Random36,
        Ring,
        Target9,
        Forward8,
        Back8,
        Left8,
        Right8,
        LargeCircle,
        SmallCircle,
        SmallRing,
        LargeRing,
        MediumCircle,
        RunningLine,
        Center6,
        Center1_6,
        Center1_4,
        Player5x5_Rotating,
        MobCircle9x9,
        MobCircle7x7,
        SingleFollow,
        SingleFollowYLock,
        SingleBehind,
        Player5x5,
        Player3x3,
        SingleStill,
        AreaRed,
        AreaGreen,
        AreaBlue,
        AreaYellow,
        DualCirclingPlayer,
        Forward3x3
    }

}
