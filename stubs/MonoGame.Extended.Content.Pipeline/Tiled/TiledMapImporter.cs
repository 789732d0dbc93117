// Content-build side of the MonoGame.Extended replacement written for this project: imports an
// orthogonal Tiled map (.tmx with embedded tilesets and CSV layer data) and writes what
// MonoGame.Extended.Content.TiledMapReader reads.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace MonoGame.Extended.Content.Pipeline.Tiled
{
    public class TiledMapContent
    {
        public XElement Map { get; set; }
        public List<TextureContent> TilesetTextures { get; } = new List<TextureContent>();
    }

    [ContentImporter(".tmx", DisplayName = "Tiled Map Importer", DefaultProcessor = "PassThroughProcessor")]
    public class TiledMapImporter : ContentImporter<TiledMapContent>
    {
        public override TiledMapContent Import(string filename, ContentImporterContext context)
        {
            var map = new TiledMapContent { Map = XDocument.Load(filename).Root };
            // Each tileset is read from its own image element here, while MonoGame.Extended also
            // follows a tileset's source attribute to an external .tsx file and imports that.
            foreach (var image in map.Map.Elements("tileset").Select(t => t.Element("image")))
            {
                var imagePath = Path.Combine(Path.GetDirectoryName(filename), (string)image.Attribute("source"));
                context.AddDependency(imagePath);
                map.TilesetTextures.Add(new TextureImporter().Import(imagePath, context));
            }
            return map;
        }
    }

    /// <summary>
    /// Writes the map size, its properties, each tileset with its image and the tiles that carry
    /// properties, shapes or an animation (its frames' tile ids), then every tile and object layer
    /// in document order.
    /// </summary>
    [ContentTypeWriter]
    public class TiledMapWriter : ContentTypeWriter<TiledMapContent>
    {
        protected override void Write(ContentWriter output, TiledMapContent value)
        {
            var map = value.Map;
            WriteInts(output, map, "width", "height", "tilewidth", "tileheight");
            WriteProperties(output, map);
            var tilesets = map.Elements("tileset").ToList();
            output.Write(tilesets.Count);
            for (var i = 0; i < tilesets.Count; i++)
            {
                output.Write(Int(tilesets[i], "firstgid"));
                output.WriteObject(value.TilesetTextures[i]);
                WriteInts(output, tilesets[i], "tilewidth", "tileheight", "tilecount", "spacing", "margin", "columns");
                var tiles = tilesets[i].Elements("tile").ToList();
                output.Write(tiles.Count);
                foreach (var tile in tiles)
                {
                    output.Write(Int(tile, "id"));
                    WriteProperties(output, tile);
                    WriteObjects(output, tile.Element("objectgroup"));
                    var frames = tile.Element("animation")?.Elements("frame").ToList() ?? new List<XElement>();
                    output.Write(frames.Count);
                    foreach (var frame in frames)
                        output.Write(Int(frame, "tileid"));
                }
            }
            var layers = map.Elements().Where(e => e.Name == "layer" || e.Name == "objectgroup").ToList();
            output.Write(layers.Count);
            foreach (var layer in layers)
            {
                output.Write(layer.Name == "layer");
                output.Write((string)layer.Attribute("name") ?? "");
                output.Write((string)layer.Attribute("visible") != "0");
                output.Write(Float(layer, "opacity", 1f));
                output.Write(Float(layer, "offsetx", 0f));
                output.Write(Float(layer, "offsety", 0f));
                if (layer.Name == "layer")
                {
                    // Layer data is taken only as comma-separated gids here, while
                    // MonoGame.Extended's importer also reads base64 layer data, plain or
                    // compressed.
                    var gids = layer.Element("data").Value.Split(',').Select(g => uint.Parse(g.Trim())).ToList();
                    output.Write(gids.Count);
                    foreach (var gid in gids)
                        output.Write(gid);
                }
                else
                    WriteObjects(output, layer);
            }
        }

        private static void WriteObjects(ContentWriter output, XElement group)
        {
            var objects = group?.Elements("object").ToList() ?? new List<XElement>();
            output.Write(objects.Count);
            foreach (var obj in objects)
            {
                output.Write(Int(obj, "id"));
                output.Write((string)obj.Attribute("name") ?? "");
                output.Write((string)obj.Attribute("type") ?? (string)obj.Attribute("class") ?? "");
                output.Write(Float(obj, "x", 0f));
                output.Write(Float(obj, "y", 0f));
                output.Write(Float(obj, "width", 0f));
                output.Write(Float(obj, "height", 0f));
                WriteProperties(output, obj);
            }
        }

        private static void WriteProperties(ContentWriter output, XElement element)
        {
            var properties = element.Element("properties")?.Elements("property").ToList() ?? new List<XElement>();
            output.Write(properties.Count);
            foreach (var property in properties)
            {
                output.Write((string)property.Attribute("name"));
                output.Write((string)property.Attribute("value") ?? property.Value);
            }
        }

        private static void WriteInts(ContentWriter output, XElement element, params string[] names)
        {
            foreach (var name in names)
                output.Write(Int(element, name));
        }

        private static int Int(XElement element, string name)
        {
            return (int?)element.Attribute(name) ?? 0;
        }

        private static float Float(XElement element, string name, float defaultValue)
        {
            var value = (string)element.Attribute(name);
            return value == null ? defaultValue : float.Parse(value, CultureInfo.InvariantCulture);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "MonoGame.Extended.Content.TiledMapReader, MonoGame.Extended";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "MonoGame.Extended.Tiled.TiledMap, MonoGame.Extended";
        }
    }
}
