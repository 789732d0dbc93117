// Replacement of MonoGame.Extended written for this project: named regions of one texture.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MonoGame.Extended.TextureAtlases
{
    public class TextureAtlas
    {
        private readonly List<TextureRegion2D> _regions = new List<TextureRegion2D>();
        private readonly Dictionary<string, int> _indices = new Dictionary<string, int>();

        /// <summary>
        /// An atlas over the texture holding the given regions, in the order given.
        /// </summary>
        public TextureAtlas(string name, Texture2D texture, IEnumerable<KeyValuePair<string, Rectangle>> regions = null)
        {
            Name = name;
            Texture = texture;
            if (regions != null)
                foreach (var region in regions)
                    CreateRegion(region.Key, region.Value.X, region.Value.Y, region.Value.Width, region.Value.Height);
        }

        public string Name { get; }
        public Texture2D Texture { get; }

        public TextureRegion2D CreateRegion(string name, int x, int y, int width, int height)
        {
            var region = new TextureRegion2D(name, Texture, x, y, width, height);
            _indices[name] = _regions.Count;
            _regions.Add(region);
            return region;
        }

        /// <summary>
        /// The region of that name; a name the atlas lacks throws KeyNotFoundException.
        /// </summary>
        public TextureRegion2D GetRegion(string name)
        {
            if (!_indices.TryGetValue(name, out var index))
                throw new KeyNotFoundException($"The texture atlas '{Name}' has no region '{name}'.");
            return _regions[index];
        }

        /// <summary>
        /// The region at that index, in creation order.
        /// </summary>
        public TextureRegion2D GetRegion(int index)
        {
            return _regions[index];
        }

        /// <summary>
        /// Puts the region in place of the one at that index.
        /// </summary>
        public void SetRegion(int index, TextureRegion2D region)
        {
            var old = _regions[index];
            if (old.Name != null && _indices.TryGetValue(old.Name, out var i) && i == index)
                _indices.Remove(old.Name);
            _regions[index] = region;
            if (region.Name != null)
                _indices[region.Name] = index;
        }

        /// <summary>
        /// Cuts the texture into a grid of cells, row by row, each cell a region named by the
        /// atlas name and its index. Margin is the border around the grid, spacing the gap
        /// between cells.
        /// </summary>
        public static TextureAtlas Create(string name, Texture2D texture, int regionWidth, int regionHeight,
            int maxRegionCount = int.MaxValue, int margin = 0, int spacing = 0)
        {
            var atlas = new TextureAtlas(name, texture);
            var count = 0;
            for (var y = margin; y + regionHeight <= texture.Height - margin; y += regionHeight + spacing)
                for (var x = margin; x + regionWidth <= texture.Width - margin; x += regionWidth + spacing)
                {
                    if (count >= maxRegionCount)
                        return atlas;
                    atlas.CreateRegion(name + count, x, y, regionWidth, regionHeight);
                    count++;
                }
            return atlas;
        }
    }
}
