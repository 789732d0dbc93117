// Replacement of MonoGame.Extended written for this project: draws the tile layers of a map as
// textured quads through an effect.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.Graphics.Effects;

namespace MonoGame.Extended.Tiled.Renderers
{
    public interface ITiledMapEffect : IEffectMatrices, ITextureEffect
    {
        float Alpha { get; set; }
    }

    /// <summary>
    /// Builds, for each tile layer it draws, a cached vertex array per tileset texture, and
    /// rebuilds it once SetTile has changed the layer. In this stub Update steps only the listed
    /// tile ids by one animation frame, instead of animating tiles by elapsed time as the library
    /// does.
    /// </summary>
    public class TiledMapRenderer
    {
        private const int QuadsPerCall = 2000;

        private readonly GraphicsDevice _graphicsDevice;
        private TiledMap _map;
        private BasicEffect _defaultEffect;
        private Dictionary<TiledMapTileLayer, LayerModel> _models = new Dictionary<TiledMapTileLayer, LayerModel>();

        public TiledMapRenderer(GraphicsDevice graphicsDevice, TiledMap map = null)
        {
            _graphicsDevice = graphicsDevice;
            if (map != null)
                LoadMap(map);
        }

        /// <summary>Drops what was built for the last map; the new map's layers are built when drawn.</summary>
        public void LoadMap(TiledMap map)
        {
            _map = map;
            _models = new Dictionary<TiledMapTileLayer, LayerModel>();
        }

        /// <summary>
        /// Steps each tile of the given layers within mapBounds whose global id - 1 is listed in updateIndices
        /// to the next frame of its tileset tile's animation (an unlocked door to its open look); the change
        /// shows at the next draw.
        /// </summary>
        public void Update(GameTime gameTime, TiledMapLayer[] layers, int[] updateIndices, Rectangle mapBounds)
        {
            if (updateIndices.Length == 0)
                return;
            foreach (var layer in layers)
            {
                if (!(layer is TiledMapTileLayer tileLayer))
                    continue;
                foreach (var tile in tileLayer.Tiles)
                {
                    var bounds = new Rectangle(tile.X * _map.TileWidth, tile.Y * _map.TileHeight, _map.TileWidth, _map.TileHeight);
                    if (tile.IsBlank || System.Array.IndexOf(updateIndices, tile.GlobalIdentifier - 1) < 0 || !mapBounds.Intersects(bounds))
                        continue;
                    var tileset = _map.GetTilesetByTileGlobalIdentifier(tile.GlobalIdentifier);
                    var first = _map.GetTilesetFirstGlobalIdentifier(tileset);
                    var frames = tileset.Tiles.Find(t => t.LocalTileIdentifier == tile.GlobalIdentifier - first)?.AnimationFrames;
                    if (frames?.Count > 0)
                        tileLayer.SetTile(tile.X, tile.Y, (uint)(first + frames[(frames.IndexOf(tile.GlobalIdentifier - first) + 1) % frames.Count]));
                }
            }
        }

        public void Draw(TiledMapLayer layer, Matrix? viewMatrix = null, Matrix? projectionMatrix = null, Effect effect = null, float depth = 0f)
        {
            var view = viewMatrix ?? Matrix.Identity;
            var projection = projectionMatrix ?? Matrix.CreateOrthographicOffCenter(0, _graphicsDevice.Viewport.Width, _graphicsDevice.Viewport.Height, 0, 0, -1);
            Draw(layer, ref view, ref projection, effect, depth);
        }

        /// <summary>
        /// Draws a visible tile layer: the effect gets the layer offset at the given depth as its
        /// world matrix, the view and projection, the layer opacity and each tileset's texture.
        /// </summary>
        public void Draw(TiledMapLayer layer, ref Matrix viewMatrix, ref Matrix projectionMatrix, Effect effect = null, float depth = 0f)
        {
            if (!(layer is TiledMapTileLayer tileLayer) || !layer.IsVisible || _map == null)
                return;
            var model = GetModel(tileLayer);
            // With no effect given, this stub uses a textured BasicEffect, where the library uses
            // its own tiled map effect.
            effect = effect ?? GetDefaultEffect();

            if (effect is IEffectMatrices matrices)
            {
                matrices.World = Matrix.CreateTranslation(layer.Offset.X, layer.Offset.Y, depth);
                matrices.View = viewMatrix;
                matrices.Projection = projectionMatrix;
            }
            if (effect is ITiledMapEffect tiledMapEffect)
                tiledMapEffect.Alpha = layer.Opacity;
            else if (effect is BasicEffect basicEffect)
                basicEffect.Alpha = layer.Opacity;

            _graphicsDevice.RasterizerState = RasterizerState.CullNone;
            _graphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
            foreach (var batch in model.Batches)
            {
                if (effect is ITextureEffect textureEffect)
                    textureEffect.Texture = batch.Key;
                else if (effect is BasicEffect basicEffect)
                    basicEffect.Texture = batch.Key;
                var vertices = batch.Value;
                for (var start = 0; start < vertices.Length; start += QuadsPerCall * 6)
                {
                    var count = System.Math.Min(QuadsPerCall * 6, vertices.Length - start);
                    foreach (var pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        _graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, start, count / 3);
                    }
                }
            }
        }

        private BasicEffect GetDefaultEffect()
        {
            return _defaultEffect ?? (_defaultEffect = new BasicEffect(_graphicsDevice) { TextureEnabled = true });
        }

        private LayerModel GetModel(TiledMapTileLayer layer)
        {
            var models = _models;
            if (models.TryGetValue(layer, out var model) && model.Version == layer.Version)
                return model;
            model = BuildModel(layer);
            models[layer] = model;
            return model;
        }

        /// <summary>
        /// Two triangles for each tile, grouped by tileset texture. A tile image taller than the
        /// map's tiles rises from the bottom of its cell.
        /// </summary>
        private LayerModel BuildModel(TiledMapTileLayer layer)
        {
            var lists = new Dictionary<Texture2D, List<VertexPositionTexture>>();
            foreach (var tile in layer.Tiles)
            {
                if (tile.IsBlank)
                    continue;
                var tileset = _map.GetTilesetByTileGlobalIdentifier(tile.GlobalIdentifier);
                if (tileset == null)
                    continue;
                var source = tileset.GetTileRegion(tile.GlobalIdentifier - _map.GetTilesetFirstGlobalIdentifier(tileset));
                if (!lists.TryGetValue(tileset.Texture, out var vertices))
                    lists.Add(tileset.Texture, vertices = new List<VertexPositionTexture>());

                float left = tile.X * _map.TileWidth;
                // A 16x32 tile image in map row 3 with 16-pixel rows spans y 32 to 64, rising one
                // cell above its own cell.
                float top = (tile.Y + 1) * _map.TileHeight - source.Height;
                float right = left + source.Width;
                float bottom = top + source.Height;
                var texture = tileset.Texture;
                float u0 = source.Left / (float)texture.Width, u1 = source.Right / (float)texture.Width;
                float v0 = source.Top / (float)texture.Height, v1 = source.Bottom / (float)texture.Height;

                var topLeft = new VertexPositionTexture(new Vector3(left, top, 0), new Vector2(u0, v0));
                var topRight = new VertexPositionTexture(new Vector3(right, top, 0), new Vector2(u1, v0));
                var bottomLeft = new VertexPositionTexture(new Vector3(left, bottom, 0), new Vector2(u0, v1));
                var bottomRight = new VertexPositionTexture(new Vector3(right, bottom, 0), new Vector2(u1, v1));
                vertices.Add(topLeft);
                vertices.Add(topRight);
                vertices.Add(bottomLeft);
                vertices.Add(topRight);
                vertices.Add(bottomRight);
                vertices.Add(bottomLeft);
            }
            var model = new LayerModel { Version = layer.Version };
            foreach (var list in lists)
                model.Batches.Add(list.Key, list.Value.ToArray());
            return model;
        }

        private class LayerModel
        {
            public int Version;
            public readonly Dictionary<Texture2D, VertexPositionTexture[]> Batches = new Dictionary<Texture2D, VertexPositionTexture[]>();
        }
    }
}
