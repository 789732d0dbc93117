/*
 * Holds a scrolling chat log. Each incoming message becomes a coloured label inserted at the front
 * of Items. The log is cut to fifty entries, and the slider is adjusted so the view either jumps
 * back to the newest message or stays put. Resize forwards size changes to every label.
 * GetLastMessage reads the newest label's text.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using Fenmevan.Network.Chat;

namespace Fenmevan.Gui.Controls {
    public class MessageListControl : SliderPanel {

        private Game _game;
        private GuiSystem _guiSystem;
        private SpriteBatch spriteBatch;

        public long RoomId { get; set; }

        /// <summary>
        /// Counts the children of the first item, so at least one item must exist.
        /// </summary>
        public int ChatCount { get { return Items[0].Children.Count(); } }

        public MessageListControl(Game game) {

            BackgroundColor = Color.Transparent;
            _game = game;
            _guiSystem = game.Services.GetService<GuiSystem>();
            spriteBatch = game.Services.GetService<SpriteBatch>();
        }

        public void MessageReceived(string name, int auth, ChatMessage message) {
            var txtColor = MessageTextColor.GetColor(message.MessageType);

            // A whisper sent in this control's own room is shown white instead of in its type
            // colour.
            if(message.MessageType == MessageType.Whisper && message.ChatRoom == RoomId)
                txtColor = Color.White;

            var chatLabel = new ChatLabel(name, auth, message, txtColor);

            Items.Insert(0, chatLabel);

            // After the insert at index 0, index 50 holds the oldest entry past fifty, so the list
            // never keeps more than fifty messages.
            if(Items.Count > 50)
                Items.RemoveAt(50);

            this.InvalidateMeasure();

            //set slider to last message if scrolled up and new message arrives
            if(SliderPosition.Y > -180) {
                // A Y above -180 means the view is within 180 pixels of the newest end, so it
                // snaps back to 0. Further up, the else branch moves the slider 22 pixels more
                // negative instead of jumping.
                if(SliderPosition.Y != 0)
                    SliderPosition = new Point(0, 0);
                else {
                    //on already bottom set each old x position to 0
                    foreach(var child in Children) {
                        SetSlide(child);
                    }
                }
            }           else
                SliderPosition -= new Point(0, 22);
        }

        public void Resize() {
            // Every item is cast to ChatLabel, so any other item type would throw
            // InvalidCastException here.
            foreach(ChatLabel control in Items) {
                control.Resize();
            }
        }

        /// <summary>
        /// Index 0 is the newest message. The method returns an empty string when the list is empty
        /// or the first item is not a ChatLabel.
        /// </summary>
        internal string GetLastMessage() {
            if(Items.Count == 0)
                return "";
            var label = Items[0] as ChatLabel;
            if(label != null)
                return label.Text;
            return "";
        }
    }
}
