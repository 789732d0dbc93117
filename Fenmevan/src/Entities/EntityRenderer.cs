/*
 * Owns the entity World for the current map. The constructor builds that World from drawing,
 * collision, movement, button and light systems, and hands entity bookkeeping to a HandleManager
 * and an EntityFactory that share it. Initialize rebuilds the scene for the logged-in player.
 * Update first runs the HandleManager's deferred destruction and then the World's systems, both
 * under one lock, while Draw and DrawText render the World and then the name text. Pointer events
 * become casts, target requests, attacks or loot clicks, depending on what lies under the pointer,
 * and the lookups for characters, sprites and animations pass straight through to the
 * HandleManager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.Collisions;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Tiled;
using Fenmevan.Database;
using Fenmevan.Entities;
using Fenmevan.Entities.Components;
using Fenmevan.Entities.Systems;
using Fenmevan.Entities.Systems.Draw;
using Fenmevan.Entities.Systems.Update;
using Fenmevan.Gui;
using Fenmevan.Gui.GuiScreens;
using Fenmevan.Map;
using Fenmevan.Network;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;
using EntityType = Fenmevan.Utils.Const.EntityType;

namespace Fenmevan.Entities
{
    public class EntityRenderer
    {
        private EntityFactory _entityFactory;

        public World World { get; private set; }

        public CollisionGrid CollisionGrid { get; private set; }

        private Game _game;

        /// <summary>
        /// Time of the last target request sent for another player. It starts at DateTime.MinValue,
        /// so the first click always counts as more than 500 ms after it.
        /// </summary>
        private DateTime _time;

        private HandleManager _handleManager;

        private Camera _camera;

        /// <summary>
        /// Kept as a field as well as added to the World, so Update and DrawText can toggle its
        /// Enabled flag and DrawText can call its Draw directly.
        /// </summary>
        private TextRenderSystem _textSystem;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="game"></param>
        public EntityRenderer(Game game)
        {
            _game = game;
            // SpriteBatch, Camera and MapRenderer must already be registered as game services,
            // because the systems below receive them when they are constructed.
            SpriteBatch spriteBatch = _game.Services.GetService<SpriteBatch>();
            _camera = _game.Services.GetService<Camera>();
            MapRenderer mapRenderer = _game.Services.GetService<MapRenderer>();
            CollisionGrid = new CollisionGrid();
            this._textSystem = new TextRenderSystem(spriteBatch, _camera);
            // The World is built once, with its systems added in this order, and is reused across
            // map changes; Initialize swaps the entities, not the World.
            World = new WorldBuilder()
                .AddSystem(new AnimationSystem(_game, spriteBatch, _camera))
                .AddSystem(new AttackAnimationSystem(spriteBatch, _camera))
                .AddSystem(new EmoteSystem(spriteBatch, _camera, _game)) //emote sprite system
                .AddSystem(new HealthSystem(spriteBatch, _camera, _game))
                .AddSystem(new SpriteSystem(spriteBatch, _camera))
                .AddSystem(new TargetSystem(spriteBatch, _game.GraphicsDevice))
                .AddSystem(this._textSystem)
                .AddSystem(new CollisionSystem(mapRenderer, CollisionGrid))
                .AddSystem(new PlayerMovementSystem(_game))
                .AddSystem(new ButtonSystem(spriteBatch, _camera, _game))
                .AddSystem(new LightSystem())
                .Build();

            _game.Components.Add(World);

            // HandleManager and EntityFactory are created after the World because both take it,
            // and the factory also receives the HandleManager.
            _handleManager = new HandleManager(game, World);
            _entityFactory = new EntityFactory(World, _game, _handleManager);
        }

        public void Initialize()
        {
            // Does nothing until a player is logged in, and GameConfig.IsInitialized is set only
            // on this path.
            if (Fenmevan.WorldContent.Account.Instance.Player != null)
            {
                Account.Instance.Player.Attackers.Clear();
                Account.Instance.Player.Party.ResetReady();

                // DestroyAll only flags the entities that exist now with CanDestroy, and they are
                // removed on the next Update. The character created below comes after the
                // flagging, so it is not flagged.
                DestroyAll();
                MapRenderer mapRenderer = _game.Services.GetService<MapRenderer>();
                mapRenderer.LoadMap(Account.Instance.Player.MapId);

                CreateCharacter(Account.Instance.Player);

                // Reads the Entity that CreateCharacter attached to the player. The camera then
                // follows that transform's position and is given the loaded map's width and
                // height.
                var trans = Account.Instance.Player.Entity.Get<Transform2>();

                var camera = _game.Services.GetService<Camera>();
                camera.FollowPosition(trans.GetPosition);
                camera.MapSize = new Size2(mapRenderer.Map.Width, mapRenderer.Map.Height);

                // Map content is loaded through the factory only after the player entity exists
                // and the camera is set.
                this.LoadContent(mapRenderer.Map);

                GameConfig.IsInitialized = true;
            }
        }

        private void LoadContent(TiledMap map)
        {
            _entityFactory.LoadContent(map);
        }

        public void DestroyAll()
        {
            _handleManager.DestroyAll();
        }

        /// <summary>
        /// Creates a character
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public Entity CreateCharacter(ICharacter character)
        {
            Entity entity = _entityFactory.CreateCharacter(character);

            return entity;
        }

        public Entity CreateInteresting(IInteresting obj)
        {
            Entity entity = _entityFactory.CreateInteresting(obj);

            return entity;
        }

        /// <summary>
        /// Gets an ICharacter from the service
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        internal ICharacter GetCharacter(long handle)
        {
            return _handleManager.GetCharacter(handle);
        }

        /// <summary>
        /// Get an ICharacter from the service
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal ICharacter GetCharacter(string name)
        {
            return _handleManager.GetCharacter(name);
        }

        /// <summary>
        /// Gets a Sprite from the service
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="entityType"></param>
        /// <returns></returns>
        internal IInteresting GetSprite(int handle, EntityType entityType)
        {
            return _handleManager.GetSprite(handle, entityType);
        }

        /// <summary>
        /// Get an animation
        /// </summary>
        /// <param name="character"></param>
        /// <param name="animationId"></param>
        /// <returns></returns>
        internal SpriteAnimation GetAnimation(ICharacter character, short animationId)
        {
            return _handleManager.GetAnimation(character, animationId);
        }

        internal List<SpriteAnimation> GetAnimations(ICharacter character)
        {
            return _handleManager.GetAnimations(character);
        }

        /// <summary>
        /// Gets an ICharacter from the position
        /// pointer down
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        internal ICharacter OnPointerDown(Vector2 position)
        {
            try
            {
                if (Account.Instance.Player == null)
                    return null;

                // Takes the first active ability flagged ActivateOnClick. When one exists, the
                // click is spent on casting it and never selects or attacks anything.
                Ability ability = Account.Instance.Player.Abilities.GetActiveList().Where(f => f.ActivateOnClick).FirstOrDefault();

                if (ability != null)
                {
                    // Example: a click at (45.7, 12.2) becomes (45, 12). If that tile is open and
                    // lies within 100 of the player, the ability is sent with (2.25, 0.6) after
                    // dividing by 20.
                    int x = (int)Math.Floor(position.X);
                    int y = (int)Math.Floor(position.Y);
                    Vector2 pt = new Vector2(x, y);

                    if (!IsOpenTile(pt))
                        ((FenmevanGame)_game).GameControls.HudText = DbManager.FindMessage("InvalidCast");
                    else if (Account.Instance.Player.Position.DistanceTo(pt) > 100)
                        ((FenmevanGame)_game).GameControls.HudText = DbManager.FindMessage("CastTooFar");
                    else
                        CharacterSend.CP_ACTIVATE_SKILL_POS(ability, pt / 20f);

                    return null;
                }

                // On pvp and pvpArena maps the button check below also applies to living targets.
                bool canSelect = Account.Instance.Player.Map.MapType == Map.MapType.pvp || Account.Instance.Player.Map.MapType == Map.MapType.pvpArena;

                // The | operator binds tighter than &&, so this reads: a target exists, it is dead
                // or the map is PvP, and it is a player. A hit on the local player's
                // ButtonComponent then swallows the click and returns null.
                if (Account.Instance.Player.Target != null && !Account.Instance.Player.Target.IsAlive | canSelect &&
                    Account.Instance.Player.Target.EntityType == EntityType.Player)
                {
                    var player = Account.Instance.Player.Entity;
                    ButtonComponent button = player.Get<ButtonComponent>();

                    bool hasClick = false;
                    if (button != null)
                        hasClick = button.HasClick(position);

                    if (hasClick)
                        return null;
                }

                // GetEntityAtPosition also returns null when a map action claims the click or when
                // nothing it accepts lies under the pointer.
                IHandle handle = _handleManager.GetEntityAtPosition(position);

                // Hidden monsters, bosses and players cannot be clicked, though other types
                // are not checked for IsHidden.
                if (handle == null || ((handle.EntityType == EntityType.Monster || handle.EntityType == EntityType.Player ||
                    handle.EntityType == EntityType.Boss) && ((ICharacter)handle).IsHidden))
                    return null;

                // If more than 500 ms have passed since the last target request, the double-click
                // count restarts at 1.
                if ((DateTime.Now - _time) .TotalMilliseconds > 500)
                {
                    _clickCount = 1;
                }

                // EntityType.Player other than the local player is handled here: a first click sends
                // a target request and starts the timer, a second within 500 ms attacks.
                if (handle.EntityType == EntityType.Player && handle.Handle != Account.Instance.Player.Handle)
                {
                    // _clickCount is not reset after an attack, so further clicks within 500 ms of
                    // the first target request attack again. Example: clicks at 0 ms, 300 ms and
                    // 450 ms send one target request and then two attacks.
                    if (_clickCount == 2 && ((DateTime.Now - _time).TotalMilliseconds < 500))
                    {
                        // Authority below 2 attacks at once. Higher authority attacks only while
                        // the player holds a condition named pvp or pvpArena, yet the target is
                        // set locally in both cases.
                        if (Account.Instance.Authority < 2)
                            CharacterSend.CP_ATTACK(handle.Handle, handle.EntityType);
                        else
                        {
                            var conditions = Account.Instance.Player.Conditions.GetList().Where(f => f.Data.name == "pvp" || f.Data.name == "pvpArena").FirstOrDefault();
                            if (conditions != null)
                                CharacterSend.CP_ATTACK(handle.Handle, handle.EntityType);
                        }

                        Account.Instance.Player.SetTarget((ICharacter)handle);
                        var guiSystem = _game.Services.GetService<GuiSystem>();
                        // The main screen's content is cast to GameplayControls so that the HUD
                        // shows the new target.
                        var mainScreen = (MainScreen)guiSystem.Screens.GetScreen(ScreenIndex.MainScreen.ToString());
                        var gameplayControls = (GameplayControls)mainScreen.Content;
                        gameplayControls.SetTarget(Account.Instance.Player.Target);
                    }
                    else
                    {
                        CharacterSend.CP_SET_TARGET(handle.Handle, handle.EntityType);
                        _clickCount++;
                        _time = DateTime.Now;
                    }
                }
                else if (handle.EntityType == EntityType.NPC)
                {
                    // An NPC further than 120 from the player is ignored and nothing is sent.
                    if (handle.Position.WithinDistance(Account.Instance.Player.Position, 120))
                        CharacterSend.CP_SET_TARGET(handle.Handle, handle.EntityType);
                    //need to be within distance before proceeding to chitchat
                }
                else if (handle.EntityType == EntityType.Monster || handle.EntityType == EntityType.FriendlyMonster || 
                    handle.EntityType == EntityType.Boss || handle.EntityType == EntityType.RealmBoss)
                {
                    // Any of these four monster and boss types is attacked on a single click. The
                    // handle is then cast with as to Monster and its HasCollision is set.
                    CharacterSend.CP_ATTACK(handle.Handle, handle.EntityType);
                    Monster monster = handle as Monster;
                    monster.HasCollision = true;
                }
                else if (handle.EntityType == EntityType.Loot)
                {
                    IInteresting interesting = handle as IInteresting;
                    if (interesting != null)
                        interesting.HandleClick();
                }

                // Any clicked character is returned, including the local player or an NPC out of
                // range, and anything else returns null. Any exception thrown in this method also
                // ends in null.
                if (handle is ICharacter)
                    return (ICharacter)handle;

                return null;
            }
            catch { return null; }
        }

        internal IEnumerable<Light> GetLights()
        {
            // LightSystem is fetched as one of the World's update systems, and GetLights returns
            // whatever that system holds.
            var system = (LightSystem)World.GetUpdateSystem<LightSystem>();
            return system.GetLights();
        }

        private bool IsOpenTile(Vector2 pt)
        {
            CollisionData data = CollisionGrid.CollisionWorld.GetTileData(pt);

            // Every tile flag other than 2 counts as open.
            return data.Flag != 2;
        }
        internal void OnPointerHold(Vector2 position)
        {

        }

        internal void OnPointerUp(Vector2 position)
        {
            try
            {
                // Releasing the pointer ends a revive in progress: the ButtonComponent is told to
                // stop and the flag is cleared. If the player has no Entity, the method returns
                // early and IsRevivingPlayer stays true; any exception is swallowed.
                if (Account.Instance.Player != null && Account.Instance.Player.IsRevivingPlayer)
                {
                    var player = Account.Instance.Player.Entity;
                    if (player == null)
                        return;

                    ButtonComponent button = player.Get<ButtonComponent>();
                    if (button != null)
                        button.OnStopRevive();

                    Account.Instance.Player.IsRevivingPlayer = false;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The update
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            if (World.IsEnabled)
            {
                // The text system is switched off before the World's update and switched back on
                // only in DrawText, which then calls its Draw itself.
                this._textSystem.Enabled = false;

                // The same lock guards HandleManager's GetAnimation, GetAnimations, GetSprite and
                // DestroyAll, so none of them runs while flagged entities are destroyed and the
                // systems update.
                object lck = _handleManager.GetLock();

                lock (lck)
                {
                    // Flagged entities are destroyed before the World's systems update.
                    _handleManager.Update(gameTime);

                    this.World.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// The draw
        /// </summary>
        /// <param name="gameTime"></param>
        public void Draw(GameTime gameTime)
        {
            // Draw and DrawText do nothing while the World is disabled.
            if (World.IsEnabled)
                World.Draw(gameTime);
        }

        /// <summary>
        /// draw the name
        /// </summary>
        /// <param name="gameTime"></param>
        internal void DrawText(GameTime gameTime)
        {
            if (World.IsEnabled)
            {
                this._textSystem.Enabled = true;
                this._textSystem.Draw(gameTime);
            }
        }

        /// <summary>
        /// Counts clicks on other players for the double-click attack. It starts at 1 and becomes 2
        /// after a target request.
        /// </summary>
        private int _clickCount = 1;
    }
}
