/*
 * Decides what happens to the front queued movement of each moving collision body by testing it
 * against other bodies and against the tile flags of the loaded map. Components are sorted into
 * static and moving lists as the component mapper reports them. When the map renderer reports a
 * new map, the lists are cleared, the grid is rebuilt, and the local player's tile and map
 * condition are refreshed. Update checks each movement once, through its ProcessCollision flag. A
 * blocked move raises OnCollision. An unblocked one sends CP_MOVE_PC with the position one tile
 * behind and applies inner warps.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Collisions;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Entities.Systems;
using MonoGame.Extended.Tiled;
using Fenmevan.Entities.Components;
using Fenmevan.Map;
using Fenmevan.Network;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Entities.Systems.Update
{
    public class CollisionSystem : EntityUpdateSystem
    {
        private ComponentMapper<CollisionComponent> _collisionMapper;
        private MapRenderer _mapRenderer;
        /// <summary>
        /// Bodies are split by IsStatic at the moment they are added. Only moving bodies are
        /// checked as movers in Update, while both lists act as obstacles.
        /// </summary>
        private readonly List<CollisionComponent> _staticBodies = new List<CollisionComponent>();
        private readonly List<CollisionComponent> _movingBodies = new List<CollisionComponent>();
        /// <summary>
        /// Guards both body lists between the mapper events and Update.
        /// </summary>
        private object _objLock = new object();
        public CollisionGrid CollisionGrid { get; }

        public CollisionSystem(MapRenderer mapRenderer, CollisionGrid collisionGrid)
            : base(Aspect.All(typeof(CollisionComponent)))
        {
            // Subscribing here means every map loaded after construction rebinds the grid and
            // resets the body lists through MapLoaded.
            mapRenderer.MapLoaded += MapLoaded;
            _mapRenderer = mapRenderer;
            CollisionGrid = collisionGrid;
        }

        public override void Initialize(IComponentMapperService mapperService)
        {
            _collisionMapper = mapperService.GetMapper<CollisionComponent>();
            // The body lists follow the mapper's own add and remove events, not the system's
            // entity subscription.
            _collisionMapper.EntityAdded += EntityAdded;
            _collisionMapper.EntityRemoved += EntityRemoved;
        }
        public void MapLoaded(object sender, EventArgs e)
        {
            var mapRenderer = (MapRenderer)sender;
            // Hands this system to the renderer and rebuilds the grid from the new map before the
            // player lookup below reads it.
            mapRenderer.Collisions = this;
            CollisionGrid.LoadMap(mapRenderer);

            _staticBodies.Clear();
            _movingBodies.Clear();
            // The lists and the mapper's component store are cleared together, so no body from the
            // previous map remains as an obstacle or mover.
            _collisionMapper.Components.Clear();

            if (Account.Instance.Player != null)
            {
                // The player's tile flags are refreshed from the new grid straight away, so they
                // are correct before any movement is checked.
                var data = CollisionGrid.GetCollision(Account.Instance.Player.Position);
                Account.Instance.Player.SetTile((TileTypes)data.Flag);

                // Earlier map conditions are removed first, so at most one remains afterwards and
                // none on a normal map.
                Account.Instance.Player.Conditions.RemoveAll(typeof(MapCondition));
                if (CollisionGrid.MapType != MapType.normal)
                    Account.Instance.Player.Conditions.Add(new MapCondition(CollisionGrid.MapType));
                Account.Instance.Player.Map.MapType = CollisionGrid.MapType;
            }
        }
        protected void EntityAdded(object sender, int entityId)
        {
            if (!_collisionMapper.Has(entityId))
                return;

            var component = _collisionMapper.Get(entityId);
            lock (_objLock)
            {
                // The list chosen here must match the one EntityRemoved removes from, which
                // repeats the same IsStatic test.
                if (component.IsStatic)
                    _staticBodies.Add(component);
                else
                    _movingBodies.Add(component);
            }
        }
        protected void EntityRemoved(object sender, int entityId)
        {
            if (!_collisionMapper.Has(entityId))
                return;

            var component = _collisionMapper.Get(entityId);
            lock (_objLock)
            {
                if (component.IsStatic)
                    _staticBodies.Remove(component);
                else
                    _movingBodies.Remove(component);
            }
        }
        public override void Update(GameTime gameTime)
        {
            lock (_objLock)
            {
                foreach (var a in _movingBodies)
                {
                    var hit = false;
                    // Only a body with a queued movement is checked, and only the front movement,
                    // which is peeked and left in the queue.
                    if (a.Character.Movements.Count > 0)
                    {
                        Movement movement;
                        a.Character.Movements.TryPeek(out movement);
                        if (!movement.ProcessCollision)
                        {
                            continue;
                        }
                        // Clearing the flag marks this movement as checked, so the same step is
                        // not evaluated again on later frames.
                        movement.ProcessCollision = false;

                        var position = a.Position;
                        foreach (var b in _staticBodies.Concat(_movingBodies))
                        {
                            if (a == b)
                            {
                                continue;
                            }

                            var diff = a.Position - b.Position;
                            // Bodies interact only when their positions are exactly equal, so this
                            // is a same-spot test rather than an overlap test.
                            if (diff == Vector2.Zero)
                            {
                                var emotes = a.Character.EmoteLeft != EmoteType.None || b.Character.EmoteLeft != EmoteType.None;

                                // When either side counts as attackable, the move is blocked only
                                // if b is alive and either has collision enabled or an emote is
                                // present. Otherwise an emote on either side is required. Example:
                                // a player stepping onto a dead monster passes, and onto a living
                                // monster with collision is blocked.
                                var attackable = a.Character.EntityType == EntityType.Monster || b.Character.EntityType == EntityType.NPC || b.Character.EntityType == EntityType.Monster;
                                var alive = b.Character.IsAlive;
                                if (emotes || (attackable && b.Character.HasCollision))
                                {
                                    if ((alive && attackable) || !attackable)
                                    {
                                        hit = true;
                                        a.OnCollision(a, b, Vector2.Zero);
                                        //rotation
                                        if (a.Character.DirectionUpdated)
                                        {
                                            // If the facing changed with this move, the rotation
                                            // alone is sent and applied even though the step is
                                            // blocked.
                                            CharacterSend.CP_ROTATE(movement.Direction);
                                            a.Character.Direction = movement.Direction;
                                            a.Character.DirectionUpdated = false;
                                        }
                                        // Returning ends the whole Update, so moving bodies after
                                        // this one wait until the next frame.
                                        return;
                                    }
                                }
                            }
                        }
                        //map
                        var collisionData = CollisionGrid.GetCollision(a.Position);
                        // The tile flags at the body's current position drive every map check
                        // below. Several checks can apply at once, and each can set hit.
                        var flags = (TileTypes)collisionData.Flag;

                        //solid
                        if (flags.HasFlag(TileTypes.Solid))
                        {
                            a.OnCollision(a, null, Vector2.Zero);
                            hit = true;
                            //rotation
                            if (a.Character.DirectionUpdated)
                            {
                                CharacterSend.CP_ROTATE(movement.Direction);
                                a.Character.Direction = movement.Direction;
                                a.Character.DirectionUpdated = false;
                            }
                            // A solid tile that is also a warp stops the body and ends Update
                            // before the tile, move and velocity steps below.
                            if (flags.HasFlag(TileTypes.Warp))
                            {
                                hit = false;
                                a.Character.Velocity = Vector2.Zero;
                                return;
                            }
                        }
                        //doors
                        if (flags.HasFlag(TileTypes.Door))
                        {
                            var warp = false;
                            // A door blocks only when the tile under the body on the layer named
                            // Dynamic has a collision flag equal to 2048. Without that layer or a
                            // tile there, the door is passable.
                            var layer = _mapRenderer.Map.TileLayers.Where(f => f.Name == "Dynamic").FirstOrDefault();
                            if (layer != null)
                            {
                                // Uses the position captured before the body checks, truncated to
                                // whole units.
                                var center = new Point((int)position.X, (int)position.Y);
                                var id = _mapRenderer.GetTileId(layer, center);
                                if (id > 0)
                                {
                                    warp = _mapRenderer.GetCollision(layer, id).Flag == 2048;
                                }
                            }
                            if (warp)
                            {
                                hit = true;
                                a.OnCollision(a, null, Vector2.Zero);
                            }
                        }
                        // A player cannot step onto a safe tile while any recorded attacker is not
                        // a player.
                        if (a.Character.EntityType == EntityType.Player && flags.HasFlag(TileTypes.Safe) && ((Player)a.Character).Attackers.Values.Any(f => f.EntityType != EntityType.Player))
                        {
                            hit = true;
                            a.OnCollision(a, null, Vector2.Zero);
                        }

                        //minecart
                        if (a.Character.Mount == MountIds.MineCart && !flags.HasFlag(TileTypes.Track))
                        {
                            hit = true;
                            a.OnCollision(a, null, Vector2.Zero);
                        }

                        // Tile flags are stored on the character whether or not the move was
                        // blocked.
                        a.Character.SetTile(flags);

                        if (!hit)
                        {
                            var player = (Player)a.Character;
                            // Characters showing these emotes are kept off safe tiles, and off
                            // warp tiles that have no warp object at this position.
                            if (player.EmoteLeft == EmoteType.Skull || player.EmoteLeft == EmoteType.Shield || player.EmoteLeft == EmoteType.SkullAbuser)
                            {
                                if (flags.HasFlag(TileTypes.Safe))
                                {
                                    a.OnCollision(a, null, Vector2.Zero);
                                    hit = true;
                                    return;
                                }
                                if (flags.HasFlag(TileTypes.Warp) && !_mapRenderer.GetWarpObject(position))
                                {
                                    a.OnCollision(a, null, Vector2.Zero);
                                    hit = true;
                                    return;
                                }
                            }

                            if (a.Character.Mount == MountIds.MineCart)
                                a.Character.SetSpeed(0.6f);

                            var animation = a.Character.Entity.Get<AnimationComponent>();
                            // One tile (20 units) back along the move direction. For example,
                            // position (100, 60) moving (1, 0) sends (80, 60).
                            var revertPosition = a.Position - movement.Direction * 20f;

                            CharacterSend.CP_MOVE_PC(new Position((int)revertPosition.X, (int)revertPosition.Y, a.Z), movement.Direction);
                            a.Character.DirectionUpdated = false;

                            if (a.Character.Mount == MountIds.MineCart)
                            {
                                Movement dl;
                                // An accepted mine cart movement is removed here; other accepted
                                // movements stay queued.
                                a.Character.Movements.TryDequeue(out dl);
                            }

                            if (flags.HasFlag(TileTypes.Warp) && collisionData.Type == "inner")
                            {
                                // The inner warp target is stored as tile coordinates "x,y" and
                                // scaled by 20, so "3,4" becomes (60, 80). Convert.ToInt32 throws
                                // on a non-numeric part.
                                var temp = collisionData.Properties["position"].Split(',');
                                var newWarpPos = new Vector2(Convert.ToInt32(temp[0]), Convert.ToInt32(temp[1])) * 20f;
                                movement.EndPosition = newWarpPos;
                                a.Character.Position = newWarpPos;
                            }
                        }
                        // Velocity is cleared after every checked movement that reaches this
                        // point, whether blocked or not.
                        a.Character.Velocity = Vector2.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Returns how far first overlaps second on each axis, signed to push first away from
        /// second's center, or zero when they do not overlap. Example: (0,0,20,20) against
        /// (15,5,20,20) gives center gaps of -15 and -5 and depths of -5 and -15. The -15 is
        /// dropped by the clamp below, so the result is (-5, 0).
        /// </summary>
        public Vector2 IntersectionDepth(RectangleF first, RectangleF second)
        {
            var halfWidth1 = first.Width / 2.0f;
            var halfHeight1 = first.Height / 2.0f;
            var halfWidth2 = second.Width / 2.0f;
            var halfHeight2 = second.Height / 2.0f;

            var centerFirst = new Vector2(first.Left + halfWidth1, first.Top + halfHeight1);
            var centerSecond = new Vector2(second.Left + halfWidth2, second.Top + halfHeight2);

            var distanceX = centerFirst.X - centerSecond.X;
            var distanceY = centerFirst.Y - centerSecond.Y;
            var minimumDistanceX = halfWidth1 + halfWidth2;
            var minimumDistanceY = halfHeight1 + halfHeight2;

            if (Math.Abs(distanceX) >= minimumDistanceX || Math.Abs(distanceY) >= minimumDistanceY)
                return Vector2.Zero;
            // Calculate and return intersection depths.
            var depthX = distanceX > 0 ? minimumDistanceX - distanceX : -minimumDistanceX - distanceX;
            var depthY = distanceY > 0 ? minimumDistanceY - distanceY : -minimumDistanceY - distanceY;

            //hack to get rid of spazzing
            depthX = depthX > 8f || depthX < -8f ? 0f : depthX;
            depthY = depthY > 8f || depthY < -8f ? 0f : depthY;

            return new Vector2(depthX, depthY);
        }
    }
}
