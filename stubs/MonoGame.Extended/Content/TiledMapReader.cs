// Replacement of MonoGame.Extended written for this project: reads the TiledMap .xnb written by
// MonoGame.Extended.Content.Pipeline's TiledMapWriter.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.Tiled;

namespace MonoGame.Extended.Content
{
    public class TiledMapReader : ContentTypeReader<TiledMap>
    {
        protected override TiledMap Read(ContentReader input, TiledMap existingInstance)
        {
            var map = new TiledMap(input.AssetName, input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
            ReadProperties(input, map.Properties);
            var tilesetCount = input.ReadInt32();
            for (var i = 0; i < tilesetCount; i++)
            {
                var firstGlobalIdentifier = input.ReadInt32();
                var tileset = new TiledMapTileset(input.ReadObject<Texture2D>(), input.ReadInt32(), input.ReadInt32(),
                    input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
                var tileCount = input.ReadInt32();
                for (var j = 0; j < tileCount; j++)
                {
                    var tile = new TiledMapTilesetTile(input.ReadInt32());
                    ReadProperties(input, tile.Properties);
                    tile.Objects.AddRange(ReadObjects(input));
                    var frameCount = input.ReadInt32();
                    for (var k = 0; k < frameCount; k++)
                        tile.AnimationFrames.Add(input.ReadInt32());
                    tileset.Tiles.Add(tile);
                }
                map.AddTileset(tileset, firstGlobalIdentifier);
            }
            var layerCount = input.ReadInt32();
            for (var i = 0; i < layerCount; i++)
            {
                // Only tile and object layers are read here; the library's reader also builds
                // image layers.
                var isTileLayer = input.ReadBoolean();
                var name = input.ReadString();
                var isVisible = input.ReadBoolean();
                var opacity = input.ReadSingle();
                var offset = new Vector2(input.ReadSingle(), input.ReadSingle());
                TiledMapLayer layer;
                if (isTileLayer)
                {
                    var tileLayer = new TiledMapTileLayer(name, map.Width, map.Height);
                    var count = input.ReadInt32();
                    for (var j = 0; j < count; j++)
                        tileLayer.Tiles[j] = new TiledMapTile(input.ReadUInt32(), (ushort)(j % map.Width), (ushort)(j / map.Width));
                    layer = tileLayer;
                }
                else
                    layer = new TiledMapObjectLayer(name, ReadObjects(input));
                layer.IsVisible = isVisible;
                layer.Opacity = opacity;
                layer.Offset = offset;
                map.AddLayer(layer);
            }
            return map;
        }

        private static List<TiledMapObject> ReadObjects(ContentReader input)
        {
            var count = input.ReadInt32();
            var objects = new List<TiledMapObject>(count);
            for (var i = 0; i < count; i++)
            {
                // Every object becomes a plain TiledMapObject; the library's reader makes
                // rectangle, ellipse, polygon, polyline or tile objects by kind.
                var obj = new TiledMapObject(input.ReadInt32(), input.ReadString(), input.ReadString(),
                    new Vector2(input.ReadSingle(), input.ReadSingle()), new Size2(input.ReadSingle(), input.ReadSingle()));
                ReadProperties(input, obj.Properties);
                objects.Add(obj);
            }
            return objects;
        }

        private static void ReadProperties(ContentReader input, TiledMapProperties properties)
        {
            var count = input.ReadInt32();
            for (var i = 0; i < count; i++)
                properties[input.ReadString()] = input.ReadString();
        }
    }
}
