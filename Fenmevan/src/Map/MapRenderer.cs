/*
 * Loads Tiled maps through the content manager, builds point lights from tile properties, and
 * draws tile layers through one shared alpha-test effect. LoadMap reuses the game stored by
 * LoadContent to build MapActions, and LoadContent also sets up the camera taken from the game's
 * services. Each LoadMap rebuilds the light lookup and light list for the new map. A loading flag
 * makes the draw methods skip while a map is being replaced. Dynamic-tile changes are queued by
 * UpdateDynamic and handed to the base update once by UpdateMap, and tile geometry assumes
 * 20-pixel tiles throughout.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.Collisions;
using MonoGame.Extended.Tiled;
using MonoGame.Extended.Tiled.Renderers;
using Fenmevan.Entities.Systems.Update;
using Fenmevan.Map;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Map {
	public class MapRenderer : TiledMapRenderer {
		ContentManager _content;
		Microsoft.Xna.Framework.Game _game;
		/// <summary>
		/// Shared by DrawMap and DrawTopLevel, which each set its AlphaFunction before drawing; the
		/// constructor sets its ReferenceAlpha to 200.
		/// </summary>
		AlphaTestEffect _customEffect;
		/// <summary>
		/// True while a map is being loaded; DrawMap and DrawTopLevel return without drawing while
		/// it is set.
		/// </summary>
		bool _isLoading;
		public event EventHandler MapLoaded;
		public TiledMap Map { get; set; }
		/// <summary>
		/// Tile indices (global id minus 1) that UpdateDynamic adds and UpdateMap hands on and
		/// clears.
		/// </summary>
		private List<int> _updateDynamicList;
		public Vector2 ScreenSize { get; set; }
		List<Light> _lights;
		/// <summary>
		/// Maps a tile's global id to the light it emits; replaced on each LoadMap.
		/// </summary>
		Dictionary<int, MapLight> _lightIds;
		MapActions _mapActions;
		public CollisionSystem Collisions { get; internal set; }

		public MapRenderer(GraphicsDevice graphicsDevice, ContentManager content) : base(graphicsDevice) {
			_content = content;
			_lights = new List<Light>();
			_lightIds = new Dictionary<int, MapLight>();
			// ReferenceAlpha is on the 0 to 255 scale, and the two draw passes split the Top layer
			// at this value.
			_customEffect = new MapEffect(graphicsDevice) { VertexColorEnabled = false, ReferenceAlpha = 200 };
			_updateDynamicList = new List<int>();
		}

		/// <summary>
		/// Unlike LoadMap, this neither raises MapLoaded nor builds lights, so the light list stays
		/// empty until LoadMap runs.
		/// </summary>
		public void LoadContent(int mapId, Microsoft.Xna.Framework.Game game) {
			_isLoading = true;
			_game = game;
			Map = _content.Load<TiledMap>("TiledMaps/" + mapId);
			base.LoadMap(Map);
			_mapActions = new MapActions(game, this);
			_lights = new List<Light>();
			var camera = game.Services.GetService<Camera>();
			camera.RemoveFollowPosition();
			camera.MapSize = new MonoGame.Extended.Size2(Map.Width, Map.Height);
			camera.ViewportScale = 2f;
			camera.LookAt(new Vector2(580, 360));
			_isLoading = false;
		}

		public void LoadMap(int mapId) {
			_isLoading = true;
			Map = _content.Load<TiledMap>("TiledMaps/" + mapId);
			LoadMap(Map);
			_mapActions = new MapActions(_game, this);
			// Handlers run before the lights below are rebuilt, so they see the new Map but the
			// previous map's light list.
			MapLoaded(this, new EventArgs());
			_lights = new List<Light>();
			_lightIds = new Dictionary<int, MapLight>();
			// A map without an isInside property sets IsInside to false; a present value is parsed
			// with Convert.ToBoolean.
			if (Map.Properties.ContainsKey("isInside"))
				Account.Instance.Player.Map.IsInside = Convert.ToBoolean(Map.Properties["isInside"]);
			else
				Account.Instance.Player.Map.IsInside = false;
			// Each tile's light comes from the first property found in the order light, lava1 to
			// lava15, blueCrystal, mushroom, and the property value is parsed as the light's size.
			// The key is the tileset's first global id plus the local id, so first id 101 and
			// local id 4 give 105. Dictionary.Add throws if a key repeats.
			foreach (var set in Map.Tilesets) {
				int globalIdentifier = Map.GetTilesetFirstGlobalIdentifier(set);
				foreach (var tile in set.Tiles) {
					if (tile.Properties.ContainsKey("light"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.light, Convert.ToInt32(tile.Properties["light"])));
					else if (tile.Properties.ContainsKey("lava1"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava1, Convert.ToInt32(tile.Properties["lava1"])));
					else if (tile.Properties.ContainsKey("lava2"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava2, Convert.ToInt32(tile.Properties["lava2"])));
					else if (tile.Properties.ContainsKey("lava3"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava3, Convert.ToInt32(tile.Properties["lava3"])));
					else if (tile.Properties.ContainsKey("lava4"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava4, Convert.ToInt32(tile.Properties["lava4"])));
					else if (tile.Properties.ContainsKey("lava5"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava5, Convert.ToInt32(tile.Properties["lava5"])));
					else if (tile.Properties.ContainsKey("lava6"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava6, Convert.ToInt32(tile.Properties["lava6"])));
					else if (tile.Properties.ContainsKey("lava7"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava7, Convert.ToInt32(tile.Properties["lava7"])));
					else if (tile.Properties.ContainsKey("lava8"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava8, Convert.ToInt32(tile.Properties["lava8"])));
					else if (tile.Properties.ContainsKey("lava9"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava9, Convert.ToInt32(tile.Properties["lava9"])));
					else if (tile.Properties.ContainsKey("lava10"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava10, Convert.ToInt32(tile.Properties["lava10"])));
					else if (tile.Properties.ContainsKey("lava11"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava11, Convert.ToInt32(tile.Properties["lava11"])));
					else if (tile.Properties.ContainsKey("lava12"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava12, Convert.ToInt32(tile.Properties["lava12"])));
					else if (tile.Properties.ContainsKey("lava13"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava13, Convert.ToInt32(tile.Properties["lava13"])));
					else if (tile.Properties.ContainsKey("lava14"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava14, Convert.ToInt32(tile.Properties["lava14"])));
					else if (tile.Properties.ContainsKey("lava15"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.lava15, Convert.ToInt32(tile.Properties["lava15"])));
					else if (tile.Properties.ContainsKey("blueCrystal"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.blueCrystal, Convert.ToInt32(tile.Properties["blueCrystal"])));
					else if (tile.Properties.ContainsKey("mushroom"))
						_lightIds.Add(globalIdentifier + tile.LocalTileIdentifier, new MapLight(LightType.mushroom, Convert.ToInt32(tile.Properties["mushroom"])));
				}
			}

			// Every placed tile whose global id has a light entry gets a Light centred on its
			// 20-pixel cell, so the tile at column 3, row 5 gives (70, 110).
			foreach (TiledMapTileLayer tiles in Map.TileLayers) {
				foreach (TiledMapTile tile in tiles.Tiles) {
					if (_lightIds.ContainsKey(tile.GlobalIdentifier)) {
						Vector2 lightPosition = new Vector2(tile.X * 20 + 10, tile.Y * 20 + 10);
						Light light = new Light(lightPosition, _lightIds[tile.GlobalIdentifier].Size, _lightIds[tile.GlobalIdentifier].Name);
						_lights.Add(light);
					}
				}
			}
			_isLoading = false;
		}
		/// <summary>
		/// Finds the object with the given identifier in the named object layer, then the tile
		/// under it in the tile layer named dynamic (case-insensitive). It queues that tile's
		/// global id minus 1 for the next UpdateMap. A missing object layer or object queues
		/// nothing.
		/// </summary>
		public void UpdateDynamic(string layer, int value) {
			var dynamicLayer = Map.ObjectLayers.Where(f => f.Name == layer).FirstOrDefault();
			if (dynamicLayer == null)
				return;

			var dynamicObject = dynamicLayer.Objects.Where(f => f.Identifier == value).FirstOrDefault();

			if (dynamicObject != null) {
				TiledMapTileLayer tiles = Map.TileLayers.Where(f => f.Name.ToLower() == "dynamic").FirstOrDefault();
				// Pixel position to tile cell: an object at (45, 61) maps to column 2, row 3.
				tiles.TryGetTile((ushort)(dynamicObject.Position.X / 20), (ushort)(dynamicObject.Position.Y / 20), out TiledMapTile? tile);
				if (tile.HasValue)
					_updateDynamicList.Add(tile.Value.GlobalIdentifier - 1);
			}
		}


		/// <summary>
		/// Non-dynamic tile layers go to the base update on every call. The dynamic layer is added
		/// only when indices are queued, and the queue is copied and then cleared so each queued
		/// index is passed once.
		/// </summary>
		public void UpdateMap(GameTime gameTime, Camera camera) {
			List<TiledMapLayer> mapLayers = new List<TiledMapLayer>();
			int[] updateInices = new int[0];
			foreach (TiledMapTileLayer layer in Map.TileLayers.ToArray()) {
				if (layer.Name.ToLower() != "dynamic")
					mapLayers.Add(layer);
				if (layer.Name.ToLower() == "dynamic" && _updateDynamicList.Count > 0) {
					mapLayers.Add(layer);
					updateInices = _updateDynamicList.ToArray();
					_updateDynamicList.Clear();
				}
			}
			Rectangle mapBounds = camera.MapRectangle;
			// Widens the camera's area by one 20-pixel tile on each side.
			mapBounds.Inflate(20, 20);
			base.Update(gameTime, mapLayers.ToArray(), updateInices, mapBounds);
		}

		/// <summary>
		/// Layers are drawn in list order with depth starting at 1 and dropping 0.01 per layer (1,
		/// 0.99, 0.98, ...). The exception is the Top layer, drawn at 0.5 with AlphaFunction
		/// Greater so only its pixels with alpha above the ReferenceAlpha of 200 appear.
		/// </summary>
		public void DrawMap(ref Matrix viewMatrix, ref Matrix projectionMatrix, Effect effect = null, float depth = 0f) {
			if (_isLoading)
				return;
			depth = 1f;
			// AlphaFunction is set to Always only here, so layers listed after Top are drawn with
			// Greater as well.
			_customEffect.AlphaFunction = CompareFunction.Always;
			foreach (TiledMapTileLayer layer in Map.TileLayers.ToArray()) {
				if (layer.Name == "Top") {
					_customEffect.AlphaFunction = CompareFunction.Greater;
					base.Draw(layer, ref viewMatrix, ref projectionMatrix, _customEffect, 0.5f);
				}
				else
					base.Draw(layer, ref viewMatrix, ref projectionMatrix, _customEffect, depth);
				// Also runs for Top, so Top still uses up one depth step.
				depth -= 0.01f;
			}
		}

		/// <summary>
		/// Draws only the Top layer, at depth 0.5 with AlphaFunction Less, so it shows the pixels
		/// with alpha below 200 that DrawMap's Greater pass left out; alpha exactly 200 is drawn by
		/// neither pass.
		/// </summary>
		internal void DrawTopLevel(ref Matrix viewMatrix, ref Matrix projectionMatrix) {
			if (_isLoading)
				return;
			foreach (TiledMapTileLayer layer in Map.TileLayers.ToArray()) {
				if (layer.Name == "Top") {
					_customEffect.AlphaFunction = CompareFunction.Less;
					base.Draw(layer, viewMatrix, projectionMatrix, _customEffect, 0.5f);
				}
			}
		}

		/// <summary>
		/// Returns true only when the position lies inside an object of the warp object layer and
		/// the map named by that object's Name has mapType pvp. The first matching object wins, and
		/// its target map is loaded through the content manager just to read that property.
		/// </summary>
		public bool GetWarpObject(Vector2 position) {
			Vector2 tilePos = new Vector2((int)position.X / 20 * 20, (int)position.Y / 20 * 20);
			var mapLayer = Map.ObjectLayers.Where(f => f.Name == "warp").FirstOrDefault();
			if (mapLayer == null)
				return false;
			TiledMapObject current = null;
			foreach (TiledMapObject tiledObject in mapLayer.Objects) {
				var rect = new MonoGame.Extended.RectangleF(tiledObject.Position, tiledObject.Size);
				if (rect.Intersects(position)) {
					current = tiledObject;
					break;
				}
			}
			if (current != null) {
				var map = _content.Load<TiledMap>("TiledMaps/" + current.Name);
				if (map.Properties.ContainsKey("mapType") && map.Properties["mapType"] == "pvp")
					return true;
			}
			return false;
		}

		/// <summary>
		/// Keeps lights whose square overlaps the camera area widened by 120 pixels per side. The
		/// square starts at Position minus Radius/2 and is Radius/2 wide, so radius 80 at (100,
		/// 100) gives a square spanning 60 to 100 on each axis.
		/// </summary>
		internal List<Light> GetLights(Camera camera) {
			var mapBounds = camera.MapRectangle;
			mapBounds.Inflate(120, 120);
			return _lights.Where(f => mapBounds.Intersects(new Rectangle((int)(f.Position.X - f.Radius / 2), (int)(f.Position.Y - f.Radius / 2), (int)f.Radius / 2, (int)f.Radius / 2))).ToList();
		}
		/// <summary>
		/// Delegates to the MapActions built by the latest LoadContent or LoadMap.
		/// </summary>
		public bool GetMapActions(Vector2 position, Microsoft.Xna.Framework.Game game) {
			return _mapActions.GetObjects(position);
		}
		/// <summary>
		/// Returns the tile's global id minus 1, the form GetCollision expects, or 0 when no tile
		/// is found, so a missing tile and global id 1 both give 0.
		/// </summary>
		public int GetTileId(TiledMapTileLayer layer, Point position) {
			layer.TryGetTile((ushort)(position.X / 20), (ushort)(position.Y / 20), out TiledMapTile? tile);
			return tile.HasValue ? tile.Value.GlobalIdentifier - 1 : 0;
		}

		/// <summary>
		/// The id is the global id minus 1, as GetTileId gives it, and is converted to the tileset's local
		/// id. Only the first named object yields a collision. Otherwise the result is an empty (0,0)
		/// collision.
		/// </summary>
		public CollisionData GetCollision(TiledMapLayer mapLayer, int id) {
			// Adds back the 1 taken off by GetTileId: id 104 in a tileset whose first global id is
			// 101 gives local id 4.
			TiledMapTileset set = Map.GetTilesetByTileGlobalIdentifier(id + 1);
			int localId = id + 1 - Map.GetTilesetFirstGlobalIdentifier(set);
			var tile = set.Tiles.Where(f => f.LocalTileIdentifier == localId).FirstOrDefault(); 
			// Tiles with properties but no objects, or with only unnamed objects, fall through to
			// the empty result. Collisions must be assigned before this is called.
			if (tile != null && (tile.Objects.Count > 0 || tile.Properties.Count > 0)) {
				foreach(var tiledObject in tile.Objects) {
					if (!string.IsNullOrEmpty(tiledObject.Name))
						return Collisions.CollisionGrid.GetCollision(id, tiledObject);
				}
			}
			return new CollisionData(0, 0);
		}

	}
}
