/*
 * Draws the character sprites of entities that have a transform, an animation and a player
 * component. It skips entities that are hidden, farther than 200 units from the local player, or
 * outside a camera rectangle widened by 20 pixels per side. Players, and NPCs with a hero
 * appearance, are drawn as a stack of colored texture layers; other entities are drawn as one
 * frame. On a tile with a water flag, the sprite is drawn one pixel row at a time with a per-row
 * alpha instead. GetWaterPosition and GetTileIndex share an isReversed flag, and Draw records the
 * tile the entity last stood still on, which those helpers compare with the current tile while the
 * entity moves.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Entities.Systems;
using MonoGame.Extended.Sprites;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Entities.Components;
using Fenmevan.Utils;
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Systems.Draw
{
    public class AnimationSystem : EntityDrawSystem
    {
        private readonly SpriteBatch _spriteBatch;
        private readonly Camera _camera;

        private ComponentMapper<AnimationComponent> _animatedSpriteMapper;
        private ComponentMapper<PlayerComponent> _playerMapper;
        private ComponentMapper<Transform2> _transforMapper;

        /// <summary>
        /// Only entities holding all three components reach Draw; the game argument is not kept.
        /// </summary>
        public AnimationSystem(
            Game game,
            SpriteBatch spriteBatch,
            Camera camera) : base(Aspect.All(typeof(Transform2), typeof(AnimationComponent), typeof(PlayerComponent)))
        {
            _spriteBatch = spriteBatch;
            _camera = camera;
        }

        public override void Initialize(IComponentMapperService mapperService)
        {
             _transforMapper = mapperService.GetMapper<Transform2>();
            _animatedSpriteMapper = mapperService.GetMapper<AnimationComponent>();
            _playerMapper = mapperService.GetMapper<PlayerComponent>();
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (var entityId in ActiveEntities)
            {
                var animated = _animatedSpriteMapper.Get(entityId);
                var player = _playerMapper.Get(entityId);
                var transform = _transforMapper.Get(entityId);
                // Mapper lookups can still return null, so such entities are skipped rather than
                // drawn.
                if (animated == null || player == null || transform == null) continue;
                // Distance culling needs the local player's position, so nothing is drawn until
                // Account.Instance.Player exists.
                if (player.Character.IsHidden || Account.Instance.Player == null) continue;
                if(!transform.Position.WithinDistance(Account.Instance.Player.AbsolutePosition, 200f)) continue; //perf
                var cameraRect = new Rectangle(_camera.MapRectangle.Location, _camera.MapRectangle.Size);
                // Inflate grows the rectangle by 20 pixels on every side, so a sprite whose
                // position is just off-screen but whose frame reaches into view is still drawn.
                cameraRect.Inflate(20, 20);
                if (!cameraRect.Contains(transform.Position)) continue;

                // Each entity's depth is offset by a value derived from its handle to separate
                // entities in depth. Dead entities move to the 0.9 band, and realm bosses use a
                // fixed 0.5.
                var depth =
                    0.601f + Convert.ToInt32(player.Handle)
                        .ToHundredth();
                if (animated.State == AnimationComponent.AnimationState.Dead)
                    depth = 0.9f + Convert.ToInt32(player.Handle).ToHundredth();
                else if (player.Character.EntityType == Const.EntityType.RealmBoss)
                    depth = 0.5f;

                if (player.PcType == Const.EntityType.Player ||
                    (player.PcType == Const.EntityType.NPC && player.Character.Appearance is HeroAppearance))
                {
                    // The tile value is read as a flag set, so any one of the four water flags
                    // sends the draw through the row-by-row water path.
                    var tileType = (Const.TileTypes) player.Tile;
                    if (tileType.HasFlag(Const.TileTypes.WaterShallow) ||
                        tileType.HasFlag(Const.TileTypes.WaterMedium) ||
                        tileType.HasFlag(Const.TileTypes.WaterDeep) ||
                        tileType.HasFlag(Const.TileTypes.WaterCovered))
                        DrawPlayerWaterTransition(player, animated, transform, depth);
                    else
                    {
                        var region = (TexturePackerRegion2D) animated.Sprite.TextureRegion;
                        // Layers are drawn from the last index to the first, and depth grows by
                        // 0.000001 before each draw. Index 0 therefore ends up with the largest
                        // depth, and every layer gets its own depth.
                        for (var i = region.Regions2D.Length - 1; i >= 0; i--)
                        {
                            depth += 0.000001f;
                            _spriteBatch.Draw(region.Regions2D[i].Texture, transform.Position,
                                region.Regions2D[i].Bounds, region.RegionColors[i], 0, animated.Sprite.Origin,
                                transform.Scale, animated.Sprite.Effect, depth);
                        }
                    }
                }
                else
                {
                    var tileType = (Const.TileTypes) player.Tile;
                    if (tileType.HasFlag(Const.TileTypes.WaterShallow) ||
                        tileType.HasFlag(Const.TileTypes.WaterMedium) ||
                        tileType.HasFlag(Const.TileTypes.WaterDeep) ||
                        tileType.HasFlag(Const.TileTypes.WaterCovered))
                        DrawNPCWaterTransition(player, animated, transform, depth);
                    else
                    {
                        // Alive monsters without collision are drawn at 60 percent opacity.
                        var color = Color.White;
                        if (player.Character.EntityType == Const.EntityType.Monster &&
                            !player.Character.HasCollision &&
                            player.Character.IsAlive)
                            color = new Color(Color.White, 0.6f);
                        var region = animated.Sprite.TextureRegion;
                        // Frames taller than 20 pixels are lifted by their extra height, so a 52
                        // pixel frame is drawn 32 pixels higher and its bottom 20 rows line up
                        // with the position. This branch positions by the character's absolute
                        // position, not the transform.
                        var position = new Vector2(0, region.Bounds.Height - 20);
                        _spriteBatch.Draw(region.Texture, animated.Character.AbsolutePosition - position, region.Bounds,
                            color, 0, animated.Sprite.Origin, transform.Scale, animated.Sprite.Effect, depth);
                    }
                }

                // The tile is recorded only while standing still, so during a move animated.Tile
                // keeps the tile the move started from, and the water helpers compare it against
                // player.Tile.
                if (!player.IsMoving) animated.Tile = player.Tile;
            }
        }

        /// <summary>
        /// Draws a 20 by 20 area of each layer as twenty one-pixel rows. Each row is tinted with
        /// the layer color and an alpha chosen from the water level, the row, and the position
        /// within the 20-pixel grid.
        /// </summary>
        private void DrawPlayerWaterTransition(PlayerComponent player, AnimationComponent animation,
            Transform2 transform, float depth)
        {
            var region = (TexturePackerRegion2D) animation.Sprite.TextureRegion;

            var isReversed = false;
            // GetWaterPosition must run before GetTileIndex, because GetTileIndex can overwrite
            // the isReversed value it sets. While moving, the final value is true exactly when
            // player.Tile is greater than animation.Tile.
            var waterPos = GetWaterPosition(player, animation, transform, ref isReversed);
            var totalBarSpace = 256;
            var tileIndex = GetTileIndex(player, animation, ref isReversed);
            // Water level 1 gives tileMax 9 and tileMin 10; level 2 gives 14 and 20.
            var tileMax = (tileIndex + 1) * 5 - 1;
            var tileMin = tileIndex * 10;
            for (var i = region.Regions2D.Length - 1; i >= 0; i--)
            {
                depth += 0.000001f;
                for (var j = 0; j < 20; j++)
                {
                    var value = 20 - j;
                    var minByte = Convert.ToInt32(
                        totalBarSpace / (float) (tileMax - 5) *
                        (tileMin - 10 - value));
                    // Both alpha ends are clamped to 0..256, and the divisions inside are integer
                    // divisions. At level 1, 256 / 4 is 64 and tileMin - 10 - value is negative,
                    // so minAlpha is 256 for every row.
                    var minAlpha = Math.Max(
                        Math.Min(totalBarSpace - totalBarSpace / (tileMax - 5) * (tileMin - 10 - value),
                            totalBarSpace), 0);
                    var maxByte = Convert.ToInt32((float) (totalBarSpace / tileMax * (tileMin - value)));
                    // At level 1, 256 / 9 is 28, so maxAlpha = 256 - 28 * (10 - value). It stays
                    // at 256 down to value 10 and falls to 4 at value 1, the bottom row.
                    var maxAlpha = Math.Max(
                        Math.Min(totalBarSpace - totalBarSpace / tileMax * (tileMin - value), totalBarSpace), 0);
                    // Reversal swaps the two ends, so the blend runs from maxAlpha toward minAlpha
                    // instead.
                    if (isReversed)
                    {
                        var t = minAlpha;
                        minAlpha = maxAlpha;
                        maxAlpha = t;
                    }

                    // Linear blend: waterPos 0 gives minAlpha and waterPos 20 gives maxAlpha. With
                    // minAlpha 256, maxAlpha 116 and waterPos 10, the row alpha is 256 - 7 * 10 =
                    // 186.
                    var currentAlpha = Convert.ToInt16(Math.Max(minAlpha - (minAlpha - maxAlpha) / 20f * waterPos, 0));
                    var rect = new Rectangle(region.Regions2D[i].Bounds.X, region.Regions2D[i].Bounds.Y + j, 20, 1);
                    var color = new Color(region.RegionColors[i].R, region.RegionColors[i].G,
                        region.RegionColors[i].B, currentAlpha);
                    // Lowering the origin's Y by j places the one-row source rectangle j pixels
                    // below the sprite's top, where it sits in the full frame.
                    var animPos = new Vector2(animation.Sprite.Origin.X, animation.Sprite.Origin.Y - j);
                    _spriteBatch.Draw(region.Regions2D[i].Texture, transform.Position, rect, color, 0, animPos,
                        transform.Scale, animation.Sprite.Effect, depth);
                }
            }
        }

        /// <summary>
        /// Maps the tile to a water level from 1 (shallow) to 4 (covered), checking the deepest
        /// flag first so a tile with several flags takes the highest level; a tile with none of
        /// them returns its raw value. While moving, it uses the numerically larger of the current
        /// and recorded tiles. When they differ, it sets isReversed to whether player.Tile is the
        /// larger.
        /// </summary>
        private int GetTileIndex(PlayerComponent player, AnimationComponent animation, ref bool isReversed)
        {
            if (player.IsMoving)
            {
                var maxTile = (Const.TileTypes) Math.Max(player.Tile, animation.Tile);
                if (isReversed && player.Tile < animation.Tile)
                    isReversed = false;
                else if (isReversed == false && player.Tile > animation.Tile)
                    isReversed = true;
                var index = player.Tile;
                if (maxTile.HasFlag(Const.TileTypes.WaterCovered))
                    index = 4;
                else if (maxTile.HasFlag(Const.TileTypes.WaterDeep))
                    index = 3;
                else if (maxTile.HasFlag(Const.TileTypes.WaterMedium))
                    index = 2;
                else if (maxTile.HasFlag(Const.TileTypes.WaterShallow))
                    index = 1;
                return index;
            }
            else
            {
                var tileType = (Const.TileTypes) player.Tile;
                var index = player.Tile;
                if (tileType.HasFlag(Const.TileTypes.WaterCovered))
                    index = 4;
                else if (tileType.HasFlag(Const.TileTypes.WaterDeep))
                    index = 3;
                else if (tileType.HasFlag(Const.TileTypes.WaterMedium))
                    index = 2;
                else if (tileType.HasFlag(Const.TileTypes.WaterShallow))
                    index = 1;
                return index;
            }
        }

        /// <summary>
        /// Works like the player version but on one texture region. Every row of the frame is drawn
        /// with a white tint and its own alpha, the row count is the frame height rather than 20,
        /// and depth is raised only once.
        /// </summary>
        private void DrawNPCWaterTransition(PlayerComponent player, AnimationComponent animation, Transform2 transform,
            float depth)
        {
            var region = animation.Sprite.TextureRegion;
            var isReversed = false;
            var waterPos = GetWaterPosition(player, animation, transform, ref isReversed);
            var totalBarSpace = 256;
            var tileIndex = GetTileIndex(player, animation, ref isReversed);
            var tileMax = (tileIndex + 1) * 5 - 1;
            var tileMin = tileIndex * 10;
            depth = depth + 0.000001f;
            for (var i = 0; i < region.Bounds.Height; i++)
            {
                var value = region.Bounds.Height - i;
                var minByte = Convert.ToInt32(totalBarSpace / (float) (tileMax - 5) *
                                              (tileMin - 10 - value));
                var minAlpha = Math.Max(
                    Math.Min(totalBarSpace - totalBarSpace / (tileMax - 5) * (tileMin - 10 - value), totalBarSpace), 0);
                var maxByte = Convert.ToInt32(totalBarSpace / tileMax * (tileMin - value));
                var maxAlpha =
                    Math.Max(Math.Min(totalBarSpace - totalBarSpace / tileMax * (tileMin - value), totalBarSpace), 0);
                if (isReversed)
                {
                    var t = minAlpha;
                    minAlpha = maxAlpha;
                    maxAlpha = t;
                }

                var currentAlpha = Convert.ToInt16(Math.Max(minAlpha - (minAlpha - maxAlpha) / 20f * waterPos, 0));
                // Alive entities without collision get 60 percent of the computed alpha; unlike
                // the non-water path, this has no monster check.
                if (!player.Character.HasCollision && player.Character.IsAlive)
                    currentAlpha = (short) (currentAlpha * 0.6f);
                var rect = new Rectangle(region.Bounds.X, region.Bounds.Y + i, region.Bounds.Width, 1);
                var color = new Color(Color.White, currentAlpha);
                var animPos = new Vector2(animation.Sprite.Origin.X, animation.Sprite.Origin.Y - i);
                // Same lift as the non-water path, frame height minus 20, but subtracted from the
                // transform position.
                var scalePos = new Vector2(0, region.Bounds.Height - 20);
                _spriteBatch.Draw(region.Texture, transform.Position - scalePos, rect, color, 0,
                    animPos, transform.Scale, animation.Sprite.Effect, depth);
            }
        }

        /// <summary>
        /// Returns a value from 0 to 20 taken from the position within the 20-pixel grid along the
        /// axis of travel. It returns 20 when the entity is not moving or its tile equals the
        /// recorded one; moving up or left also sets isReversed.
        /// </summary>
        private int GetWaterPosition(PlayerComponent player, AnimationComponent animation, Transform2 transform,
            ref bool isReversed)
        {
            var waterPos = 20;
            if (player.IsMoving)
            {
                if (animation.Tile != player.Tile)
                {
                    // Zero horizontal velocity means a vertical move. Moving up at Y 47 gives 47 %
                    // 20 = 7 with reversal, and moving down gives 20 - 7 = 13.
                    if (player.Velocity.X == 0)
                        if (player.Velocity.Y < 0)
                        {
                            waterPos = (int) transform.Position.Y % 20;
                            isReversed = true;
                        }
                        else
                        {
                            waterPos = 20 - (int) transform.Position.Y % 20;
                        }
                    else
                    {
                        // Otherwise the horizontal axis decides, even for diagonal moves. Moving
                        // right at X 45 gives 20 - 5 = 15, and moving left gives 5 with reversal.
                        if (player.Velocity.X > 0)
                            waterPos = 20 - (int) transform.Position.X % 20;
                        else
                        {
                            waterPos = (int) transform.Position.X % 20;
                            isReversed = true;
                        }
                    }
                }
            }

            return waterPos;
        }
    }
}
