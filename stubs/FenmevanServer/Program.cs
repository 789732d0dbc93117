// Start of the stand-in for the game's login, channel and chat servers (not the real servers).
using System;
using System.Threading;

namespace Fenmevan.Server
{
    public static class Program
    {
        public static void Main()
        {
            new FenmevanServer(1334).Start();
            Console.WriteLine("Fenmevan server stand-in listening on 127.0.0.1: login 1334, channel 1335, chat 1336");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
