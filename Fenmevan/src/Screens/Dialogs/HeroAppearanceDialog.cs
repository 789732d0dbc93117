/*
 * Lets the player pick hair, torso, legs, back and accessory skins and clothing colors for a hero,
 * previewing the result in four facing directions. Show builds the control tree through LoadDialog
 * and then draws the preview, so Appearance must be set, by the constructor or LoadAppearance,
 * before Show runs. Choosing a tab triggers AppearanceSelected, which rebuilds the color row and
 * the skin grid. Clicking a skin or color button edits Appearance.HeroPart or HeroPartColor and
 * redraws the preview. In purchase mode a checkout total over the first six slots is kept, and OK
 * checks the balance and asks for confirmation before closing.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended;
using MonoGame.Extended.Animations.SpriteSheets;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Entities.Helpers;
using Fenmevan.Gui.Controls;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using static Fenmevan.WorldContent.HeroAppearance;

namespace Fenmevan.Screens.Dialogs
{
    internal class HeroAppearanceDialog : DialogScreen
    {
        /// <summary>
        /// Three atlases of 20x20 cells cut from the characters, characters2 and characters3
        /// textures; AppearanceSelected picks one for each skin icon by the skin's location range.
        /// </summary>
        private TextureAtlas[] _textureAtlas;
        private StackPanel _charAppPanel;
        private StackPanel _buttonPanel;
        /// <summary>
        /// Currency icon used on the balance label and on unpurchased skin buttons; the constructor
        /// takes the nummus region for the All shop and the candy region for any other shop.
        /// </summary>
        private TextureRegion2D _nummusIcon;
        private TextureRegion2D _shoppingCartIcon;
        private Label _shoppingCart;
        /// <summary>
        /// When false, the skin grid lists only purchased skins, the balance row is replaced by a
        /// spacer and OK closes without a checkout.
        /// </summary>
        private bool _isPurchase;
        /// <summary>
        /// Replaced on every tab selection; PartChanged and ColorChanged act on whichever instance
        /// the last selection created.
        /// </summary>
        private SliderPanel _colorPanel;
        private Label _colorLabel;
        private Game _game;
        private Const.SkinShop _skinShop;
        public HeroAppearance Appearance { get; set; }

        public HeroAppearanceDialog(Game game, Const.Gender gender, bool isPurchase, Const.SkinShop skinShop)
        {
            _game = game;
            Name = nameof(HeroAppearanceDialog);
            // A fresh appearance of the given gender; LoadAppearance can replace it before Show
            // builds the preview.
            Appearance = new HeroAppearance(game) { Gender = gender };

            var texChar = GameConfig.Textures["characters"];
            var texChar2 = GameConfig.Textures["characters2"];
            var texChar3 = GameConfig.Textures["characters3"];
            _textureAtlas = new TextureAtlas[3];
            // No margin, no spacing and no cap on region count, so each texture is cut into as
            // many 20x20 cells as fit.
            _textureAtlas[0] = TextureAtlas.Create("Animations/character", texChar, 20, 20, int.MaxValue, 0, 0);
            _textureAtlas[1] = TextureAtlas.Create("Animations/character2", texChar2, 20, 20, int.MaxValue, 0, 0);
            _textureAtlas[2] = TextureAtlas.Create("Animations/character3", texChar3, 20, 20, int.MaxValue, 0, 0);
            _nummusIcon = skinShop == Const.SkinShop.All ? GameConfig.Atlas.GetRegion("nummus") : GameConfig.Atlas.GetRegion("halloween-candy");
            _shoppingCartIcon = GameConfig.Atlas.GetRegion("shopping-cart");
            _isPurchase = isPurchase;
            _skinShop = skinShop;
        }

        private void LoadDialog()
        {
            // The name given to each toggle must match a HeroPartIndex member, because
            // AppearanceSelected parses it; this is why the Back and Accessory tabs take their
            // names separately from their message keys.
            ToggleButton BtnLoad( string messageKey, string name ) => Skin.Default.Create< ToggleButton >( "toggle-button", control =>
            {
                control.Margin = new Thickness(1);
                control.Text = DbManager.FindMessage(messageKey);
                control.Name = name;
                control.Size = new Size(60, 48);
                control.CheckedStateChanged += (sender, args) => AppearanceSelected(sender, args);
            });

            _buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
                    BtnLoad("Hair", "Hair"),
                    BtnLoad("Torso", "Torso"),
                    BtnLoad("Legs", "Legs"),
                    BtnLoad("Back2", "Back"),
                    BtnLoad("Extra", "Accessory")
                }
            };

            // The four preview images are looked up by these names in CombineCharacterSprites, so
            // renaming one breaks that lookup.
            var charPanelSouth = new StackPanel
            {
                Size = new Size(60, 60),
                Items =
                {
                    new AnimatedImage
                    {
                        Name = "heroPanelSouth",
                        Size = new Size(50, 50)
                    }
                }
            };

            var charPanelEast = new StackPanel
            {
                Size = new Size(60, 60),
                Items =
                {
                    new AnimatedImage
                    {
                        Name = "heroPanelEast",
                        Size = new Size(50, 50)
                    }
                }
            };

            var charPanelNorth = new StackPanel
            {
                Size = new Size(60, 60),
                Items =
                {
                    new AnimatedImage()
                    {
                        Name = "heroPanelNorth",
                        Size = new Size(50, 50)
                    }
                }
            };

            var charPanelWest = new StackPanel
            {
                Size = new Size(60, 60),
                Items =
                {
                    new AnimatedImage()
                    {
                        Name = "heroPanelWest",
                        Size = new Size(50, 50)
                    }
                }
            };

            var charSprites = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
                    charPanelSouth,
                    charPanelEast,
                    charPanelNorth,
                    charPanelWest
                },
                Width = 280
            };

            // Starts empty; AppearanceSelected fills it with the color row and the skin grid of
            // the selected tab.
            _charAppPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight - 220)
            };

            // Checkout total over the first six HeroPart slots: for each slot, the skin whose
            // Location equals the slot value adds its Price if not yet purchased. With an
            // unpurchased hair at 50 and torso at 30, the label starts at 80.
            int price = 0;

            for (int loc = 0; loc < 6; loc++)
            {
                var skin = Account.Instance.Purchases.Skins.FirstOrDefault(f => f.Location == Appearance.HeroPart[loc]);
                if (skin != null && !skin.Purchased) price += skin.Price;
            }

            // The amount the character is trying to purchase in the hero appearance screen
            _shoppingCart = new Label
            {
                Image = _shoppingCartIcon,
                Text = price.ToString(),
                TextOffset = new Vector2(25, 0),
                Name = "ShoppingCartLabel",
                Width = 80,
                HorizontalAlignment = HorizontalAlignment.Left,
                HorizontalTextAlignment = HorizontalAlignment.Left,
                HorizontalImageAlignment = HorizontalAlignment.Left
            };

            Label nummusLabel =
                _skinShop == Const.SkinShop.All ?
                new Label("Nummus:") { Width = 90 } :
                new Label(DbManager.FindMessage("Candy") + ":") { Width = 90 };

            // The currency balance and checkout total shown when purchasing a skin
            var panelButtons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Height = 30,
                Items =
                {
                    nummusLabel,
                    new Label
                    {
                        Image = _nummusIcon,
                        Text = Account.Instance.Nummus.ToString(),
                        TextOffset = new Vector2(25, 0),
                        Name = "TotalNummus",
                        Width = 80,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        HorizontalTextAlignment = HorizontalAlignment.Left,
                        HorizontalImageAlignment = HorizontalAlignment.Left
                    },
                    new Label { Width = (GameConfig.GuiWidth - 320) },
                    new Label($"{DbManager.FindMessage("Checkout")}:"),
                    _shoppingCart
                }
            };

            // The buttons on the bottom of the hero appearance screen
            StackPanel bottomButtonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Items =
                {
                    Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = DbManager.FindMessage("Back");
                        c.Size = new Size(75, 48);
                        c.Margin = new Thickness(1);
                        c.Clicked += (sender, args) => CancelClicked();
                    }),
                    new Label { Width = 50 },
                    Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = DbManager.FindMessage("OK");
                        c.Size = new Size(75, 48);
                        c.Margin = new Thickness(1);
                        c.Clicked += (sender, args) => OKClicked();
                    }),
                }
            };

            StackPanel contents = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Items =
                {
                    new HeaderControl(DbManager.FindMessage("Appearance")),
                    _buttonPanel,
                    charSprites,
                    _charAppPanel,
                    _isPurchase ? panelButtons : new StackPanel
                    {
                        Height = 20,
                    },
                    bottomButtonPanel
                }
            };

            // The root panel is replaced each time LoadDialog runs, so earlier controls and
            // handlers are dropped with it.
            var dialog = Skin.Default.Create<StackPanel>("dialog", c => c.Size = 
                new Size(GameConfig.GuiWidth, GameConfig.GuiHeight));
            dialog.Items.Add(contents);
            Content = dialog;
        }

        /// <summary>
        /// Replaces Appearance with the result of Clone, sets slot 6 to 8, and when the player is
        /// mounted overwrites the leading slots from BackupParts.
        /// </summary>
        internal void LoadAppearance(IAppearance appearance)
        {
            var app = (HeroAppearance)appearance;
            Appearance = (HeroAppearance)app.Clone();
            Appearance.HeroPart[6] = 8;
            // BlockCopy counts bytes, hence Length times sizeof(short); it runs after the slot 6
            // assignment, so that slot is also overwritten when BackupParts holds seven or more
            // entries.
            if (Account.Instance.Player.IsMounted) 
                System.Buffer.BlockCopy(Appearance.BackupParts, 0, Appearance.HeroPart, 0, Appearance.BackupParts.Length * sizeof(short));
        }

        /// <summary>
        /// Rebuilds the tab area for the checked part: a color row from CreateColorPanel, then a
        /// vertical slider holding a grid of skin buttons for that part and gender.
        /// </summary>
        private void AppearanceSelected(object sender, System.EventArgs e)
        {
            // Cleared before the checked test, so unchecking the active tab leaves the area empty.
            _charAppPanel.Items.Clear();
            ToggleButton btn = (ToggleButton)sender;

            // if the button is not checked, stop
            if ( btn.IsChecked == false ) return;

            // untoggle all other buttons (only one button should be toggled at a time)
            foreach (ToggleButton control in _buttonPanel.Children) 
                if(control != btn) control.IsChecked = false;
            
            // The parsed part selects both the HeroPart slot read below and the skins listed.
            System.Enum.TryParse(btn.Name, out HeroPartIndex curPart); 

            _colorPanel = new SliderPanel()
            {
                TextColor = Color.White,
                VerticalAlignment = VerticalAlignment.Top,
                Orientation = Orientation.Horizontal,
                Size = new Size(GameConfig.GuiWidth - 20, 36),
                Name = btn.Name
            };

            var skins = Account.Instance.Purchases.GetSkins(f =>
                (f.Gender == Const.Gender.Both ||
                f.Gender == Appearance.Gender) &&
                f.Part == curPart);

            // Only a purchase in a shop other than All narrows the list to that shop's skins, plus
            // any skin at location 8.
            if (_isPurchase) 
                if (_skinShop != Const.SkinShop.All) 
                    skins = skins.Where(f => f.SkinShop == _skinShop || f.Location == 8).ToList();

            // Purchased skins come first; LINQ ordering is stable, so the order inside each group
            // is kept.
            skins = skins.OrderByDescending(f => f.Purchased).ToList();

            // The skin currently worn in this slot decides whether the color row starts visible.
            var skin = skins.Where(f => f.Location == Appearance.HeroPart[(int)curPart]).FirstOrDefault();
            CreateColorPanel(curPart, skin);

            // Rows are the skin count divided by buttons per row, rounded up; GuiWidth / 48 is
            // integer division. With a GuiWidth of 480 and 23 skins: 10 per row, ceil(2.3) = 3
            // rows, a 168-pixel grid.
            var numRows = System.Math.Ceiling((double)skins.Count / (GameConfig.GuiWidth / 48));

            SliderPanel panelForSkins = new SliderPanel()
            {
                Orientation = Orientation.Vertical,
                Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight - 270),
                VerticalAlignment = VerticalAlignment.Top,
                Name = btn.Name
            };

            var panel = new StackPanel()
            {
                TextColor = Color.White,
                Orientation = Orientation.Horizontal,
                Size = new Size(GameConfig.GuiWidth, ((int)numRows * 56)),
                Name = btn.Name,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(2),
            };


            foreach (var skin_ in skins)
            {
                // In purchase mode every listed skin gets a button; otherwise only purchased ones.
                if (_isPurchase || (!_isPurchase && skin_.Purchased))
                {
                    var offSet = 0;
                    var textureAtlas = _textureAtlas[0];

                    // Locations below 102 use atlas 0, 102 to 203 atlas 1, 204 and up atlas 2,
                    // each with its own base subtracted from location times 12. Location 150 gives
                    // 1800 − 1224 = region 576 of atlas 1.
                    if (skin_.Location >= 102 && skin_.Location < 204)
                    {
                        offSet = 102 * 12;
                        textureAtlas = _textureAtlas[1];
                    }
                    else if (skin_.Location >= 204)
                    {
                        offSet = 204 * 12;
                        textureAtlas = _textureAtlas[2];
                    }

                    // Create skin image in the HeroAppearanceDialog (for purchasing)
                    var image = new TextureRegion2D(skin_.Id.ToString(), textureAtlas.Texture, textureAtlas.GetRegion(skin_.Location * 12 - offSet).Bounds);

                    Button btnSkin = Skin.Default.Create<Button>("square-button", f =>
                    {
                        f.Image = image;
                        f.Size = new Size(56, 56);
                        // The skin is carried in Tag so PartChanged knows which part and location
                        // to apply.
                        f.Clicked += PartChanged;
                        f.Tag = skin_;
                        f.VerticalAlignment = VerticalAlignment.Top;
                        // Unpurchased skins show a yellow background, their price and the currency
                        // icon; purchased ones are white with no text.
                        f.BackgroundColor = skin_.Purchased ? Color.White : Color.Yellow;
                        f.HotIcon = (!skin_.Purchased ? _nummusIcon : null);
                        f.HotIconOffset = new Point(-18, 20);
                        f.ClipPadding = new Thickness(-10, -10);
                        f.Text = skin_.Purchased ? "" : skin_.Price.ToString();
                        f.TextOffset = new Vector2(0, 22);
                        f.Font = GameConfig.Fonts["smallFont"];
                        f.ImageSize = new Size2(40, 40);
                    });

                    panel.Items.Add(btnSkin);
                }
            }

            // Button, StackPanel, SliderPanel: PartChanged relies on this nesting when it reads
            // Parent.Parent.
            panelForSkins.Items.Add(panel);
            _charAppPanel.Items.Add(panelForSkins);
            _charAppPanel.IsLayoutRequired = true;
            // Marks the new children for measuring and layout.
            Content.InvalidateMeasure();
        }

        /// <summary>
        /// Applies the clicked skin to its slot, shows or hides the color row, redraws the preview
        /// and recomputes the checkout total.
        /// </summary>
        private void PartChanged(object sender, System.EventArgs e)
        {
            var btn = (Button)sender;
            var curPanel = (SliderPanel)btn.Parent.Parent;
            // A click that ends a drag of the slider is ignored, so scrolling does not change the
            // part.
            if (curPanel.IsSliding) return;
            var skin = (SkinTypes)btn.Tag;
            Appearance.HeroPart[(int)skin.Part] = (short)skin.Location;
            if (!skin.CanColor) 
            {
                _colorLabel.IsVisible = false;
                _colorPanel.IsVisible = false;
                // A part that cannot be recolored is reset to White's index in ClothingColors.
                Appearance.HeroPartColor[(int)skin.Part] = 
                    (byte)ClothingColors.ColorList.IndexOf(Color.White);
            }
            else {
                _colorLabel.IsVisible = true;
                _colorPanel.IsVisible = true;
            }
            CombineCharacterSprites();

            int shoppingCartAmount = 0;

            // Same six-slot total as in LoadDialog, recomputed after the change.
            for (int loc = 0; loc < 6; loc++)
            {
                var skin_ = Account.Instance.Purchases.Skins.FirstOrDefault(f => f.Location == Appearance.HeroPart[loc]);
                if (!skin_.Purchased) shoppingCartAmount += skin_.Price;
            }
            _shoppingCart.Text = shoppingCartAmount.ToString();
        }

        /// <summary>
        /// Fills the current _colorPanel with one button per clothing color and adds label and row
        /// to _charAppPanel; AppearanceSelected must create _colorPanel first.
        /// </summary>
        private void CreateColorPanel(HeroPartIndex part, SkinTypes currentSkin)
        {
            var color_group = new List<Color>();
            color_group.AddRange(ClothingColors.ColorList);
            // Body and Accessory get no color buttons, so their row is always hidden below.
            if (part == HeroPartIndex.Body || part == HeroPartIndex.Accessory) color_group.Clear();

            foreach (var color in color_group)
            {
                var button = Skin.Default.Create<Button>("color-button", c =>
                {
                    c.Margin = new Thickness(1);
                    c.BackgroundColor = color;
                    c.Size = new Size(32, 32);
                    // The part in Tag tells ColorChanged which slot to recolor.
                    c.Tag = part;
                    c.Clicked += ColorChanged;
                });

                _colorPanel.Items.Add(button);
            }

            _colorLabel = new Label()
            {
                Text = DbManager.FindMessage("Scroll"),
                Height = 25,
                TextColor = Color.White,
            };

            // Added before the skin slider, so the color row sits above the grid.
            _charAppPanel.Items.Add(_colorLabel);
            _charAppPanel.Items.Add(_colorPanel);
            _charAppPanel.IsLayoutRequired = true;
            if (currentSkin == null
                || !currentSkin.CanColor // indicates not all parts of the character can be recolored
                || color_group.Count == 0)
            {
                _colorLabel.IsVisible = false;
                _colorPanel.IsVisible = false;
            }
            else
            {
                _colorLabel.IsVisible = true;
                _colorPanel.IsVisible = true;

            }

        }
        /// <summary>
        /// Stores the clicked color as an index into the color list and redraws the preview.
        /// </summary>
        private void ColorChanged(object sender, System.EventArgs e)
        {
            var btn = (Button)sender;
            // Color buttons sit directly in _colorPanel, one level shallower than skin buttons.
            var curPanel = (SliderPanel)btn.Parent;
            if (curPanel.IsSliding) return;
            var part = (HeroPartIndex)btn.Tag;
            Appearance.HeroPartColor[(int)part] = (byte)ClothingColors.ColorList.IndexOf(btn.BackgroundColor);
            if (part == HeroPartIndex.Body) Appearance.HeroPartColor[(int)part] = (byte)SkinColors.ColorList.IndexOf(btn.BackgroundColor);
            CombineCharacterSprites();
        }

        /// <summary>
        /// Sets Cancel, shows the return screen again and removes this dialog; Appearance keeps any
        /// edits, so callers tell the outcome from DialogResult.
        /// </summary>
        private void CancelClicked()
        {
            DialogResult = DialogResult.Cancel;
            foreach (Screen screen in Parent.Screens)
            {
                if (screen == ReturnScreen) screen.Show();
            }
            Parent.Screens.Remove(this);
        }
        /// <summary>
        /// In purchase mode, blocks closing when the balance is short and asks for confirmation
        /// before a nonzero purchase; otherwise closes with OK as CancelClicked does.
        /// </summary>
        private async void OKClicked()
        {
            GuiSystem gs = Parent;

            if (_isPurchase)
            {
                int shoppingCartAmount = 0;

                // The total is recomputed from Appearance rather than read from the label.
                for (int loc = 0; loc < 6; loc++)
                {
                    var skin = Account.Instance.Purchases.Skins.FirstOrDefault(f => f.Location == Appearance.HeroPart[loc]);
                    if (!skin.Purchased) shoppingCartAmount += skin.Price;
                }

                if (shoppingCartAmount > 0)
                {
                    // With too little currency only a message is shown and the dialog stays open.
                    if (Account.Instance.Nummus < shoppingCartAmount)
                    {
                        await gs.ShowDialog(DbManager.FindMessage("NotEnoughMoney"), DialogType.OK);
                        return;
                    }
                    else
                    {
                        // The confirmation text has "[x]" replaced by the checkout label;
                        // answering Cancel keeps the dialog open.
                        if ((await gs.ShowDialog($"{DbManager.FindMessage("ConfirmBuySkin").Replace("[x]", _shoppingCart.Text)}"
                            , DialogType.Yes_No)) == DialogResult.Cancel) return;
                    }
                }
            }

            // DialogResult is set before removal, so the caller sees OK once the dialog is gone.
            DialogResult = DialogResult.OK;
            foreach (Screen screen in Parent.Screens)
            {
                if (screen == ReturnScreen) screen.Show();
            }
            Parent.Screens.Remove(this);
        }
        /// <summary>
        /// LoadDialog must run first, because CombineCharacterSprites looks up the preview images
        /// it creates.
        /// </summary>
        public override void Show()
        {
            LoadDialog();
            CombineCharacterSprites();
            base.Show();
        }
        /// <summary>
        /// Builds a frame set from Appearance and gives each direction's preview its cycle of
        /// frames.
        /// </summary>
        private void CombineCharacterSprites()
        {
            var charPanelSouth = FindControl < AnimatedImage >( "heroPanelSouth" );
            var charPanelWest = FindControl < AnimatedImage >( "heroPanelWest" );
            var charPanelEast = FindControl < AnimatedImage >( "heroPanelEast" );
            var charPanelNorth = FindControl < AnimatedImage >( "heroPanelNorth" );

            SpriteSheetAnimationFactory frames = AnimationHelper.LoadPlayerAnimation(_game, Appearance, 0.2f);
            // Frame 0 is repeated between the two step frames, giving a 0, 1, 0, 2 walk cycle;
            // north does the same with 7, 8, 7, 9.
            charPanelSouth.ImageArray = new TextureRegion2D[]
            {
                frames.Frames[0],
                frames.Frames[1],
                frames.Frames[0],
                frames.Frames[2],
            };
            charPanelWest.ImageArray = new TextureRegion2D[]
            {
                frames.Frames[3],
                frames.Frames[4],
            };
            charPanelEast.ImageArray = new TextureRegion2D[]
            {
                frames.Frames[5],
                frames.Frames[6],
            };
            charPanelNorth.ImageArray = new TextureRegion2D[]
            {
                frames.Frames[7],
                frames.Frames[8],
                frames.Frames[7],
                frames.Frames[9],
            };
        }

        /// <summary>
        /// Implement ability to use keyboard for OK and Cancel.
        /// </summary>
        /// <param name="e">keyboard event</param>
        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            // Enter and Escape take the same paths as the OK and Back buttons.
            if( e.Key == Keys.Enter ) OKClicked();
            else if( e.Key == Keys.Escape ) CancelClicked();
        }
    }
}
