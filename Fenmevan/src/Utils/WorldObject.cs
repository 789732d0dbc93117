/*
 * Hands out increasing handles atomically across threads; the first call returns 1147483649.
 */
using System.Threading;

namespace Fenmevan.Utils
{
  public static class WorldObject
  {
    private static int _worldId = 1147483648;

    public static int GetHandle()
    {
      return Interlocked.Increment(ref _worldId);
    }

  }
}
