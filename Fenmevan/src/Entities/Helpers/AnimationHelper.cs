/*
 * Builds MonoGame.Extended sprite-sheet animation factories for the hero, ordinary characters,
 * bosses and attack effects. Each loader fills an array of texture regions, where a region's
 * position in the array is its frame number. It wraps the array in a SpriteSheetAnimationFactory
 * and registers named animations as lists of those frame numbers, each with a per-frame duration
 * and an optional looping flag. Each hero frame is built from seven part regions of the
 * HeroAppearance, each paired with a palette colour, and purchased skin flags decide where one
 * layer sits. Character and boss frames come from the appearance's own atlas, while teleport and
 * attack frames come from the shared GameConfig.Atlas, so an array's layout and its Add calls must
 * change together.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended.Animations.SpriteSheets;
using MonoGame.Extended.TextureAtlases;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Helpers;

/// <summary>
/// Holds only static loaders with no fields, so each call reads its inputs afresh and returns a new
/// factory.
/// </summary>
public class AnimationHelper
{
    /// <summary>
    /// Builds 19 hero frames: 0-2 face south, 3-4 west, 5-6 east, 7-9 north, 10 is the dead frame
    /// and 11-18 the teleport sequence. Each layer of a frame reads region HeroPart[n]*12 + frame
    /// from the appearance, so each part choice owns 12 consecutive regions and frames 0-10 use the
    /// first 11 of them. The speed argument only sets the walk durations; idle, dead and appearing
    /// use fixed durations.
    /// </summary>
    public static SpriteSheetAnimationFactory LoadPlayerAnimation(Game game, HeroAppearance appearance, float speed)
    {
        // This shared atlas is only read for the teleport regions; all part regions come from
        // appearance.GetRegion.
        var atlas = GameConfig.Atlas;
        // Base region of each part's block of 12. For example, HeroPart[0] = 3 gives north = 36,
        // so that layer of frame 8 is region 44. The variable names do not follow HeroPart order:
        // north reads index 0, west 1, east 2 and south 3.
        var north = appearance.HeroPart[0] * 12;
        var east = appearance.HeroPart[2] * 12;
        var south = appearance.HeroPart[3] * 12;
        var west = appearance.HeroPart[1] * 12;
        // HeroPart[4] is both this layer's base and the value tested against purchased skin
        // locations below.
        var sword = appearance.HeroPart[4] * 12;
        var accessory1 = appearance.HeroPart[5] * 12;
        var accessory2 = appearance.HeroPart[6] * 12;
        // HeroPartColor[0] is looked up in the skin palette and every other colour index in the
        // clothing palette.
        var clothingPalette = HeroAppearance.ClothingColors.ColorList;
        var skinPalette = HeroAppearance.SkinColors.ColorList;
        // Nineteen slots match frame numbers 0-18 used by the Add calls; a slot left unfilled
        // would stay null in the factory's frame list.
        var gifts = new TextureRegion2D[19];
        // Locations of purchased skins flagged UnderHair, and on the next line OverFront; only
        // HeroPart[4] is compared against them. They are read once per call, so a factory built
        // earlier does not reflect later purchases.
        var underHair = Account.Instance.Purchases.Skins.Where(f => f.UnderHair).Select(g => g.Location).ToList();
        var overFront = Account.Instance.Purchases.Skins.Where(f => f.OverFront).Select(g => g.Location).ToList();
        // South frames 0-2, named South0 to South2. Whether HeroPart[4] is an UnderHair location
        // decides where its layer sits among the seven.
        for (var i = 0; i < 3; i++)
        {
            // With an UnderHair skin the sword layer sits fifth, between east and west, which is
            // the same order the west and east frames use.
            if (underHair.Contains(appearance.HeroPart[4]))
            {
                // Layer k of the region array is paired with colour k, and the layer built from
                // HeroPart[n] always gets HeroPartColor[n] (the skin palette only for n = 0).
                // Moving a layer therefore means moving its colour to the same position. The
                // trailing 0, 0, 20, 20 are the same for every hero frame.
                gifts[i] = new TexturePackerRegion2D("South" + i, new TextureRegion2D[]
                {
                    appearance.GetRegion(north + i),
                    appearance.GetRegion(accessory2 + i),
                    appearance.GetRegion(south + i),
                    appearance.GetRegion(east + i),
                    appearance.GetRegion(sword +i),
                    appearance.GetRegion(west + i),
                    appearance.GetRegion(accessory1 + i)
                },
                    new[]
                    {
                        skinPalette[appearance.HeroPartColor[0]],
                        clothingPalette[appearance.HeroPartColor[6]],
                        clothingPalette[appearance.HeroPartColor[3]],
                        clothingPalette[appearance.HeroPartColor[2]],
                        clothingPalette[appearance.HeroPartColor[4]],
                        clothingPalette[appearance.HeroPartColor[1]],
                        clothingPalette[appearance.HeroPartColor[5]]
                    },
                    0, 0, 20, 20);
            }
            else
            {
                // Otherwise the sword layer moves to the front and HeroPartColor[4] moves to the
                // front with it; the other six layers keep their relative order.
                gifts[i] = new TexturePackerRegion2D("South" + i, new TextureRegion2D[]
                    {
                        appearance.GetRegion(sword +i),
                        appearance.GetRegion(north + i),
                        appearance.GetRegion(accessory2 + i),
                        appearance.GetRegion(south + i),
                        appearance.GetRegion(east + i),
                        appearance.GetRegion(west + i),
                        appearance.GetRegion(accessory1 + i)
                    },
                    new[]
                    {
                        clothingPalette[appearance.HeroPartColor[4]],
                        skinPalette[appearance.HeroPartColor[0]],
                        clothingPalette[appearance.HeroPartColor[6]],
                        clothingPalette[appearance.HeroPartColor[3]],
                        clothingPalette[appearance.HeroPartColor[2]],
                        clothingPalette[appearance.HeroPartColor[1]],
                        clothingPalette[appearance.HeroPartColor[5]]
                    },
                    0, 0, 20, 20);
            }
        }
        // West frames 3 and 4 always use the order with sword fifth, with no purchase check.
        // Appending i gives the names West3 and West4.
        for (var i = 3; i < 5; i++)
            gifts[i] = new TexturePackerRegion2D("West" + i, new TextureRegion2D[]
                {
                    appearance.GetRegion(north + i),
                    appearance.GetRegion(accessory2 + i),
                    appearance.GetRegion(south + i),
                    appearance.GetRegion(east + i),
                    appearance.GetRegion(sword +i),
                    appearance.GetRegion(west + i),
                    appearance.GetRegion(accessory1 + i)
                },
                new[]
                {
                    skinPalette[appearance.HeroPartColor[0]],
                    clothingPalette[appearance.HeroPartColor[6]],
                    clothingPalette[appearance.HeroPartColor[3]],
                    clothingPalette[appearance.HeroPartColor[2]],
                    clothingPalette[appearance.HeroPartColor[4]],
                    clothingPalette[appearance.HeroPartColor[1]],
                    clothingPalette[appearance.HeroPartColor[5]]
                },
                0, 0, 20, 20);
        // East frames 5 and 6 use the same layer and colour order as west, named East5 and East6.
        for (var i = 5; i < 7; i++)
            gifts[i] = new TexturePackerRegion2D("East" + i, new TextureRegion2D[]
                {
                    appearance.GetRegion(north + i),
                    appearance.GetRegion(accessory2 + i),
                    appearance.GetRegion(south + i),
                    appearance.GetRegion(east + i),
                    appearance.GetRegion(sword +i),
                    appearance.GetRegion(west + i),
                    appearance.GetRegion(accessory1 + i)
                },
                new[]
                {
                    skinPalette[appearance.HeroPartColor[0]],
                    clothingPalette[appearance.HeroPartColor[6]],
                    clothingPalette[appearance.HeroPartColor[3]],
                    clothingPalette[appearance.HeroPartColor[2]],
                    clothingPalette[appearance.HeroPartColor[4]],
                    clothingPalette[appearance.HeroPartColor[1]],
                    clothingPalette[appearance.HeroPartColor[5]]
                },
                0, 0, 20, 20);
        // North frames 7-9, where HeroPart[4] is checked against the OverFront list instead.
        for (var i = 7; i < 10; i++)
        {
            if (overFront.Contains(appearance.HeroPart[4]))
            {
                // With an OverFront skin, accessory1 moves up to fifth and sword sits sixth,
                // before west; the colours HeroPartColor[5], [4] and [1] follow the same order.
                gifts[i] = new TexturePackerRegion2D("North" + i,
                    new TextureRegion2D[]
                    {
                        appearance.GetRegion(north + i),
                        appearance.GetRegion(accessory2 + i),
                        appearance.GetRegion(south + i),
                        appearance.GetRegion(east + i),
                        appearance.GetRegion(accessory1 + i),
                        appearance.GetRegion(sword +i),
                        appearance.GetRegion(west + i)
                    },
                    new[]
                    {
                        skinPalette[appearance.HeroPartColor[0]],
                        clothingPalette[appearance.HeroPartColor[6]],
                        clothingPalette[appearance.HeroPartColor[3]],
                        clothingPalette[appearance.HeroPartColor[2]],
                        clothingPalette[appearance.HeroPartColor[5]],
                        clothingPalette[appearance.HeroPartColor[4]],
                        clothingPalette[appearance.HeroPartColor[1]]
                    },
                    0, 0, 20, 20);
            }
            else
            {
                // Otherwise sword is the last layer and west moves up to sixth, with colours [1]
                // and [4] swapped to match.
                gifts[i] = new TexturePackerRegion2D("North" + i,
                    new TextureRegion2D[]
                    {
                        appearance.GetRegion(north + i),
                        appearance.GetRegion(accessory2 + i),
                        appearance.GetRegion(south + i),
                        appearance.GetRegion(east + i),
                        appearance.GetRegion(accessory1 + i),
                        appearance.GetRegion(west + i),
                        appearance.GetRegion(sword +i)
                    },
                    new[]
                    {
                        skinPalette[appearance.HeroPartColor[0]],
                        clothingPalette[appearance.HeroPartColor[6]],
                        clothingPalette[appearance.HeroPartColor[3]],
                        clothingPalette[appearance.HeroPartColor[2]],
                        clothingPalette[appearance.HeroPartColor[5]],
                        clothingPalette[appearance.HeroPartColor[1]],
                        clothingPalette[appearance.HeroPartColor[4]]
                    },
                    0, 0, 20, 20);
            }
        }
        // The single dead frame at slot 10 reads region base + 10 of each part. Its order ends
        // with west, accessory1 and sword, and their colours [1], [5] and [4] follow.
        gifts[10] = new TexturePackerRegion2D("Dead" + 10,
            new TextureRegion2D[]
            {
                appearance.GetRegion(north + 10),
                appearance.GetRegion(accessory2 + 10),
                appearance.GetRegion(south + 10),
                appearance.GetRegion(east + 10),
                appearance.GetRegion(west + 10),
                appearance.GetRegion(accessory1 + 10),
                appearance.GetRegion(sword +10)
            },
            new[]
            {
                skinPalette[appearance.HeroPartColor[0]],
                clothingPalette[appearance.HeroPartColor[6]],
                clothingPalette[appearance.HeroPartColor[3]],
                clothingPalette[appearance.HeroPartColor[2]],
                clothingPalette[appearance.HeroPartColor[1]],
                clothingPalette[appearance.HeroPartColor[5]],
                clothingPalette[appearance.HeroPartColor[4]]
            },
            0, 0, 20, 20);
        // j counts 1 to 8 while i counts 11 to 18, so slot 11 gets teleport1 and slot 18 gets
        // teleport8. Each is a one-region frame paired with Color.White, and all eight share the
        // name Appearing.
        var j = 1;
        for (var i = 11; i < 19; i++)
        {
            gifts[i] = new TexturePackerRegion2D("Appearing",
                new[] { atlas.GetRegion("teleport" + j) },
                new[] { Color.White },
                0, 0, 20, 20);
            j++;
        }
        // Slot order becomes frame numbering, so every number in the Add calls below indexes this
        // list.
        var newFactory = new SpriteSheetAnimationFactory(gifts.ToList());
        // Idle animations hold one frame. Frames 3 and 5 are also the first walk frames for west
        // and east, while south and north idle on frames 0 and 7, which their walks skip.
        newFactory.Add("idleSouth", new SpriteSheetAnimationData(new[] { 0 }, 0.2f));
        newFactory.Add("idleWest", new SpriteSheetAnimationData(new[] { 3 }, 0.2f));
        newFactory.Add("idleEast", new SpriteSheetAnimationData(new[] { 5 }, 0.2f));
        newFactory.Add("idleNorth", new SpriteSheetAnimationData(new[] { 7 }, 0.2f));
        // Walk duration scales with speed. For example, speed 0.8 gives 0.2 per frame, matching
        // the fixed idle duration, and one two-frame cycle lasts 0.4.
        newFactory.Add("walkSouth", new SpriteSheetAnimationData(new[] { 1, 2 }, speed / 4.0f));
        newFactory.Add("walkWest", new SpriteSheetAnimationData(new[] { 3, 4 }, speed / 4.0f));
        newFactory.Add("walkEast", new SpriteSheetAnimationData(new[] { 5, 6 }, speed / 4.0f));
        newFactory.Add("walkNorth", new SpriteSheetAnimationData(new[] { 8, 9 }, speed / 4.0f));
        // The dead animation is a single frame, so its duration and default looping only keep it
        // shown.
        newFactory.Add("dead", new SpriteSheetAnimationData(new[] { 10 }, 0.2f));
        // The false argument turns looping off, so the eight teleport frames play through once at
        // 0.1 each, 0.8 in total.
        newFactory.Add("appearing", new SpriteSheetAnimationData(new[] { 11, 12, 13, 14, 15, 16, 17, 18 }, 0.1f, false));
        return newFactory;
    }

    /// <summary>
    /// Builds 19 character frames: 11 from the appearance's own atlas plus the 8 shared teleport
    /// frames. The numbering matches the hero's (facings 0-9, dead 10, appearing 11-18), so the
    /// same animation names work for both. Pets get animated idles, while other characters hold a
    /// single frame.
    /// </summary>
    internal static SpriteSheetAnimationFactory LoadEnemyAnimation(Game game, CharacterAppearance appearance, float speed)
    {
        // atlas supplies the per-character frames read by integer index, and atlasG supplies the
        // teleport regions read by name.
        var atlas = appearance.CharacterTextureAtlas;
        var atlasG = GameConfig.Atlas;
        var gifts = new TextureRegion2D[19];
        var index = appearance.Index;
        // Index wraps at 25, so the atlas is read as 25 blocks of 12 regions. For example, Index
        // 27 becomes 2 and frames 0-10 read regions 24-34; region 11 of each block is not read
        // here.
        index %= 25;
        for (var i = 0; i < 11; i++)
            gifts[i] = atlas.GetRegion(i + (index * 12));
        // The shared teleport frames fill slots 11-18 so that appearing uses the same numbers as
        // the hero.
        gifts[11] = atlasG.GetRegion("teleport1");
        gifts[12] = atlasG.GetRegion("teleport2");
        gifts[13] = atlasG.GetRegion("teleport3");
        gifts[14] = atlasG.GetRegion("teleport4");
        gifts[15] = atlasG.GetRegion("teleport5");
        gifts[16] = atlasG.GetRegion("teleport6");
        gifts[17] = atlasG.GetRegion("teleport7");
        gifts[18] = atlasG.GetRegion("teleport8");
        var newFactory = new SpriteSheetAnimationFactory(gifts.ToList());
        // Pets animate while idle: south and north bounce through three frames (0, 1, 2, 1) at
        // speed/4. West alternates 3 and 4 at speed/2, twice the south duration per frame.
        if (appearance.EntityType == EntityType.Pet)
        {
            newFactory.Add("idleSouth", new SpriteSheetAnimationData(new[] { 0, 1, 2, 1 }, speed / 4.0f));
            newFactory.Add("idleWest", new SpriteSheetAnimationData(new[] { 3, 4 }, speed / 2.0f));
            newFactory.Add("idleEast", new SpriteSheetAnimationData(new[] { 5, 5 }, speed / 2.0f));
            newFactory.Add("idleNorth", new SpriteSheetAnimationData(new[] { 7, 8, 9, 8 }, speed / 4.0f));
        }
        else
        {
            // Non-pets idle on the first frame of each walk cycle: 1 for south and 8 for north,
            // where the hero idles on 0 and 7.
            newFactory.Add("idleSouth", new SpriteSheetAnimationData(new[] { 1 }, 0.2f));
            newFactory.Add("idleWest", new SpriteSheetAnimationData(new[] { 3 }, 0.2f));
            newFactory.Add("idleEast", new SpriteSheetAnimationData(new[] { 5 }, 0.2f));
            newFactory.Add("idleNorth", new SpriteSheetAnimationData(new[] { 8 }, 0.2f));
        }
        // South and north walks cycle three frames at speed/4, and west and east cycle two frames
        // at speed/2. For example, speed 0.8 gives a south step every 0.2 (a 0.6 cycle) and a west
        // step every 0.4 (a 0.8 cycle).
        newFactory.Add("walkSouth", new SpriteSheetAnimationData(new[] { 1, 2, 0 }, speed / 4.0f));
        newFactory.Add("walkWest", new SpriteSheetAnimationData(new[] { 3, 4 }, speed / 2.0f));
        newFactory.Add("walkEast", new SpriteSheetAnimationData(new[] { 5, 6 }, speed / 2.0f));
        newFactory.Add("walkNorth", new SpriteSheetAnimationData(new[] { 8, 9, 7 }, speed / 4.0f));
        // Dead and appearing are registered the same way as for the hero, with appearing
        // non-looping over slots 11-18.
        newFactory.Add("dead", new SpriteSheetAnimationData(new[] { 10 }, 0.2f));
        newFactory.Add("appearing", new SpriteSheetAnimationData(new[] { 11, 12, 13, 14, 15, 16, 17, 18 }, 0.1f, false));
        return newFactory;
    }
    /// <summary>
    /// Builds 23 boss frames: a block of 15 per boss, holding facings 0-9, dead 10 and extra frames
    /// 11-14 (one per facing, as flash and punch use them), followed by the teleport frames at
    /// 15-22. Index is used unwrapped, unlike in the character loader.
    /// </summary>
    internal static SpriteSheetAnimationFactory LoadBossAnimation(Game game, CharacterAppearance appearance, float speed)
    {
        var atlas = appearance.CharacterTextureAtlas;
        var atlasG = GameConfig.Atlas;
        var gifts = new TextureRegion2D[23];
        // Boss blocks are 15 regions long. For example, Index 2 reads regions 30-44 into slots
        // 0-14.
        for (var i = 0; i < 15; i++)
            gifts[i] = atlas.GetRegion(i + (appearance.Index * 15));
        gifts[15] = atlas.GetRegion(15);
        // The teleport frames start at slot 15 here rather than 11, so appearing below uses 15-22.
        gifts[15] = atlasG.GetRegion("teleport1");
        gifts[16] = atlasG.GetRegion("teleport2");
        gifts[17] = atlasG.GetRegion("teleport3");
        gifts[18] = atlasG.GetRegion("teleport4");
        gifts[19] = atlasG.GetRegion("teleport5");
        gifts[20] = atlasG.GetRegion("teleport6");
        gifts[21] = atlasG.GetRegion("teleport7");
        gifts[22] = atlasG.GetRegion("teleport8");
        var newFactory = new SpriteSheetAnimationFactory(gifts.ToList());
        // Idle holds the first frame of each walk cycle. The walks match the character loader,
        // except that west and east step at speed/4.
        newFactory.Add("idleSouth", new SpriteSheetAnimationData(new[] { 1 }, 0.2f));
        newFactory.Add("idleWest", new SpriteSheetAnimationData(new[] { 3 }, 0.2f));
        newFactory.Add("idleEast", new SpriteSheetAnimationData(new[] { 5 }, 0.2f));
        newFactory.Add("idleNorth", new SpriteSheetAnimationData(new[] { 8 }, 0.2f));
        newFactory.Add("walkSouth", new SpriteSheetAnimationData(new[] { 1, 2, 0 }, speed / 4.0f));
        newFactory.Add("walkWest", new SpriteSheetAnimationData(new[] { 3, 4 }, speed / 4.0f));
        newFactory.Add("walkEast", new SpriteSheetAnimationData(new[] { 5, 6 }, speed / 4.0f));
        newFactory.Add("walkNorth", new SpriteSheetAnimationData(new[] { 8, 9, 7 }, speed / 4.0f));
        // The special animations register the same single frames as idle, under their own names.
        newFactory.Add("specialSouth", new SpriteSheetAnimationData(new[] { 1 }, 0.2f));
        newFactory.Add("specialWest", new SpriteSheetAnimationData(new[] { 3 }, 0.2f));
        newFactory.Add("specialEast", new SpriteSheetAnimationData(new[] { 5 }, 0.2f));
        newFactory.Add("specialNorth", new SpriteSheetAnimationData(new[] { 8 }, 0.2f));
        newFactory.Add("dead", new SpriteSheetAnimationData(new[] { 10 }, 0.2f));
        // The boss appearing animation plays teleport slots 15-22 once at 0.1 each.
        newFactory.Add("appearing", new SpriteSheetAnimationData(new[] { 15, 16, 17, 18, 19, 20, 21, 22 }, 0.1f, false));
        // Flash alternates the facing's extra frame (11-14) with its idle frame in a six-step
        // pattern at 0.2 per step, 1.2 per loop.
        newFactory.Add("flashSouth", new SpriteSheetAnimationData(new[] { 11, 1, 11, 11, 1, 11 }, 0.2f));
        newFactory.Add("flashWest", new SpriteSheetAnimationData(new[] { 12, 3, 12, 12, 3, 12 }, 0.2f));
        newFactory.Add("flashEast", new SpriteSheetAnimationData(new[] { 13, 5, 13, 13, 5, 13 }, 0.2f));
        newFactory.Add("flashNorth", new SpriteSheetAnimationData(new[] { 14, 8, 14, 14, 8, 14 }, 0.2f));
        // FlashVis uses slot 15, which holds the teleport1 region, in place of the extra frame,
        // alternating it with the idle frame.
        newFactory.Add("flashVisSouth", new SpriteSheetAnimationData(new[] { 15, 1, 15, 15, 1, 15 }, 0.2f));
        newFactory.Add("flashVisWest", new SpriteSheetAnimationData(new[] { 15, 3, 15, 15, 3, 15 }, 0.2f));
        newFactory.Add("flashVisEast", new SpriteSheetAnimationData(new[] { 15, 5, 15, 15, 5, 15 }, 0.2f));
        newFactory.Add("flashVisNorth", new SpriteSheetAnimationData(new[] { 15, 8, 15, 15, 8, 15 }, 0.2f));
        // Pump repeats the walk cycle at a fixed 0.1 per frame: three cycles (9 frames) for south
        // and north, and four two-frame cycles (8 frames) for west and east.
        newFactory.Add("pumpSouth", new SpriteSheetAnimationData(new[] { 1, 2, 0, 1, 2, 0, 1, 2, 0 }, 0.1f));
        newFactory.Add("pumpWest", new SpriteSheetAnimationData(new[] { 3, 4, 3, 4, 3, 4, 3, 4 }, 0.1f));
        newFactory.Add("pumpEast", new SpriteSheetAnimationData(new[] { 5, 6, 5, 6, 5, 6, 5, 6 }, 0.1f));
        newFactory.Add("pumpNorth", new SpriteSheetAnimationData(new[] { 8, 9, 7, 8, 9, 7, 8, 9, 7 }, 0.1f));
        // Punch runs through the facing's walk frames and ends on its extra frame (11-14) at 0.15
        // each. No flag is passed, so it loops by the library default.
        newFactory.Add("punchSouth", new SpriteSheetAnimationData(new[] { 2, 1, 0, 11 }, 0.15f));
        newFactory.Add("punchWest", new SpriteSheetAnimationData(new[] { 3, 4, 12 }, 0.15f));
        newFactory.Add("punchEast", new SpriteSheetAnimationData(new[] { 5, 6, 13 }, 0.15f));
        newFactory.Add("punchNorth", new SpriteSheetAnimationData(new[] { 9, 8, 7, 14 }, 0.15f));
        return newFactory;
    }

    /// <summary>
    /// Builds attack and effect animations from a fixed table of 228 regions in the shared atlas,
    /// addressed by literal slot numbers, then registers named animations over runs of those slots.
    /// Adding an effect means growing the array, assigning its slots and referencing them in an Add
    /// call. The game argument is not read.
    /// </summary>
    internal static SpriteSheetAnimationFactory LoadAttackAnimations(Game game)
    {
        var atlas = GameConfig.Atlas;
        // The length must be the highest assigned slot plus one (227 + 1); a slot left unassigned
        // would stay null in the factory's list.
        var texture = new TextureRegion2D[228];
        // Slots 0-12 are mostly one-frame projectiles or short loops. Multi-frame effects after
        // them take consecutive slots in their numbered order.
        texture[0] = atlas.GetRegion("attack-arrow");
        texture[1] = atlas.GetRegion("attack-slash1");
        texture[2] = atlas.GetRegion("attack-slash2");
        texture[3] = atlas.GetRegion("attack-slash3");
        texture[4] = atlas.GetRegion("attack-magic1");
        texture[5] = atlas.GetRegion("attack-magic2");
        texture[6] = atlas.GetRegion("rock");
        texture[7] = atlas.GetRegion("throwing-knife");
        texture[8] = atlas.GetRegion("attack-handmagic1");
        texture[9] = atlas.GetRegion("attack-handmagic2");
        texture[10] = atlas.GetRegion("attack-handmagic3");
        texture[11] = atlas.GetRegion("attack-handmagic4");
        texture[12] = atlas.GetRegion("boulder");
        texture[13] = atlas.GetRegion("rock-break1");
        texture[14] = atlas.GetRegion("rock-break2");
        texture[15] = atlas.GetRegion("rock-break3");
        texture[16] = atlas.GetRegion("rock-break4");
        texture[17] = atlas.GetRegion("rock-break5");
        texture[18] = atlas.GetRegion("volt1");
        texture[19] = atlas.GetRegion("volt2");
        texture[20] = atlas.GetRegion("lightning-bolt1");
        texture[21] = atlas.GetRegion("lightning-bolt2");
        texture[22] = atlas.GetRegion("lightning-bolt3");
        texture[23] = atlas.GetRegion("lightning-bolt4");
        texture[24] = atlas.GetRegion("lightning-bolt5");
        texture[25] = atlas.GetRegion("lightning-bolt6");
        texture[26] = atlas.GetRegion("lightning-bolt7");
        texture[27] = atlas.GetRegion("lightning-bolt8");
        texture[28] = atlas.GetRegion("lightning-bolt9");
        texture[29] = atlas.GetRegion("lightning-bolt10");
        texture[30] = atlas.GetRegion("wolfBite1");
        texture[31] = atlas.GetRegion("wolfBite2");
        texture[32] = atlas.GetRegion("wolfBite3");
        texture[33] = atlas.GetRegion("wolfBite4");
        texture[34] = atlas.GetRegion("fireball1");
        texture[35] = atlas.GetRegion("fireball2");
        texture[36] = atlas.GetRegion("fireball3");
        texture[37] = atlas.GetRegion("fireball4");
        texture[38] = atlas.GetRegion("fireball5");
        texture[39] = atlas.GetRegion("fireball6");
        texture[40] = atlas.GetRegion("tornado1");
        texture[41] = atlas.GetRegion("tornado2");
        texture[42] = atlas.GetRegion("tornado3");
        texture[43] = atlas.GetRegion("tornado4");
        texture[44] = atlas.GetRegion("tornado5");
        texture[45] = atlas.GetRegion("tornado6");
        texture[46] = atlas.GetRegion("iceSpike1");
        texture[47] = atlas.GetRegion("iceSpike2");
        texture[48] = atlas.GetRegion("iceSpike3");
        texture[49] = atlas.GetRegion("iceSpike4");
        texture[50] = atlas.GetRegion("iceSpike5");
        texture[51] = atlas.GetRegion("iceSpike6");
        texture[52] = atlas.GetRegion("avalanche1");
        texture[53] = atlas.GetRegion("avalanche2");
        texture[54] = atlas.GetRegion("avalanche3");
        texture[55] = atlas.GetRegion("avalanche4");
        texture[56] = atlas.GetRegion("avalanche5");
        texture[57] = atlas.GetRegion("avalanche6");
        texture[58] = atlas.GetRegion("shieldBash1");
        texture[59] = atlas.GetRegion("shieldBash2");
        texture[60] = atlas.GetRegion("shieldBash3");
        texture[61] = atlas.GetRegion("doubleShot1");
        texture[62] = atlas.GetRegion("doubleShot2");
        texture[63] = atlas.GetRegion("doubleShot3");
        texture[64] = atlas.GetRegion("wisp-projectile1");
        texture[65] = atlas.GetRegion("wisp-projectile2");
        texture[66] = atlas.GetRegion("wisp-projectile3");
        texture[67] = atlas.GetRegion("wisp-hit1");
        texture[68] = atlas.GetRegion("wisp-hit2");
        texture[69] = atlas.GetRegion("wisp-hit3");
        texture[70] = atlas.GetRegion("wisp-hit4");
        texture[71] = atlas.GetRegion("wisp-hit5");
        texture[72] = atlas.GetRegion("elec-bolt1");
        texture[73] = atlas.GetRegion("elec-bolt2");
        texture[74] = atlas.GetRegion("elec-bolt3");
        texture[75] = atlas.GetRegion("rock-spike1");
        texture[76] = atlas.GetRegion("rock-spike2");
        texture[77] = atlas.GetRegion("rock-spike3");
        texture[78] = atlas.GetRegion("rock-spike4");
        texture[79] = atlas.GetRegion("rock-spike5");
        texture[80] = atlas.GetRegion("rock-spike6");
        texture[81] = atlas.GetRegion("rock-spike7");
        texture[82] = atlas.GetRegion("rock-spike8");
        texture[83] = atlas.GetRegion("attack-fireball1");
        texture[84] = atlas.GetRegion("attack-fireball2");
        texture[85] = atlas.GetRegion("attack-lizard1");
        texture[86] = atlas.GetRegion("attack-lizard2");
        texture[87] = atlas.GetRegion("backstab1");
        texture[88] = atlas.GetRegion("backstab2");
        texture[89] = atlas.GetRegion("backstab3");
        texture[90] = atlas.GetRegion("backstab4");
        texture[91] = atlas.GetRegion("backstab5");
        texture[92] = atlas.GetRegion("backstab6");
        texture[93] = atlas.GetRegion("backstab7");
        texture[94] = atlas.GetRegion("punch1");
        texture[95] = atlas.GetRegion("punch2");
        texture[96] = atlas.GetRegion("punch3");
        texture[97] = atlas.GetRegion("punch4");
        texture[98] = atlas.GetRegion("punch5");
        texture[99] = atlas.GetRegion("punch6");
        texture[100] = atlas.GetRegion("punch7");
        texture[101] = atlas.GetRegion("power-bolt1");
        texture[102] = atlas.GetRegion("power-bolt2");
        texture[103] = atlas.GetRegion("power-bolt3");
        texture[104] = atlas.GetRegion("power-bolt4");
        texture[105] = atlas.GetRegion("sticky-arrow1");
        texture[106] = atlas.GetRegion("sticky-arrow2");
        texture[107] = atlas.GetRegion("sticky-arrow3");
        texture[108] = atlas.GetRegion("sticky-arrow4");
        texture[109] = atlas.GetRegion("sticky-goo1");
        texture[110] = atlas.GetRegion("sticky-goo2");
        texture[111] = atlas.GetRegion("sticky-goo3");
        texture[112] = atlas.GetRegion("sticky-goo4");
        texture[113] = atlas.GetRegion("sticky-goo5");
        texture[114] = atlas.GetRegion("explosive-bolt1");
        texture[115] = atlas.GetRegion("explosive-bolt2");
        texture[116] = atlas.GetRegion("explosive-bolt3");
        texture[117] = atlas.GetRegion("explosive-bolt4");
        texture[118] = atlas.GetRegion("bolt-explosion1");
        texture[119] = atlas.GetRegion("bolt-explosion2");
        texture[120] = atlas.GetRegion("bolt-explosion3");
        texture[121] = atlas.GetRegion("bolt-explosion4");
        texture[122] = atlas.GetRegion("bolt-explosion5");
        texture[123] = atlas.GetRegion("bolt-explosion6");
        texture[124] = atlas.GetRegion("knockback-bolt1");
        texture[125] = atlas.GetRegion("knockback-bolt2");
        texture[126] = atlas.GetRegion("knockback-bolt3");
        texture[127] = atlas.GetRegion("knockback-bolt4");
        texture[128] = atlas.GetRegion("knockback-effect1");
        texture[129] = atlas.GetRegion("knockback-effect2");
        texture[130] = atlas.GetRegion("knockback-effect3");
        texture[131] = atlas.GetRegion("knockback-effect4");
        texture[132] = atlas.GetRegion("knockback-effect5");
        texture[133] = atlas.GetRegion("axe-throw1");
        texture[134] = atlas.GetRegion("axe-throw2");
        texture[135] = atlas.GetRegion("axe-throw3");
        texture[136] = atlas.GetRegion("axe-throw4");
        texture[137] = atlas.GetRegion("axe-throw5");
        texture[138] = atlas.GetRegion("axe-throw6");
        texture[139] = atlas.GetRegion("axe-throw7");
        texture[140] = atlas.GetRegion("axe-throw8");
        texture[141] = atlas.GetRegion("quickstep-punch1");
        texture[142] = atlas.GetRegion("quickstep-punch2");
        texture[143] = atlas.GetRegion("quickstep-punch3");
        texture[144] = atlas.GetRegion("quickstep-punch4");
        texture[145] = atlas.GetRegion("quickstep-punch5");
        texture[146] = atlas.GetRegion("quickstep-punch6");
        texture[147] = atlas.GetRegion("head-shot1");
        texture[148] = atlas.GetRegion("head-shot2");
        texture[149] = atlas.GetRegion("head-shot3");
        texture[150] = atlas.GetRegion("head-shot4");
        texture[151] = atlas.GetRegion("head-shot5");
        texture[152] = atlas.GetRegion("head-shot6");
        texture[153] = atlas.GetRegion("head-shot7");
        texture[154] = atlas.GetRegion("head-shot8");
        texture[155] = atlas.GetRegion("head-shot9");
        texture[156] = atlas.GetRegion("head-shot10");
        texture[157] = atlas.GetRegion("head-shot11");
        texture[158] = atlas.GetRegion("knockout-blow1");
        texture[159] = atlas.GetRegion("knockout-blow2");
        texture[160] = atlas.GetRegion("knockout-blow3");
        texture[161] = atlas.GetRegion("knockout-blow4");
        texture[162] = atlas.GetRegion("knockout-blow5");
        texture[163] = atlas.GetRegion("knockout-blow6");
        texture[164] = atlas.GetRegion("knockout-blow7");
        texture[165] = atlas.GetRegion("glove-punch1");
        texture[166] = atlas.GetRegion("glove-punch2");
        texture[167] = atlas.GetRegion("glove-punch3");
        texture[168] = atlas.GetRegion("glove-punch4");
        texture[169] = atlas.GetRegion("assassin-strike1");
        texture[170] = atlas.GetRegion("assassin-strike2");
        texture[171] = atlas.GetRegion("assassin-strike3");
        texture[172] = atlas.GetRegion("assassin-strike4");
        texture[173] = atlas.GetRegion("assassin-strike5");
        texture[174] = atlas.GetRegion("assassin-strike6");
        texture[175] = atlas.GetRegion("assassin-strike7");
        texture[176] = atlas.GetRegion("assassin-strike8");
        texture[177] = atlas.GetRegion("assassin-strike9");
        texture[178] = atlas.GetRegion("skeleton-hand1");
        texture[179] = atlas.GetRegion("skeleton-hand2");
        texture[180] = atlas.GetRegion("skeleton-hand3");
        texture[181] = atlas.GetRegion("skeleton-hand4");
        texture[182] = atlas.GetRegion("skeleton-hand5");
        texture[183] = atlas.GetRegion("skeleton-hand6");
        texture[184] = atlas.GetRegion("skeleton-hand7");
        texture[185] = atlas.GetRegion("skeleton-hand8");
        texture[186] = atlas.GetRegion("skeleton-hand9");
        texture[187] = atlas.GetRegion("skeleton-hand10");
        texture[188] = atlas.GetRegion("skeleton-hand11");
        texture[189] = atlas.GetRegion("skeleton-hand12");
        texture[190] = atlas.GetRegion("witch-magic1");
        texture[191] = atlas.GetRegion("witch-magic2");
        texture[192] = atlas.GetRegion("witch-magic3");
        texture[193] = atlas.GetRegion("witch-magic4");
        texture[194] = atlas.GetRegion("pumpkin-throw1");
        texture[195] = atlas.GetRegion("pumpkin-throw2");
        texture[196] = atlas.GetRegion("pumpkin-throw3");
        texture[197] = atlas.GetRegion("pumpkin-throw4");
        texture[198] = atlas.GetRegion("bubble-attack1");
        texture[199] = atlas.GetRegion("bubble-attack2");
        texture[200] = atlas.GetRegion("bubble-attack3");
        texture[201] = atlas.GetRegion("bubble-attack4");
        texture[202] = atlas.GetRegion("bubble-explosion1");
        texture[203] = atlas.GetRegion("bubble-explosion2");
        texture[204] = atlas.GetRegion("bubble-explosion3");
        texture[205] = atlas.GetRegion("bubble-explosion4");
        texture[206] = atlas.GetRegion("bubble-explosion5");
        texture[207] = atlas.GetRegion("bubble-explosion6");
        texture[208] = atlas.GetRegion("bubble-explosion7");
        texture[209] = atlas.GetRegion("bone-throw1");
        texture[210] = atlas.GetRegion("bone-throw2");
        texture[211] = atlas.GetRegion("bone-throw3");
        texture[212] = atlas.GetRegion("bone-throw4");
        texture[213] = atlas.GetRegion("sand-attack1");
        texture[214] = atlas.GetRegion("sand-attack2");
        texture[215] = atlas.GetRegion("sand-attack3");
        texture[216] = atlas.GetRegion("sand-attack4");
        texture[217] = atlas.GetRegion("sand-attack5");
        texture[218] = atlas.GetRegion("sand-attack6");
        texture[219] = atlas.GetRegion("stinger");
        texture[220] = atlas.GetRegion("double-stinger");
        // The music regions are assigned in descending order, so Music (221-226) shows
        // music-attack6 first and music-attack1 last.
        texture[221] = atlas.GetRegion("music-attack6");
        texture[222] = atlas.GetRegion("music-attack5");
        texture[223] = atlas.GetRegion("music-attack4");
        texture[224] = atlas.GetRegion("music-attack3");
        texture[225] = atlas.GetRegion("music-attack2");
        texture[226] = atlas.GetRegion("music-attack1");
        texture[227] = atlas.GetRegion("lightning-spike");
        // Slot order is frame order for every Add below.
        var newFactory = new SpriteSheetAnimationFactory(texture.ToList());
        // Animations passed true keep cycling, and those passed false play once and stop on their
        // last frame. Entries with no flag use the library default, which loops.
        newFactory.Add("Arrow", new SpriteSheetAnimationData(new[] { 0 }, 0.2f, true));
        newFactory.Add("Melee", new SpriteSheetAnimationData(new[] { 1, 2, 3 }, 0.2f, false));
        newFactory.Add("Magic", new SpriteSheetAnimationData(new[] { 4, 5 }, 0.2f, true));
        newFactory.Add("Rock", new SpriteSheetAnimationData(new[] { 6 }, 0.2f, true));
        // Pearl reuses the rock region at slot 6, so the two look the same.
        newFactory.Add("Pearl", new SpriteSheetAnimationData(new[] { 6 }, 0.2f, true));
        newFactory.Add("ThrowingKnife", new SpriteSheetAnimationData(new[] { 7 }, 0.2f, true));
        newFactory.Add("HandMagic", new SpriteSheetAnimationData(new[] { 8, 9, 10, 11 }, 0.2f, true));
        newFactory.Add("Boulder", new SpriteSheetAnimationData(new[] { 12 }, 0.2f, true));
        newFactory.Add("BoulderBreak", new SpriteSheetAnimationData(new[] { 13, 14, 15, 16, 17 }, 0.2f, false));
        newFactory.Add("Volt", new SpriteSheetAnimationData(new[] { 18, 19 }, 0.2f, true));
        newFactory.Add("LightningBolt", new SpriteSheetAnimationData(new[] { 21, 21, 22, 23, 24, 25, 26, 27, 28, 29 }, 0.1f, false));
        newFactory.Add("WolfBite", new SpriteSheetAnimationData(new[] { 30, 31, 32, 33 }, 0.2f, false));
        newFactory.Add("Fireball", new SpriteSheetAnimationData(new[] { 34, 35, 36, 37, 38, 39 }, 0.15f, false));
        newFactory.Add("Tornado", new SpriteSheetAnimationData(new[] { 40, 41, 42, 43, 44, 45 }, 0.15f, false));
        newFactory.Add("IceSpike", new SpriteSheetAnimationData(new[] { 46, 47, 48, 49, 50, 51 }, 0.2f, false));
        newFactory.Add("Avalanche", new SpriteSheetAnimationData(new[] { 52, 53, 54, 55, 56, 57 }, 0.15f, false));
        newFactory.Add("ShieldBash", new SpriteSheetAnimationData(new[] { 58, 59, 60 }, 0.2f, true));
        newFactory.Add("DoubleShot", new SpriteSheetAnimationData(new[] { 61, 62, 63 }, 0.2f, true));
        newFactory.Add("WispProjectile", new SpriteSheetAnimationData(new[] { 64, 65, 66 }, 0.2f, true));
        newFactory.Add("WispHit", new SpriteSheetAnimationData(new[] { 67, 68, 69, 70, 71 }, 0.2f, false));
        // ElecBolt steps at 0.1, twice as fast as most effects, and loops.
        newFactory.Add("ElecBolt", new SpriteSheetAnimationData(new[] { 72, 73, 74 }, 0.1f, true));
        newFactory.Add("RockSpike", new SpriteSheetAnimationData(new[] { 75, 76, 77, 78, 79, 80, 81, 82 }, 0.15f, false));
        newFactory.Add("MagicFireball", new SpriteSheetAnimationData(new[] { 83, 84 }, 0.2f, true));
        newFactory.Add("MagicLizard", new SpriteSheetAnimationData(new[] { 85, 86 }, 0.2f, true));
        newFactory.Add("Backstab", new SpriteSheetAnimationData(new[] { 87, 88, 89, 90, 91, 92, 93 }, 0.15f, false));
        newFactory.Add("PowerPunch", new SpriteSheetAnimationData(new[] { 94, 95, 96, 97, 98, 99, 100 }, 0.1f, false));
        newFactory.Add("PowerBolt", new SpriteSheetAnimationData(new[] { 101, 102, 103, 104 }, 0.2f, true));
        newFactory.Add("StickyArrow", new SpriteSheetAnimationData(new[] { 105, 106, 107, 108 }, 0.2f, true));
        newFactory.Add("StickyGoo", new SpriteSheetAnimationData(new[] { 109, 110, 111, 112, 113 }, 0.2f, false));
        newFactory.Add("ExplosiveBolt", new SpriteSheetAnimationData(new[] { 114, 115, 116, 117 }, 0.2f, true));
        newFactory.Add("BoltExplosion", new SpriteSheetAnimationData(new[] { 118, 119, 120, 121, 122, 123 }, 0.2f, false));
        newFactory.Add("KnockbackBolt", new SpriteSheetAnimationData(new[] { 124, 125, 126, 127 }, 0.2f, true));
        newFactory.Add("KnockbackEffect", new SpriteSheetAnimationData(new[] { 128, 129, 130, 131, 132 }, 0.2f, false));
        newFactory.Add("AxeThrow", new SpriteSheetAnimationData(new[] { 133, 134, 135, 136, 137, 138, 139, 140 }, 0.2f, true));
        newFactory.Add("QuickPunch", new SpriteSheetAnimationData(new[] { 141, 142, 143, 144, 145, 146 }, 0.2f, false));
        // HeadShot runs 11 frames at 0.15, 1.65 in total before stopping.
        newFactory.Add("HeadShot", new SpriteSheetAnimationData(new[] { 147, 148, 149, 150, 151, 152, 153, 154, 155, 156, 157 }, 0.15f, false));
        newFactory.Add("FinishingBlow", new SpriteSheetAnimationData(new[] { 158, 159, 160, 161, 162, 163, 164 }, 0.12f, false));
        newFactory.Add("ComboPunch", new SpriteSheetAnimationData(new[] { 165, 166, 167, 168 }, 0.2f, false));
        newFactory.Add("AssassinStrike", new SpriteSheetAnimationData(new[] { 169, 170, 171, 172, 173, 174, 175, 176, 177 }, 0.2f, false));
        // SkeletonHand is the longest run, 12 frames at 0.2, 2.4 in total.
        newFactory.Add("SkeletonHand", new SpriteSheetAnimationData(new[] { 178, 179, 180, 181, 182, 183, 184, 185, 186, 187, 188, 189 }, 0.2f, false));
        newFactory.Add("WitchMagic", new SpriteSheetAnimationData(new[] { 190, 191, 192, 193 }, 0.2f));
        // PumpkinThrow, BubbleAttack and BoneThrow step at 0.05, four times faster than the common
        // 0.2, and loop by default.
        newFactory.Add("PumpkinThrow", new SpriteSheetAnimationData(new[] { 194, 195, 196, 197 }, 0.05f));
        newFactory.Add("BubbleAttack", new SpriteSheetAnimationData(new[] { 198, 199, 200, 201 }, 0.05f));
        newFactory.Add("BubbleExplosion", new SpriteSheetAnimationData(new[] { 202, 203, 204, 205, 206, 207, 208 }, 0.2f, false));
        newFactory.Add("BoneThrow", new SpriteSheetAnimationData(new[] { 209, 210, 211, 212 }, 0.05f));
        newFactory.Add("SandAttack", new SpriteSheetAnimationData(new[] { 213, 214, 215, 216, 217, 218 }, 0.2f, false));
        // Stinger, DoubleStinger and LightningSpike are single-frame and non-looping, so their
        // durations only matter for when the library reports them finished.
        newFactory.Add("Stinger", new SpriteSheetAnimationData(new[] { 219 }, 0.2f, false));
        newFactory.Add("DoubleStinger", new SpriteSheetAnimationData(new[] { 220 }, 0.2f, false));
        newFactory.Add("Music", new SpriteSheetAnimationData(new[] { 221, 222, 223, 224, 225, 226 }, 0.15f, false));
        newFactory.Add("LightningSpike", new SpriteSheetAnimationData(new[] { 227 }, 0.2f, false));
        return newFactory;
    }
}
