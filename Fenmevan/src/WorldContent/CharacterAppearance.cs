/*
 * Loads the sprite sheet for a non-player entity and hands out texture regions from it. The
 * constructor picks one texture and builds a grid atlas over it, with 20-pixel cells for mobs,
 * mobs2 and npc and 40-pixel cells for bosses. SetSize then sets Scale and may overwrite some
 * regions of that atlas with larger rectangles. GetImage chooses its region index by whether Scale
 * is 2 or 3. SetSize and both region getters read the atlas the constructor made, so they rely on
 * one having been created.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Fenmevan.Utils;
using MonoGame.Extended.TextureAtlases;
using System;
using Fenmevan.Utils.Const;

namespace Fenmevan.WorldContent
{
    /// <summary>
    /// Picks the sprite sheet by entity type and image index: monsters below 25 use mobs, below 50
    /// mobs2, bosses and friendly monsters bosses, NPCs npc.
    /// </summary>
    public class CharacterAppearance : IAppearance
    {
        /// <summary>
        /// Set only in the constructor. It stays null when no branch matches, for example a monster
        /// with image index 50 or more, or an entity type outside the listed ones.
        /// </summary>
        private TextureAtlas _textureAtlas;
        public TextureAtlas CharacterTextureAtlas => _textureAtlas;
        public Texture2D Texture { get; set; }
        public int Index { get; set; }
        public Vector2 Scale { get; set; }
        public EntityType EntityType { get; set; }

        public CharacterAppearance(Game game, EntityType entity, byte imageIndex)
        {
            // Scale starts at one, so GetImage uses the unscaled index formula until SetSize is
            // called.
            Scale = Vector2.One;
            EntityType = entity;
            Index = imageIndex;

            // The field is always null at this point in a new instance. The null check on the next
            // branch is what keeps a monster below 25 from also taking mobs2.
            if (_textureAtlas == null && 
                (entity == EntityType.Monster && imageIndex < 25))
            {
                Texture = GameConfig.Textures["mobs"];
                _textureAtlas = TextureAtlas.Create("Animations/mobs", Texture, 20, 20);
            }

            // Because of the && and || grouping, a realm boss always takes the bosses sheet here,
            // whatever was chosen above.
            if (_textureAtlas == null &&
                (entity == EntityType.Monster && imageIndex < 50))
            {
                Texture = GameConfig.Textures["mobs2"];
                _textureAtlas = TextureAtlas.Create("Animations/mobs2", Texture, 20, 20);
            }
            else if (_textureAtlas == null &&
                (entity == EntityType.Boss || entity == EntityType.FriendlyMonster) || entity == EntityType.RealmBoss)
            {
                Texture = GameConfig.Textures["bosses"];
                _textureAtlas = TextureAtlas.Create("Animations/bosses", Texture, 40, 40);
            }
            else if (_textureAtlas == null && entity == EntityType.NPC)
            {
                Texture = GameConfig.Textures["npc"];
                _textureAtlas = TextureAtlas.Create("Animations/npc", Texture, 20, 20);
            }
        }

        /// <summary>
        /// Returns the raw atlas region, without the size-dependent index mapping that GetImage
        /// applies.
        /// </summary>
        public TextureRegion2D GetRegion(int index)
        {
            return _textureAtlas.GetRegion(index);
        }

        /// <summary>
        /// Size 2 and 3 redefine the 15 regions of this index as 40-pixel-tall frames in row
        /// Index*40; other sizes only change Scale.
        /// </summary>
        public void SetSize(byte size)
        {
            Scale = new Vector2(size, size);
            // Row offset in pixels, one 40-pixel row per image index: index 3 gives y 120.
            int tempIndex = Index * 40;

            // Size is a byte, so this float comparison is exact. Only offsets 0 to 10 are replaced
            // here, so Index*15+11 to +14 keep their earlier rectangles. Each frame's x advances
            // by the width of the frame before it; for example, Index 2 puts region 33 at (60, 80,
            // 40, 40).
            if (Scale.X == 2)
            {
                var texture = _textureAtlas.Texture;
                _textureAtlas.SetRegion(Index * 15,         new TextureRegion2D(texture, 0, tempIndex, 20, 40));
                _textureAtlas.SetRegion(Index * 15 + 1,     new TextureRegion2D(texture, 20, tempIndex, 20, 40));
                _textureAtlas.SetRegion(Index * 15 + 2,     new TextureRegion2D(texture, 40, tempIndex, 20, 40));
                _textureAtlas.SetRegion(Index * 15 + 3,     new TextureRegion2D(texture, 60, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 4,     new TextureRegion2D(texture, 100, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 5,     new TextureRegion2D(texture, 140, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 6,     new TextureRegion2D(texture, 180, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 7,     new TextureRegion2D(texture, 220, tempIndex, 20, 40));
                _textureAtlas.SetRegion(Index * 15 + 8,     new TextureRegion2D(texture, 240, tempIndex, 20, 40));
                _textureAtlas.SetRegion(Index * 15 + 9,     new TextureRegion2D(texture, 260, tempIndex, 20, 40));
                _textureAtlas.SetRegion(Index * 15 + 10,    new TextureRegion2D(texture, 280, tempIndex, 40, 40));
            }
            else if (Scale.X == 3)
            {
                // All 15 frames are 40 by 40 and sit side by side, so offset k is at x = 40k and
                // offset 14 is at x 560.
                var texture = _textureAtlas.Texture;
                _textureAtlas.SetRegion(Index * 15,         new TextureRegion2D(texture, 0, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 1,     new TextureRegion2D(texture, 40, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 2,     new TextureRegion2D(texture, 80, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 3,     new TextureRegion2D(texture, 120, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 4,     new TextureRegion2D(texture, 160, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 5,     new TextureRegion2D(texture, 200, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 6,     new TextureRegion2D(texture, 240, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 7,     new TextureRegion2D(texture, 280, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 8,     new TextureRegion2D(texture, 320, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 9,     new TextureRegion2D(texture, 360, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 10,    new TextureRegion2D(texture, 400, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 11,    new TextureRegion2D(texture, 440, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 12,    new TextureRegion2D(texture, 480, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 13,    new TextureRegion2D(texture, 520, tempIndex, 40, 40));
                _textureAtlas.SetRegion(Index * 15 + 14,    new TextureRegion2D(texture, 560, tempIndex, 40, 40));
            }
        }

        /// <summary>
        /// Scaled sprites use the second frame of their 15-frame block; others use 12 frames per
        /// index, wrapping every 25 indices.
        /// </summary>
        public TextureRegion2D GetImage()
        {
            // For example, unscaled Index 30 gives 30 % 25 * 12 + 1 = 61, while Index 2 at size 3
            // gives 2 * 15 + 1 = 31.
            if (Scale.X == 2 || Scale.X == 3)
                return _textureAtlas.GetRegion(Index * 15 + 1);
            else
                return _textureAtlas.GetRegion(Index % 25 * 12 + 1);
        }
    }
}
