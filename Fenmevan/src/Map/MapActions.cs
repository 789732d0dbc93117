/*
 * Handles player interaction with map objects on the dialogues and switches object layers. The
 * constructor collects those objects once. GetObjects snaps a pixel position to the 20-pixel grid
 * and tries dialogue objects first, then switches. A dialogue object either asks the server to
 * unlock a door or chest or opens a character dialog. A lever swaps the tiles of itself and of its
 * linked switch objects on the dynamic tile layer through UpdateTile, and reports switch changes
 * to the server.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Tiled;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System.Collections.Generic;
using System.Linq;
using Fenmevan.Utils.Const;

namespace Fenmevan.Map
{
    public class MapActions
    {
        private Game _game;
        private MapRenderer _mapRenderer;
        private List<TiledMapObjectLayer> _actionLayers;
        private List<MapObjectAction> _actions;

        public MapActions(Game game, MapRenderer mapRenderer)
        {
            _game = game;
            _mapRenderer = mapRenderer;
            _actions = new List<MapObjectAction>();
            string[] actionLayers = { "dialogues", "switches" };
            // The list is built once here, so object layers or objects added to the map later are
            // not seen.
            _actionLayers = _mapRenderer.Map.ObjectLayers.Where(f => actionLayers.Contains(f.Name)).ToList();
            foreach (TiledMapObjectLayer fm in _actionLayers)
            {
                foreach (TiledMapObject md in fm.Objects)
                    _actions.Add(new MapObjectAction(fm.Name, md));
            }
        }

        public bool GetObjects(Vector2 position)
        {
            // Snaps to the top-left corner of the 20-pixel cell, e.g. (47,65) becomes (40,60). An
            // object only matches when its Position sits exactly on such a corner.
            Vector2 adj = new Vector2((int)position.X / 20 * 20, (int)position.Y / 20 * 20);
            bool inObj = false;
            inObj = GetMapDialogues(adj);
            // A found dialogue stops the search. A dialogue object whose dialog id is not in the
            // database returns false and lets switches be tried.
            if (!inObj)
                inObj = GetMapSwitches(adj);
            return inObj;
        }

        private bool GetMapSwitches(Vector2 tilePosition)
        {
            List<TiledMapObject> swObjs = _actions.Where(f => f.Name == "switches").Select(f => f.MapObject).ToList();

            foreach (TiledMapObject obj in swObjs)
                if (obj.Position == tilePosition)
                {
                    // Objects at this position that are not levers are passed over, and the loop
                    // keeps looking.
                    if (obj.Type == "lever")
                    {
                        string category = obj.Name;
                        // Property keys are grouped by the part before the first hyphen, so keys
                        // lever-1, lever-2 and switch-1 give the groups lever and switch. Each
                        // group's values are the tile ids to cycle through for its target.
                        string[] objKeys = obj.Properties.Keys.Select((f => f.Split("-")[0])).Distinct().ToArray();
                        foreach (string key in objKeys)
                        {
                            TiledMapObject tileObj = null;
                            if (key == "lever")
                                tileObj = obj;
                            else
                                tileObj = swObjs.Where(f => f.Name == category && f.Type == key).FirstOrDefault();
                            if (tileObj != null)
                            {
                                string[] newTileIds = obj.Properties.Where(f => f.Key.StartsWith(key)).Select(kv => kv.Value).ToArray();
                                var tileUpdate = UpdateTile("switches", tileObj.Identifier, newTileIds);
                                // UpdateTile can return null, for example when no new id differs,
                                // and then this target is skipped.
                                if (tileUpdate == null)
                                    continue;
                                var pos = new Fenmevan.WorldContent.Position((int)tileUpdate.Tile.X, (int)tileUpdate.Tile.Y);
                                // Only switch targets are reported to the server, with the tile's
                                // old global id and its new one. The lever's own tile is changed
                                // locally only.
                                if (tileObj.Type == "switch")
                                    CharacterSend.CP_MAP_ACTION(MapActionType.Switch, (short)tileUpdate.Tile.GlobalIdentifier, tileUpdate.NewId, 1, pos);
                            }
                        }
                        // Returns true once a lever is found at the spot, whether or not any tile
                        // changed.
                        return true;
                    }
                }

            return false;
        }

        private UpdatedMapTile UpdateTile(string layerName, int objIdentifier, string[] newTileIds)
        {
            TiledMapObjectLayer doorLayer = _mapRenderer.Map.ObjectLayers.Where(f => f.Name == layerName).FirstOrDefault();
            if (doorLayer == null) return null;
            TiledMapObject door = doorLayer.Objects.Where(f => f.Identifier == objIdentifier).FirstOrDefault();
            if (door != null)
            {
                // The dynamic layer is matched by name ignoring case, and the object's pixel
                // position divided by 20 gives its cell.
                TiledMapTileLayer dynamicLayer = _mapRenderer.Map.TileLayers.Where(f => f.Name.ToLower() == "dynamic").FirstOrDefault();
                TiledMapTile? tile;
                dynamicLayer.TryGetTile((ushort)(door.Position.X / 20), (ushort)(door.Position.Y / 20), out tile);

                if (tile.HasValue)
                {
                    uint id = 0;
                    uint newTId = 0;
                    // Picks the first listed id whose global id differs from the current tile, so
                    // two ids toggle: with ids 5 and 6 and tile 5 shown, it sets 6, and the next
                    // call sets 5 again. Local ids are resolved against the first tileset only.
                    foreach (string id2 in newTileIds)
                    {
                        // A value that does not parse becomes 0.
                        int.TryParse(id2, out int newId);
                        uint newGloabal = (uint)_mapRenderer.Map.GetGlobalIdentifierByLocalIdentifier(0, newId);
                        if (tile.Value.GlobalIdentifier != newGloabal)
                        {
                            id = newGloabal;
                            newTId = (uint)newId;
                            break;
                        }
                    }
                    // A chosen local id of 0 counts as no change, and so does a list where every
                    // id equals the current tile.
                    if (newTId != 0)
                    {
                        dynamicLayer.SetTile(tile.Value.X, tile.Value.Y, id);
                        // Tile is the copy read before SetTile, so it still carries the old global
                        // id. NewId is the new one cut to a short.
                        return new UpdatedMapTile(tile.Value, (short)id);
                    }
                }
            }
            return null;
        }

        private bool GetMapDialogues(Vector2 tilePosition)
        {
            List<TiledMapObject> diaObjs = _actions.Where(f => f.Name == "dialogues").Select(f => f.MapObject).ToList();
            foreach (TiledMapObject obj in diaObjs)
                if (obj.Position == tilePosition)
                {
                    // Dialogue object names must be numeric, because Convert.ToInt32 throws on any
                    // other name.
                    var dialogId = System.Convert.ToInt32(obj.Name);
                    GuiSystem guiSystem = _game.Services.GetService<GuiSystem>();
                    Database.DialogueData dialog = Database.DbManager.FindDialog(dialogId);
                    if (dialog == null)
                        return false;

                    if (dialog.title == "DOOR" || dialog.title == "CHEST")
                    {
                        // Door and chest dialogues open no window. Instead the server gets an
                        // unlock request with the object identifier cut to a byte.
                        CharacterSend.CP_MAP_ACTION(MapActionType.Unlock, dialog.dialogId, (byte)obj.Identifier, 1, Fenmevan.WorldContent.Position.Zero);
                        return true;
                    }

                    var dlg = guiSystem.ShowCharacterDialog(_game, dialog);
                    return true;
                }

            return false;
        }
    }
}
