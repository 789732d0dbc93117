using System;

namespace Fenmevan.Utils
{
    /// <summary>
    /// One random source for the whole game. Animations are built on the network threads, so it
    /// is the thread-safe shared instance.
    /// </summary>
    public static class RandomProvider
    {
        public static Random Get()
        {
            return Random.Shared;
        }
    }
}
