/*
 * Holds two settable map properties: an IsInside flag and MapType.
 */
using Fenmevan.Utils;using Fenmevan.Map;using System;

namespace Fenmevan.WorldContent
{
    public class Map
    {
        public bool IsInside { get; set; }
        public MapType MapType { get; set; }
    }
}
