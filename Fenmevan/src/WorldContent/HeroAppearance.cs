/*
 * Holds a hero's look as seven numbered part slots (HeroPart), each with a tint index
 * (HeroPartColor), and turns them into layered 20 by 20 sprite frames. The frames are cut from
 * three character atlases and one mount atlas. GetImages maps each slot value through GetRegion to
 * an atlas cell and builds ten frames, ordering the layers by frame number and by the skin flags
 * on the account's purchases. GetImage returns frame 0. SetFromPacket fills the slots from network
 * data, saves them into BackupParts, and then passes the mount value to SetMount, which either
 * replaces the worn slots or restores them from that copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Network;
using Fenmevan.Utils.Const;

namespace Fenmevan.WorldContent
{
    public class HeroAppearance : IAppearance, ICloneable
    {
        public Game Game { get; set; }

        /// <summary>
        /// The atlases are loaded first so that GetRegion works straight away. The arrays are then
        /// assigned through the properties, which sets _isDirty, so the first GetImage call builds
        /// the frame. BackupParts starts zero-filled.
        /// </summary>
        public HeroAppearance(Game game)
        {
            Game = game;
            SetCharacterTextures();

            HeroPart = new short[7];
            HeroPartColor = new byte[7];
            BackupParts = new short[7];

            // Each slot value selects a block of 12 consecutive cells. Slot 1 = 4 starts at cell
            // 48, and slots 4, 5 and 6 = 8 start at cell 96. Slot 6 = 8 is also the value SetMount
            // writes when no mount is set.
            HeroPart[0] = 0;
            HeroPart[1] = 4;
            HeroPart[2] = 1;
            HeroPart[3] = 2;
            HeroPart[5] = 8;
            HeroPart[4] = 8;
            HeroPart[6] = 8;

            // Tints are indexes into ClothingColors.ColorList, which has 30 entries (0 to 29); 27
            // is Color(102, 51, 0). Slot 6's tint is never read by GetImages.
            HeroPartColor[0] = 0;
            HeroPartColor[1] = 27;
            HeroPartColor[2] = 3;
            HeroPartColor[3] = 0;
            HeroPartColor[5] = 3;
            HeroPartColor[4] = 3;
            HeroPartColor[6] = 3;
        }

        public TextureRegion2D GetRegion(int index)
        {
            // Splits one flat cell index across the atlases: 0 to 1223 go to atlas 0, 1224 to 2447
            // to atlas 1, and 2448 to 4895 to atlas 2, which spans twice as many cells. For
            // example, 1300 becomes cell 76 of atlas 1.
            int c1 = 1224; //51 * 12 * 2
            int c2 = 2448;
            int c3 = 4896;
            if (index < c1)
                return _characterAtlas[0].GetRegion(index);
            if (index >= c1 && index < c2)
                return _characterAtlas[1].GetRegion(index - c1);
            if (index >= c2 && index < c3)
                return _characterAtlas[2].GetRegion(index - c2);
            // Anything from 4896 up goes to the mount atlas, so 5000 reads mount cell 104.
            return _mountAtlas.GetRegion(index - c3);
        }
        #region Non-Serialized Properties

        /// <summary>
        /// Set by the Gender, HeroPart and HeroPartColor setters, but only when a whole value or
        /// array is assigned. Writing single elements, as SetFromPacket and SetMount do, leaves it
        /// unchanged.
        /// </summary>
        private bool _isDirty;

        private Gender _gender;
        private short[] _heroPart;
        private byte[] _heroPartColor;

        private TextureAtlas[] _characterAtlas;
        private TextureAtlas _mountAtlas;

        public Gender Gender
        {
            get => _gender;
            set
            {
                _gender = value;
                _isDirty = true;
            }
        }

        public short[] HeroPart
        {
            get => _heroPart;
            set
            {
                _heroPart = value;
                _isDirty = true;
            }
        }
        public byte[] HeroPartColor
        {
            get => _heroPartColor;
            set
            {
                _heroPartColor = value;
                _isDirty = true;
            }
        }

        public Vector2 Scale => Vector2.One;

        public TextureAtlas[] CharacterTextureAtlas
        {
            get => _characterAtlas;
            // Assigned values are discarded; the atlases only come from SetCharacterTextures.
            set { }
        }

        public TextureAtlas MountTextureAtlas
        {
            get => _mountAtlas;
            set { }
        }

        public Texture2D Texture { get; set; }
        public HeroAppearance TempAppearance { get; internal set; }

        /// <summary>
        /// A copy of HeroPart taken in SetFromPacket before the mount is applied. SetMount(0)
        /// copies it back.
        /// </summary>
        public short[] BackupParts { get; internal set; }
        #endregion

        private TextureRegion2D _charImage;
        public void SetCharacterTextures()
        {
            // Recreates all four atlases on each call, so every HeroAppearance, including clones,
            // holds its own atlas objects over the shared textures from GameConfig.
            _characterAtlas = new TextureAtlas[3];

            // MonoGame.Extended slices each texture into a grid of 20 by 20 regions with no count
            // limit. Their order gives the cell numbers used by GetRegion.
            _characterAtlas[0] = TextureAtlas.Create("Animations/Character1", GameConfig.Textures["characters"], 20, 20, int.MaxValue);
            _characterAtlas[1] = TextureAtlas.Create("Animations/Character2", GameConfig.Textures["characters2"], 20, 20, int.MaxValue);
            _characterAtlas[2] = TextureAtlas.Create("Animations/Character3", GameConfig.Textures["characters3"], 20, 20, int.MaxValue);
            _mountAtlas = TextureAtlas.Create("Animations/Mounts", GameConfig.Textures["mounts"], 20, 20, int.MaxValue);
        }

        /// <summary>
        /// Always builds all ten frames, then returns the ones named in index, in that order. Every
        /// entry of index must be 0 to 9, or the List indexer throws. An empty index returns an
        /// empty array.
        /// </summary>
        public TextureRegion2D[] GetImages(int[] index)
        {
            // Frame r is cell HeroPart[p] * 12 + r for each slot p. With the default slot 1 = 4,
            // frame 2 uses cell 50.
            int[] requiredIndex = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            List<TexturePackerRegion2D> temp = new List<TexturePackerRegion2D>();

            // Reads the purchased skins of the shared Account instance on every call. The Location
            // values are compared against the slot 4 value to choose the layer order.
            List<int> over = Account.Instance.Purchases.Skins.Where(f => f.OverFront).Select(g => g.Location).ToList();
            List<int> under = Account.Instance.Purchases.Skins.Where(f => f.UnderHair).Select(g => g.Location).ToList();

            foreach (int r in requiredIndex)
            {
                // Within each frame, the region array and the colour array always list the same
                // slots in the same order, so each layer keeps its own slot's tint. Only the order
                // of the layers changes between branches. Slot 6 is never drawn here.
                if (r < 3)
                {
                    // For frames 0 to 2, a slot 4 value found in the OverFront list is placed
                    // after face, shirt and pants. Otherwise it is the first layer.
                    if (over.Contains(HeroPart[4]))
                        temp.Add(new TexturePackerRegion2D("South" + 1, new[]
                            {
                                //Character
                                GetRegion(HeroPart[0] * 12 + r), //Face
                                GetRegion(HeroPart[3] * 12 + r), //Shirt
                                GetRegion(HeroPart[2] * 12 + r), //Pants

                                //Items
                                GetRegion(HeroPart[4] * 12 + r),
                                GetRegion(HeroPart[1] * 12 + r),
                                GetRegion(HeroPart[5] * 12 + r)
                            },
                            new[]
                            {
                                ClothingColors.ColorList[HeroPartColor[0]],
                                ClothingColors.ColorList[HeroPartColor[3]],
                                ClothingColors.ColorList[HeroPartColor[2]],
                                ClothingColors.ColorList[HeroPartColor[4]],
                                ClothingColors.ColorList[HeroPartColor[1]],
                                ClothingColors.ColorList[HeroPartColor[5]]
                            }, 0, 0, 20, 20));
                    else
                        temp.Add(new TexturePackerRegion2D("South" + 1, new[]
                            {
                                GetRegion(HeroPart[4] * 12 + r),
                                //Character
                                GetRegion(HeroPart[0] * 12 + r), //Face
                                GetRegion(HeroPart[3] * 12 + r), //Shirt
                                GetRegion(HeroPart[2] * 12 + r), //Pants

                                //Items
                                GetRegion(HeroPart[1] * 12 + r),
                                GetRegion(HeroPart[5] * 12 + r)
                            },
                            new[]
                            {
                                ClothingColors.ColorList[HeroPartColor[4]],
                                ClothingColors.ColorList[HeroPartColor[0]],
                                ClothingColors.ColorList[HeroPartColor[3]],
                                ClothingColors.ColorList[HeroPartColor[2]],
                                ClothingColors.ColorList[HeroPartColor[1]],
                                ClothingColors.ColorList[HeroPartColor[5]]
                            }, 0, 0, 20, 20));
                }
                else
                {
                    // Frames 7 to 9 put slot 5 right after pants, and then slot 4 before slot 1 if
                    // its value is in the UnderHair list, or slot 1 before slot 4 if not. Frames 3
                    // to 6 use the last branch: face, shirt, pants, then slots 1, 4 and 5.
                    if (r > 6 && r < 10 && under.Contains(HeroPart[4]))
                        temp.Add(new TexturePackerRegion2D("South" + 1, new[]
                            {
                                //Character
                                GetRegion(HeroPart[0] * 12 + r), //Face
                                GetRegion(HeroPart[3] * 12 + r), //Shirt
                                GetRegion(HeroPart[2] * 12 + r), //Pants
                                GetRegion(HeroPart[5] * 12 + r),

                                GetRegion(HeroPart[4] * 12 + r),
                                GetRegion(HeroPart[1] * 12 + r),
                            },
                            new[]
                            {
                                ClothingColors.ColorList[HeroPartColor[0]],
                                ClothingColors.ColorList[HeroPartColor[3]],
                                ClothingColors.ColorList[HeroPartColor[2]],
                                ClothingColors.ColorList[HeroPartColor[5]],
                                ClothingColors.ColorList[HeroPartColor[4]],
                                ClothingColors.ColorList[HeroPartColor[1]],
                            }, 0, 0, 20, 20));
                    else if (r > 6 && r < 10)
                        temp.Add(new TexturePackerRegion2D("South" + 1, new[]
                            {
                                //Character
                                GetRegion(HeroPart[0] * 12 + r), //Face
                                GetRegion(HeroPart[3] * 12 + r), //Shirt
                                GetRegion(HeroPart[2] * 12 + r), //Pants
                                GetRegion(HeroPart[5] * 12 + r),
                                //Items
                                GetRegion(HeroPart[1] * 12 + r),
                                GetRegion(HeroPart[4] * 12 + r),
                            },
                            new[]
                            {
                                ClothingColors.ColorList[HeroPartColor[0]],
                                ClothingColors.ColorList[HeroPartColor[3]],
                                ClothingColors.ColorList[HeroPartColor[2]],
                                ClothingColors.ColorList[HeroPartColor[5]],
                                ClothingColors.ColorList[HeroPartColor[1]],
                                ClothingColors.ColorList[HeroPartColor[4]],
                            }, 0, 0, 20, 20));
                    else
                        temp.Add(new TexturePackerRegion2D("South" + 1, new[]
                            {
                                //Character
                                GetRegion(HeroPart[0] * 12 + r), //Face
                                GetRegion(HeroPart[3] * 12 + r), //Shirt
                                GetRegion(HeroPart[2] * 12 + r), //Pants

                                //Items
                                GetRegion(HeroPart[1] * 12 + r),
                                GetRegion(HeroPart[4] * 12 + r),
                                GetRegion(HeroPart[5] * 12 + r),
                            },
                            new[]
                            {
                                ClothingColors.ColorList[HeroPartColor[0]],
                                ClothingColors.ColorList[HeroPartColor[3]],
                                ClothingColors.ColorList[HeroPartColor[2]],
                                ClothingColors.ColorList[HeroPartColor[1]],
                                ClothingColors.ColorList[HeroPartColor[4]],
                                ClothingColors.ColorList[HeroPartColor[5]],
                            }, 0, 0, 20, 20));
                }
            }

            // Every frame is named "South1", so frames are told apart only by their position in
            // temp.
            TextureRegion2D[] image = new TextureRegion2D[index.Length];
            for (int i = 0; i < index.Length; i++)
                image[i] = temp[index[i]];
            return image;
        }

        public TextureRegion2D GetImage()
        {
            // Rebuilds from GetImages while _isDirty is set; otherwise it returns the cached frame
            // 0.
            if (_isDirty)
                _charImage = GetImages(new int[]{0})[0];
            return _charImage;
        }

        public class ClothingColors
        {
            /// <summary>
            /// Thirty colours, indexed by the HeroPartColor bytes. A byte of 30 or more throws when
            /// GetImages reads it.
            /// </summary>
            public static List<Color> ColorList = new List<Color>()
            {
                new Color(51, 51, 51),
                Color.Gray,
                Color.DarkGray,
                Color.White,
                Color.DarkRed,
                Color.Red,
                Color.Tomato,
                Color.DeepPink,
                Color.HotPink,
                Color.OrangeRed,
                Color.DarkOrange,
                Color.Goldenrod,
                Color.Gold,
                Color.YellowGreen,
                Color.LightGreen,
                Color.LimeGreen,
                Color.Green,
                Color.DarkGreen,
                Color.MediumSeaGreen,
                Color.Turquoise,
                Color.LightSkyBlue,
                Color.DodgerBlue,
                Color.Blue,
                Color.DarkBlue,
                Color.Purple,
                Color.DarkOrchid,
                Color.Plum,
                new Color(102, 51, 0),
                Color.SaddleBrown,
                Color.Peru
            };
        }

        public class SkinColors
        {
            public static List<Color> ColorList = new List<Color>()
            {
                new Color(241, 194, 125)
            };
        }

        /// <summary>
        /// Adds the picker thumbnails for one part, keyed by PurchaseIndex, and takes each one's
        /// source rectangle from the bounds of a GetRegion cell. Dictionary.Add throws if a key is
        /// already present, so images must not already hold these keys. Female hair adds five
        /// entries and male hair four. Back and Accessory both add an Empty entry from cell 42.
        /// Parts not listed add nothing.
        /// </summary>
        private void AddDefaultImages(HeroPartIndex part, Dictionary<PurchaseIndex, TextureRegion2D> images)
        {
            if (Gender == Gender.Female)
            {
                if (part == HeroPartIndex.Hair)
                {
                    images.Add(PurchaseIndex.PrincessHair, new TextureRegion2D("Princess", _characterAtlas[0].Texture, GetRegion(72).Bounds));
                    images.Add(PurchaseIndex.StraightHair, new TextureRegion2D("Straight", _characterAtlas[0].Texture, GetRegion(84).Bounds));
                    images.Add(PurchaseIndex.PonyTail, new TextureRegion2D("PonyTail", _characterAtlas[1].Texture, GetRegion(602).Bounds));
                    images.Add(PurchaseIndex.Helmet, new TextureRegion2D("Helmet", _characterAtlas[0].Texture, GetRegion(36).Bounds));
                    images.Add(PurchaseIndex.NormalHair, new TextureRegion2D("Messy", _characterAtlas[0].Texture, GetRegion(48).Bounds));
                }
                else if (part == HeroPartIndex.Torso)
                    images.Add(PurchaseIndex.NormalShirt, new TextureRegion2D("Shirt", _characterAtlas[0].Texture, GetRegion(14).Bounds));
                else if (part == HeroPartIndex.Legs)
                    images.Add(PurchaseIndex.NormalPants, new TextureRegion2D("Pants", _characterAtlas[0].Texture, GetRegion(28).Bounds));
                else if (part == HeroPartIndex.Body)
                    images.Add(PurchaseIndex.NormalBody, new TextureRegion2D("Face", _characterAtlas[0].Texture, GetRegion(0).Bounds));
                else if (part == HeroPartIndex.Back)
                    images.Add(PurchaseIndex.Empty, new TextureRegion2D("Empty", _characterAtlas[0].Texture, GetRegion(42).Bounds));
                else if (part == HeroPartIndex.Accessory)
                    images.Add(PurchaseIndex.Empty, new TextureRegion2D("Empty", _characterAtlas[0].Texture, GetRegion(42).Bounds));
            }
            else
            {
                if (part == HeroPartIndex.Hair)
                {
                    // Male hair keys Empty to cell 42 as well. A Hair call followed by a Back or
                    // Accessory call into the same dictionary would repeat that key.
                    images.Add(PurchaseIndex.Empty, new TextureRegion2D("Bald", _characterAtlas[0].Texture, GetRegion(42).Bounds));
                    images.Add(PurchaseIndex.Helmet, new TextureRegion2D("Helmet", _characterAtlas[0].Texture, GetRegion(56).Bounds));
                    images.Add(PurchaseIndex.NormalHair, new TextureRegion2D("Messy", _characterAtlas[0].Texture, GetRegion(70).Bounds));
                    images.Add(PurchaseIndex.HairWithBeard, new TextureRegion2D("Beard", _characterAtlas[0].Texture, GetRegion(84).Bounds));
                }
                else if (part == HeroPartIndex.Torso)
                    images.Add(PurchaseIndex.NormalShirt, new TextureRegion2D("Shirt", _characterAtlas[0].Texture, GetRegion(14).Bounds));
                else if (part == HeroPartIndex.Legs)
                    images.Add(PurchaseIndex.NormalPants, new TextureRegion2D("Pants", _characterAtlas[0].Texture, GetRegion(28).Bounds));
                else if (part == HeroPartIndex.Body)
                    images.Add(PurchaseIndex.NormalBody, new TextureRegion2D("Face", _characterAtlas[0].Texture, GetRegion(0).Bounds));
                else if (part == HeroPartIndex.Back)
                    images.Add(PurchaseIndex.Empty, new TextureRegion2D("Empty", _characterAtlas[0].Texture, GetRegion(42).Bounds));
                else if (part == HeroPartIndex.Accessory)
                    images.Add(PurchaseIndex.Empty, new TextureRegion2D("Empty", _characterAtlas[0].Texture, GetRegion(42).Bounds));
            }
        }

        internal void SetFromPacket(Packet packet)
        {
            // The field order has to match the sender exactly: for slots 0 to 4 a short part
            // followed by a byte tint, then a short for slot 5 only, then the mount short.
            HeroPart[0] = packet.GetShort();
            HeroPartColor[0] = (byte)packet.GetByte();
            HeroPart[1] = packet.GetShort();
            HeroPartColor[1] = (byte)packet.GetByte();
            HeroPart[2] = packet.GetShort();
            HeroPartColor[2] = (byte)packet.GetByte();
            HeroPart[3] = packet.GetShort();
            HeroPartColor[3] = (byte)packet.GetByte();
            HeroPart[4] = packet.GetShort();
            HeroPartColor[4] = (byte)packet.GetByte();
            // No tint is read for slot 5, so HeroPartColor[5] keeps its earlier value.
            HeroPart[5] = packet.GetShort();

            // Buffer.BlockCopy counts bytes, so seven shorts take 14 bytes. This copies all seven
            // slots, slot 6 included, before SetMount can replace them.
            Buffer.BlockCopy(HeroPart, 0, BackupParts, 0, BackupParts.Length * sizeof(short));

            //Get mount and update HeroPart accordingly;
            SetMount(packet.GetShort());
        }

        public void SetMount(short mountIndex)
        {
            // Zero means no mount: the saved slots come back and slot 6 returns to 8, the
            // constructor's default.
            if (mountIndex == 0)
            {
                Buffer.BlockCopy(BackupParts, 0, HeroPart, 0, BackupParts.Length * sizeof(short));
                HeroPart[6] = 8;
            }
            else
            {
                // When mounted, slots 0, 2, 3, 4 and 5 become 8, slot 1 is kept, and slot 6 holds
                // the mount. For example, SetMount(3) gives {8, slot1, 8, 8, 8, 8, 3}, and a later
                // SetMount(0) brings back what BackupParts holds.
                HeroPart[0] = 8;
                HeroPart[3] = 8;
                HeroPart[2] = 8;
                HeroPart[5] = 8;
                HeroPart[4] = 8;
                HeroPart[6] = mountIndex;
            }
        }

        public object Clone()
        {
            // The new instance gets fresh arrays of length 7. Parts, tints and backup are copied
            // by value, so edits to the copy do not reach this object. Texture and TempAppearance
            // keep their defaults on the copy.
            HeroAppearance copiedChar = new HeroAppearance(Game);
            copiedChar.SetCharacterTextures();
            copiedChar.HeroPart = new short[7];
            copiedChar.HeroPartColor = new byte[7];
            copiedChar.Gender = Gender;
            // BlockCopy needs the source arrays to have at least seven elements; a shorter
            // HeroPart, HeroPartColor or BackupParts makes it throw.
            Buffer.BlockCopy(HeroPart, 0, copiedChar.HeroPart, 0, copiedChar.HeroPart.Length * sizeof(short));
            Buffer.BlockCopy(HeroPartColor, 0, copiedChar.HeroPartColor, 0, copiedChar.HeroPartColor.Length);
            Buffer.BlockCopy(BackupParts, 0, copiedChar.BackupParts, 0, copiedChar.BackupParts.Length * sizeof(short));
            return copiedChar;
        }
    }
}
