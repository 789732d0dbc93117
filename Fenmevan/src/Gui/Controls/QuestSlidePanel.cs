/*
 * Builds a quest chooser that pages through four quest pages, each with a name, a 132x132 image
 * and a scrolling description, using left and right buttons around a select toggle.
 * _currentSlideQuest tracks the page on screen and _selectedQuest the chosen quest. Every slide
 * ends in OnSlide, which enables the toggle only for available quests and checks it when the shown
 * page is the selection. Each select click updates the selection, and QuestSelected then lets
 * listeners read SelectedQuest. The constructor must build the pages and buttons before SetIndex,
 * which reads them.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Database;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System;
using System.Linq;

namespace Fenmevan.Gui.Controls
{
    public class QuestSlidePanel : StackPanel
    {
        /// <summary>
        /// Raised after every click on the select toggle, whether the quest was chosen or the
        /// choice was reset to 0.
        /// </summary>
        public EventHandler QuestSelected;

        private ToggleButton _selectButton;
        private StackPanel _slidePanel;
        private Button _leftBtn;
        private Button _rightBtn;
        /// <summary>
        /// Index of the chosen quest, 0 meaning the no-quest page; cast to QuestEnum by
        /// SelectedQuest.
        /// </summary>
        private int _selectedQuest;
        /// <summary>
        /// Index of the page now shown in _slidePanel, always used directly as an index into
        /// _questPanels.
        /// </summary>
        private int _currentSlideQuest;
        /// <summary>
        /// One flag per page, in the same order as _questPanels; OnSlide reads it to enable or
        /// disable the select toggle.
        /// </summary>
        private bool[] _questAvailable;
        private StackPanel[] _questPanels;

        public QuestEnum SelectedQuest => (QuestEnum)_selectedQuest;

        public QuestSlidePanel(Game game)
        {
            Player[] acc = Account.Instance.GetCharacters();

            _questAvailable = new bool[4];
            // A player who already has a quest line above 0 gets every page marked unavailable, so
            // the toggle stays disabled on every page.
            if ((int)Account.Instance.Player.QuestLine > 0)
                for (int i = 0; i < _questAvailable.Length; i++) _questAvailable[i] = false;
            else
            {
                _questAvailable[0] = true;
                // The second page is offered only while no character on the account has the Hero
                // quest line; for example, if one character is already Hero, only the no-quest
                // page stays selectable.
                _questAvailable[1] = !acc.Any(f => f.QuestLine == QuestEnum.Hero);
                _questAvailable[2] = false;
                _questAvailable[3] = false;
            }

            // The player's current quest line becomes the starting selection, so the carousel
            // opens on that page.
            _selectedQuest = (int)Account.Instance.Player.QuestLine;            
            Orientation = Orientation.Vertical;
            _questPanels = CreateQuestPanels(game);
            _slidePanel = new StackPanel { Size = new Size(GameConfig.GuiWidth - 10, GameConfig.GuiHeight - 180) };

            _selectButton = Skin.Default.Create<ToggleButton>("toggle-button", delegate (ToggleButton c)
            {
                c.Content = DbManager.FindMessage("Select");
                c.Size = new Size(100, 48);
                c.Name = "SelectQuest";
                c.Margin = new MonoGame.Extended.Thickness(1);
                c.Clicked += delegate (object sender, EventArgs args) { SelectQuest(sender, args); };
                // Starts checked because the opening page equals _selectedQuest; OnSlide resets
                // this on every slide.
                c.IsChecked = true;
            });

            StackPanel buttonsAndQuests = CreatePanel();
            Items.Add(_slidePanel);
            Items.Add(buttonsAndQuests);
            var guiService = game.Services.GetService<GuiSystem>();
            _slidePanel.GetContentSize(guiService);
            // SetIndex ignores its argument's value and shows the page at _selectedQuest, which
            // was set to the same quest line above.
            SetIndex((int)Account.Instance.Player.QuestLine);
        }

        private void SelectQuest(object sender, EventArgs args)
        {
            // When the toggle reads unchecked the shown page becomes the selection; otherwise the
            // selection falls back to 0, the no-quest page.
            if (_selectButton.IsChecked == false)
                _selectedQuest = _currentSlideQuest;
            else
            {
                _selectedQuest = 0;
                // On the no-quest page the toggle is forced back to checked, since 0 stays the
                // selection there.
                if (_currentSlideQuest == 0)
                    _selectButton.IsChecked = true;
            }
            QuestSelected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the bottom row in the order left arrow, select toggle, right arrow; it also
        /// assigns _leftBtn and _rightBtn, which later slide methods use.
        /// </summary>
        private StackPanel CreatePanel()
        {
            _leftBtn = Skin.Default.Create<Button>("square-button", delegate (Button c)
            {
                c.Content = "<";
                c.Size = new Size(80, 80);
                c.Margin = new MonoGame.Extended.Thickness(20);
                // The left arrow starts disabled and grey, which matches opening on page 0.
                c.IsEnabled = false;
                c.BackgroundColor = Color.Gray;
                c.TextColor = Color.Gray;
                c.Clicked += new EventHandler(SlideLeft);
            });

            _rightBtn = Skin.Default.Create<Button>("square-button", delegate (Button c)
            {
                c.Content = ">";
                c.Size = new Size(80, 80);
                c.Margin = new MonoGame.Extended.Thickness(20);
                c.BackgroundColor = Color.White;
                c.Clicked += new EventHandler(SlideRight);
            });

            StackPanel stackPanel = new StackPanel { Orientation = Orientation.Horizontal };
            stackPanel.Items.Add(_leftBtn);
            stackPanel.Items.Add(_selectButton);
            stackPanel.Items.Add(_rightBtn);
            return stackPanel;
        }

        /// <summary>
        /// Empties the slide area and shows the page at _selectedQuest, then greys out whichever
        /// arrow points past the first or last page.
        /// </summary>
        private void SetIndex(int index)
        {
            _slidePanel.Items.Clear();
            _currentSlideQuest = _selectedQuest;
            _slidePanel.Items.Add(_questPanels[_currentSlideQuest]);
            if (_currentSlideQuest == 0)
            {
                _leftBtn.IsEnabled = false;
                _leftBtn.BackgroundColor = Color.Gray;
                _leftBtn.TextColor = Color.Gray;
                _rightBtn.IsEnabled = true;
                _rightBtn.TextColor = Color.White;
                _rightBtn.BackgroundColor = Color.White;
            }
            else if (_currentSlideQuest == _questPanels.Length - 1)
            {
                _rightBtn.IsEnabled = false;
                _rightBtn.BackgroundColor = Color.Gray;
                _rightBtn.TextColor = Color.Gray;
                _leftBtn.IsEnabled = true;
                _leftBtn.BackgroundColor = Color.White;
                _leftBtn.TextColor = Color.White;
            }
            // Shared final step for every page change, updating the toggle and the layout.
            OnSlide();
        }

        /// <summary>
        /// Steps back one page, greys the left arrow on reaching page 0 and always re-enables the
        /// right arrow.
        /// </summary>
        private void SlideLeft(object sender, EventArgs e)
        {
            _slidePanel.Items.Clear();
            _currentSlideQuest--;
            _slidePanel.Items.Add(_questPanels[_currentSlideQuest]);
            if (_currentSlideQuest < 0) _currentSlideQuest = 0;
            if (_currentSlideQuest == 0)
            {
                _leftBtn.IsEnabled = false;
                _leftBtn.BackgroundColor = Color.Gray;
                _leftBtn.TextColor = Color.Gray;
            }
            _rightBtn.IsEnabled = true;
            _rightBtn.TextColor = Color.White;
            _rightBtn.BackgroundColor = Color.White;
            OnSlide();
        }

        /// <summary>
        /// Steps forward one page, greys the right arrow on reaching the last page, index 3, and
        /// always re-enables the left arrow.
        /// </summary>
        private void SlideRight(object sender, EventArgs e)
        {
            _slidePanel.Items.Clear();
            _currentSlideQuest++;
            _slidePanel.Items.Add(_questPanels[_currentSlideQuest]);
            if (_currentSlideQuest == _questPanels.Length - 1)
            {
                _rightBtn.IsEnabled = false;
                _rightBtn.BackgroundColor = Color.Gray;
                _rightBtn.TextColor = Color.Gray;
            }
            _leftBtn.IsEnabled = true;
            _leftBtn.BackgroundColor = Color.White;
            _leftBtn.TextColor = Color.White;
            OnSlide();
        }

        private void OnSlide()
        {
            // Unavailable quests can be viewed but not selected.
            if (_questAvailable[_currentSlideQuest]) _selectButton.IsEnabled = true;
            else _selectButton.IsEnabled = false;
            // The toggle shows checked only while the displayed page is the selected quest.
            _selectButton.IsChecked = (_selectedQuest == _currentSlideQuest) ? true : false;
            // Requests a fresh layout pass because the slide area's child was just replaced.
            InvalidateMeasure();
        }

        /// <summary>
        /// Builds all four pages at once; the array index is the quest number used everywhere else
        /// in this class.
        /// </summary>
        private StackPanel[] CreateQuestPanels(Game game)
        {
            // The names must stay in the same order as the cases in GetImage and
            // GetQuestDescription, so each page matches its image and text.
            string[] questNames = new string[4] { DbManager.FindMessage("NoQuest"), DbManager.FindMessage("ThePaladin"), DbManager.FindMessage("TheVillain"), DbManager.FindMessage("TheStudent") };
            StackPanel[] stackPanels = new StackPanel[4];

            for (int i = 0; i < 4; i++)
            {
                TextureRegion2D questImage = GetImage(i);
                string questDescription = GetQuestDescription(i);
                stackPanels[i] = new StackPanel() { Orientation = Orientation.Vertical, Size = new Size(GameConfig.GuiWidth - 10, GameConfig.GuiHeight - 180), VerticalAlignment = VerticalAlignment.Top };
                stackPanels[i].Items.Add(new Label(questNames[i]) { TextColor = Color.White });

                stackPanels[i].Items.Add(Skin.Default.Create<StackPanel>("stack-panel", delegate (StackPanel c)
                {
                    c.Size = new Size(132, 132);
                    c.BackgroundRegion = questImage;
                }));

                // The description sits in its own scrolling panel 160 pixels shorter than the
                // page, leaving room for the name and image above it.
                stackPanels[i].Items.Add(new SliderPanel()
                {
                    Name = "ScrollPanel",
                    Orientation = Orientation.Vertical,
                    Size = new Size(GameConfig.GuiWidth - 20, GameConfig.GuiHeight - 340),
                    Items = { new Label(questDescription) { TextColor = Color.White, Width = GameConfig.GuiWidth - 30, AutoFit = true } }
                });
            }
            return stackPanels;
        }

        private TextureRegion2D GetImage(int i)
        {
            switch (i)
            {
                case 1:
                    return GameConfig.Atlas.GetRegion("hero");
                case 2:
                    return GameConfig.Atlas.GetRegion("villain");
                case 3:
                    return GameConfig.Atlas.GetRegion("student");
                // Index 0, and any index outside 1 to 3, uses the no-quest image.
                default:
                    return GameConfig.Atlas.GetRegion("roads");
            }
        }

        private string GetQuestDescription(int i)
        {
            switch (i)
            {
                case 1:
                    return DbManager.FindMessage("PaladinDesc");
                case 2:
                    return DbManager.FindMessage("VillainDesc");
                case 3:
                    return DbManager.FindMessage("StudentDesc");
                default:
                    // Index 0, and any index outside 1 to 3, gets the no-quest description.
                    return DbManager.FindMessage("NoQuestDesc");
            }
        }
    }
}
