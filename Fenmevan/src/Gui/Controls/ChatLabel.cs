/*
 * Lays out one chat line as a horizontal row: an HH:mm stamp from the local clock, the sender's
 * nick coloured by auth level, and then the message text in a label sized to the remaining width.
 * The stamp and the nick label are both added only when a nick is given. Clicking the nick asks
 * the server for that player's appearance. Resize recomputes the message label's width and wrapped
 * height after the GUI width changes.
 */
using System;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Network;

namespace Fenmevan.Gui.Controls
{
    public class ChatLabel : StackPanel
    {
        private Label _messageLabel;
        private Label _nameLabel;

        private string _message;

        /// <summary>
        /// Returns the message text passed to the constructor.
        /// </summary>
        public string Text
        {
            get { return _message; }
        }

        public ChatLabel(string nick, int auth, Network.Chat.ChatMessage message, Color messageColor)
        {
            Orientation = Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Left;
            
            Name = nick;

            _message = message.MessageText;

            Label timeLabel = new Label()
            {
                Text = DateTime.Now.ToString("HH:mm") + "  ",
                TextColor = Color.Lime,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                VerticalTextAlignment = VerticalAlignment.Top,
                HorizontalTextAlignment = HorizontalAlignment.Left,
                BackgroundColor = Color.Transparent
            };

            // Auth 0 shows yellow, 1 shows orange, and any other level keeps DodgerBlue.
            Color playerColor = Color.DodgerBlue;

            if (!string.IsNullOrEmpty(nick))
            {
                var mess = $"{nick}";

                if (auth == 0)
                    playerColor = Color.Yellow;
                else if (auth == 1)
                    playerColor = Color.MonoGameOrange;

                _nameLabel = new Label()
                {
                    Height = 24,
                    Padding = new Thickness(0, 0, 4, 0),
                    Text = mess,
                    Name = nick,
                    TextColor = playerColor,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    HorizontalTextAlignment = HorizontalAlignment.Centre
                };

                _nameLabel.PointerUp += OnClick;
                _nameLabel.VerticalAlignment = VerticalAlignment.Top;

                Items.Add(timeLabel);
                Items.Add(_nameLabel);
            }

            // Space reserved for the nick is its measured width plus 60. For example, a nick 40
            // wide reserves 100, so with a GUI width of 1280 the message gets 1280 - 160 - 100 =
            // 1020.
            int xOffset = 0;
            
            if (!string.IsNullOrEmpty(nick))
                xOffset = (int)Skin.Default.DefaultFont.MeasureString(_nameLabel.Text, Vector2.One).Width + 60;
            
            _messageLabel = new Label()
            {
                Text = message.MessageText,
                Name = "MessageLabel",
                TextColor = messageColor,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                VerticalTextAlignment = VerticalAlignment.Top,
                HorizontalTextAlignment = HorizontalAlignment.Left,
                AutoFit = true,
                Width = GameConfig.GuiWidth - 160 - xOffset,
                BackgroundColor = Color.Transparent
            };

            Items.Add(_messageLabel);
        }

        /// <summary>
        /// Uses the nick stored in the name label's Name; only the name label is wired to this
        /// handler.
        /// </summary>
        private void OnClick(object sender, MonoGame.Extended.Gui.PointerEventArgs e)
        {
            Send.CP_GET_PLAYER_APPEARANCE(_nameLabel.Name);
        }

        public void Resize()
        {
            Size2 nameSize = Size2.Empty;

            if (_nameLabel != null)
                nameSize = Skin.Default.DefaultFont.MeasureString(_nameLabel.Text, Vector2.One);
            
            var textSize = Size2.Empty;
            
            if (_messageLabel != null)
                textSize = Skin.Default.DefaultFont.MeasureString(_messageLabel.Text, Vector2.One);
            
            // The extra 60 applies only when a nick was measured, which matches the constructor's
            // xOffset.
            int nameWidth = nameSize.Width > 0 ? 60 : 0;

            _messageLabel.Width = (int)(GameConfig.GuiWidth - 160 - nameSize.Width - nameWidth);
            _messageLabel.Height = (int)(Math.Ceiling(textSize.Width / _messageLabel.Width) * textSize.Height);
            _messageLabel.InvalidateMeasure();
        }
        
        public override void InvalidateMeasure()
        {
            base.InvalidateMeasure();
        }
    }

}
