/*
 * Pairs a map object with the name of the object layer it came from, which MapActions uses to tell
 * dialogues from switches.
 */
using MonoGame.Extended.Tiled;

namespace Fenmevan.Map
{
    public class MapObjectAction
    {
        public MapObjectAction(string name, TiledMapObject mapObject)
        {
            Name = name;
            MapObject = mapObject;
        }

        public string Name { get; set; }

        public TiledMapObject MapObject { get; set; }
    }
}
