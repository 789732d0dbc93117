/*
 * Builds and runs a character conversation window from a DialogueData record. LoadDialog fills
 * player-specific placeholders into the text and lays out option buttons, either as one row of up
 * to three or as a column when there are more. It then stacks the name label, an optional image,
 * scrolling text and the buttons. OptionClicked either reloads the screen with a linked dialogue,
 * opens another DialogScreen type by name, sends a quest action, or sets DialogResult and hides.
 * The titles "ACTION" and "SIGN" change both the layout and how clicks are handled.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Database;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;

namespace Fenmevan.Gui.Dialogs
{
    class DialogueDialog : DialogScreen
    {
        private Game _game;
        /// <summary>
        /// Working copy of the options that the layout is built from. For a completed quest it is
        /// replaced by a single "OK" option with value "0". OptionClicked looks options up in
        /// _dialogData.options by button Tag, while OKClicked and the "q" branch read this list.
        /// </summary>
        private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string,string>> _options;

        /// <summary>
        /// Replaced when a "d" option leads to another dialogue, after which LoadDialog rebuilds
        /// the whole screen from it.
        /// </summary>
        private DialogueData _dialogData;
        public DialogueData DialogData => _dialogData;

        public DialogueDialog(Game game, DialogueData dialogData)
        {
            _game = game;
            _dialogData = dialogData;
            Name = "CharacterDialogue";
        }

        private void LoadDialog()
        {
            // Clearing Content first lets a repeat call, from a "d" option, replace the previous
            // layout.
            Content = null;
            // Both arrays are sized from _dialogData.options, not from _options.
            var optionButts = new Button[_dialogData.options.Count];
            var optionSpace = new Label[_dialogData.options.Count];
            int optIndex = 0;
            int lowestWidth = 0;
            string dialogText = DialogData.dialog.Replace("[name]", Account.Instance.Player.Name);
            // The player's appearance gender text is used as a message key, and the suffixes 1 to
            // 4 select variant words. If Gender prints as G, [sibling] becomes the message stored
            // under "G2".
            dialogText = dialogText.Replace("[gender]", DbManager.FindMessage(((HeroAppearance)Account.Instance.Player.Appearance).Gender.ToString()));
            dialogText = dialogText.Replace("[youngster]", DbManager.FindMessage(((HeroAppearance)Account.Instance.Player.Appearance).Gender.ToString() + "1"));
            dialogText = dialogText.Replace("[sibling]", DbManager.FindMessage(((HeroAppearance)Account.Instance.Player.Appearance).Gender.ToString() + "2"));
            dialogText = dialogText.Replace("[child]", DbManager.FindMessage(((HeroAppearance)Account.Instance.Player.Appearance).Gender.ToString() + "3"));
            dialogText = dialogText.Replace("[teenager]", DbManager.FindMessage(((HeroAppearance)Account.Instance.Player.Appearance).Gender.ToString() + "4"));
            _options = _dialogData.options.ToList();

            // For ACTION dialogues the first option's value is "q" plus a quest number, so "q12"
            // gives 12, and a failed parse gives 0. If that quest is completed, the text switches
            // to dialog2 with only [name] replaced, and a single OK option is shown.
            if (DialogData.title == "ACTION")
            {
                string quest = _dialogData.options.ElementAt(0).Value.Replace("q", "");
                short questNum;
                short.TryParse(quest, out questNum);
                if (Account.Instance.Player.Quests.CompletedQuests.Contains(questNum))
                {
                    dialogText = DialogData.dialog2.Replace("[name]", Account.Instance.Player.Name);
                    _options = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
                    _options.Add(new System.Collections.Generic.KeyValuePair<string, string>("OK", "0"));
                }
            }

            int totalHeight = 0;
            Orientation orientation = Orientation.Horizontal;

            // More than three options go in a vertical column. Each button is the GUI width minus
            // 20 wide and at least 48 high, taking the height of its text wrapped to that width
            // minus 14. w tracks the widest unwrapped label.
            if (_options.Count > 3)
            {
                int w = 0;
                foreach (var option in _options)
                {
                    int optWidth = (int)Skin.Default.Fonts[0].MeasureString(option.Key, Vector2.One).Width + 4;
                    int oWOD = 20;

                    if (optWidth > w) w = optWidth;
                    
                    optWidth = GameConfig.GuiWidth - oWOD;
                    int optHeight = (int)Skin.Default.Fonts[0].MeasureString(option.Key, Vector2.One, optWidth - 14).Height;
                    if (optHeight < 48) optHeight = 48;

                    optionButts[optIndex] = Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = option.Key;
                        c.AutoFitText = true;
                        c.Size = new Size(optWidth, optHeight);
                        c.Margin = new Thickness(1, 4);
                        c.Tag = optIndex;
                        c.Clicked += this.OptionClicked;
                    });
                    
                    optIndex++;
                    totalHeight += optHeight;
                }

                orientation = Orientation.Vertical;

                // If even the widest label fits, every button narrows to w plus 14. With GuiWidth
                // 800 and a widest label of 200, each button becomes 214 wide.
                if (w < GameConfig.GuiWidth - 20 - 8)
                {
                    foreach (Button o in optionButts)
                    {
                        o.Width = w + (20 - 6);
                    }
                }
                // Null tells the panel-filling code below that no spacers go between vertical
                // buttons.
                optionSpace = null;
            }
            else
            {
                foreach (var option in _options)
                {
                    int optWidth = (int)Skin.Default.Fonts[0].MeasureString(option.Key, Vector2.One).Width +4;
                    // Each horizontal button is the smaller of an equal share of the GUI width
                    // minus 70 and the text width plus 10, raised to at least 75. With GuiWidth
                    // 600, three options and a 50-pixel label, that is min(130, 64), which is 64
                    // and is then raised to 75.
                    optWidth = Math.Min(GameConfig.GuiWidth / _dialogData.options.Keys.Count - 70, optWidth + 10);
                    if (optWidth < 75) optWidth = 75;

                    int optHeight = (int)Skin.Default.Fonts[0].MeasureString(option.Key, Vector2.One, optWidth - 12).Height;
                    if (optHeight < 48) optHeight = 48;

                    optionButts[optIndex] = Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = option.Key;
                        c.AutoFitText = true;
                        c.Size = new Size(optWidth, optHeight);
                        c.Margin = new Thickness(1);
                        c.Tag = optIndex;
                        c.Clicked += this.OptionClicked;
                    });

                    optionSpace[optIndex] = Skin.Default.Create<Label>("white-label", c =>
                    {
                        c.Text = "";
                        c.Name = "Spacer";
                        c.Width = 50;
                    });

                    optIndex++;
                    lowestWidth += optWidth + 50;
                    // In a row the panel height follows the tallest button.
                    if (optHeight > totalHeight) totalHeight = optHeight;
                }
            }


            StackPanel buttonPanel = new StackPanel()
            {
                Orientation = orientation,
                Size = new Size(GameConfig.GuiWidth, totalHeight + 10),
            };
            // An ACTION dialogue with one option shows no buttons, and the whole panel acts as the
            // OK target instead. Other dialogues drop their buttons only for a SIGN with one
            // option. A 50-wide spacer goes between neighbouring buttons but not after the last
            // one.
            if (DialogData.title == "ACTION")
            {
                if (_options.Count > 1)
                {
                    for (int i = 0; i < _dialogData.options.Count; i++)
                    {
                        buttonPanel.Items.Add(optionButts[i]);
                        if (optionSpace != null && i != _dialogData.options.Count - 1)
                            buttonPanel.Items.Add(optionSpace[i]);
                    }
                }
            }
            else
            {
                if (_dialogData.options.Count > 1 || DialogData.title != "SIGN")
                {
                    for (int i = 0; i < _dialogData.options.Count; i++)
                    {
                        buttonPanel.Items.Add(optionButts[i]);
                        if (optionSpace != null)
                        {
                            if (i != _dialogData.options.Count - 1)
                                buttonPanel.Items.Add(optionSpace[i]);
                        }
                    }
                }
            }

            Image img = null;
            var imageHeight = 0;

            // The atlas region's height is recorded so that the scroll panel below can give up
            // that much space.
            if(!string.IsNullOrEmpty(DialogData.image))
            {
                var r = GameConfig.Atlas.GetRegion(DialogData.image);
                imageHeight = r.Height;
                img = new Image(r) { Width = GameConfig.GuiWidth, ImageSize = r.Size, HorizontalImageAlignment = HorizontalAlignment.Centre };
            }
            var sScroll = Skin.Default.Create<SliderPanel>("stack-panel", c =>
            {
                c.Name = "ScrollPanel";
                c.Orientation = Orientation.Vertical;
                // The text area takes whatever height is left after the buttons, the image and a
                // 20-pixel allowance.
                c.Size = new Size(GameConfig.GuiWidth, GameConfig.GuiHeight - buttonPanel.Height - 20 - imageHeight);
                c.VerticalAlignment = VerticalAlignment.Top;
                c.HorizontalAlignment = HorizontalAlignment.Left;
            });
            var dialText = new Label
            {
                Name = "DialogText",
                Text = dialogText,
                AutoFit = true,
                VerticalTextAlignment = VerticalAlignment.Top,
                Width = sScroll.Width - 20
            };
            sScroll.Items.Add(dialText);
            var b = new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Left,
                Items =
                {
                    Skin.Default.Create<Label>("white-label", c =>
                    {
                        c.Text = _dialogData.name;
                        c.Name = "NPC";
                    }),
                    img,
                    sScroll,
                    buttonPanel
                }
            };

            var stackpanel = Skin.Default.Create<StackPanel>("dialog", c =>
            {

            });

            stackpanel.Items.Add(b);
            this.Content = stackpanel;
            // For a one-option SIGN or ACTION, a pointer press anywhere in the content stack calls
            // OKClicked.
            if (_options.Count == 1 && (DialogData.title == "SIGN" || DialogData.title == "ACTION")) AssignOKClick(b);
        }

        /// <summary>
        /// Recurses so that the handler is attached to the control and to every descendant, since a
        /// press on a child control would not otherwise reach OKClicked.
        /// </summary>
        private void AssignOKClick(Control ctrl)
        {
            ctrl.PointerDown += (sender, args) => OKClicked();
            foreach(Control c in ctrl.Children)
            {
                AssignOKClick(c);
            }
        }

        /// <summary>
        /// The button Tag is the option's position, set when the button was created in LoadDialog.
        /// </summary>
        private async void OptionClicked(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            int index = (int)btn.Tag;
            var option = _dialogData.options.ElementAt(index);

            // "d" plus an id loads that dialogue into this same screen. If the id does not parse
            // or no dialogue is found, nothing else happens and the screen stays open.
            if (option.Value.StartsWith("d"))
            {
                int dId;
                int.TryParse(option.Value.TrimStart('d'), out dId);
                var nextDialog = DbManager.FindDialog(dId);
                if(nextDialog != null)
                {
                    _dialogData = nextDialog;
                    LoadDialog();
                    return;
                }
            }
            else if(option.Value.StartsWith("~"))
            {
                // The value has the form "~TypeName;messageKey". The type is looked up in
                // Fenmevan.Gui.Dialogs and built with the game as its constructor argument. Only
                // GeneralDialog uses the second segment, as the key for its message. This dialog
                // hides, waits for the new one to close, then reports Cancel. An unknown type
                // throws.
                var dlgName = option.Value.Split(';')[0];
                var dlgData = "Fenmevan.Gui.Dialogs." + dlgName.Replace("~", "");
                var type = Type.GetType(dlgData);
                if (type != null)
                {
                    var dlg = (DialogScreen)Activator.CreateInstance(type, _game);
                    if (dlgName.Replace("~", "") == "GeneralDialog")
                        ((GeneralDialog)dlg).Message = DbManager.FindMessage(option.Value.Split(';')[1]);

                    GuiSystem gs = _game.Services.GetService<GuiSystem>();
                    gs.Screens.Add(dlg);
                    Hide();
                    await dlg.ShowDialog();
                    DialogResult = DialogResult.Cancel;
                    return;
                }
                else
                    throw new ArgumentNullException("Null Dialog reference " + dlgData.ToString());
            } 
            else if(_dialogData.title == "ACTION")
            {
                // The action is sent only if the quest is not yet completed. The dialog then hides
                // without setting DialogResult.
                if (option.Value.StartsWith("q"))
                {
                    string quest = _dialogData.options.ElementAt(0).Value.Replace("q", "");
                    short questNum;
                    short.TryParse(quest, out questNum);
                    if(!Account.Instance.Player.Quests.CompletedQuests.Contains(questNum))
                        CharacterSend.CP_MAP_ACTION(MapActionType.Dialogue, _dialogData.dialogId, 0, 5, WorldContent.Position.Zero);
                }
                Hide();
            }
            else if (option.Value.StartsWith("q"))
            {
                Hide();
                // Outside ACTION, a "q" option maps button position 0, 1 or 2 to Option0, Option1
                // or Option2, unless that _options entry's value is "0".
                if ((int)btn.Tag == 0 && _options[0].Value != "0") DialogResult = DialogResult.Option0;
                else if ((int)btn.Tag == 1 && _options[1].Value != "0") DialogResult = DialogResult.Option1;
                else if ((int)btn.Tag == 2 && _options[2].Value != "0") DialogResult = DialogResult.Option2;
            }
            else
            {
                Hide();
                int optResult;
                // A numeric value from 0 to 3 picks the result, and an unparsable value counts as
                // 0, which gives Cancel. Numbers above 3 leave DialogResult unchanged.
                int.TryParse(option.Value, out optResult);
                if (optResult == 0) DialogResult = DialogResult.Cancel;
                if (optResult == 1) DialogResult = DialogResult.Option1;
                if (optResult == 2) DialogResult = DialogResult.Option2;
                if (optResult == 3) DialogResult = DialogResult.Option3;
            };
        }
        
        private void OKClicked()
        {
            // Only a one-option ACTION whose option starts with "q" sends the quest action and
            // answers Option1. Every other case closes with Cancel.
            if (_options.Count == 1 && (DialogData.title == "SIGN" || DialogData.title == "ACTION"))
            {
                if (DialogData.title == "ACTION" && _dialogData.options.ElementAt(0).Value.StartsWith("q"))
                {
                    string quest = _dialogData.options.ElementAt(0).Value.Replace("q", "");
                    short questNum;
                    short.TryParse(quest, out questNum);
                    if (!Account.Instance.Player.Quests.CompletedQuests.Contains(questNum))
                        CharacterSend.CP_MAP_ACTION(MapActionType.Dialogue, _dialogData.dialogId, 0, 5, WorldContent.Position.Zero);
                    DialogResult = DialogResult.Option1;
                    Hide();
                    return;
                }
            }
            DialogResult = DialogResult.Cancel;
            Hide();
        }

        public override void Show()
        {
            // The layout must exist before the base screen is shown, so LoadDialog runs first.
            LoadDialog();
            base.Show();
        }

        public override void Hide()
        {
            // Lets the player move again and detaches this screen from its parent's screen list.
            Account.Instance.Player.CanMove = true;
            if (this.Parent != null) this.Parent.Screens.Remove(this);
            base.Hide();
        }

        /// <summary>
        /// Empty, so key presses are not handled by this dialog.
        /// </summary>
        public override void OnKeyPressed(KeyboardEventArgs e)
        {
        }
    }
}
