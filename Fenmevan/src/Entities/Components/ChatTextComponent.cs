/*
 * Holds the latest chat line shown over a character. SetText stores the speaker and text and
 * records the time. Reading Text returns an empty string once more than 2000 ms have passed. Text
 * longer than 12 characters is cut to 12 plus an ellipsis, so a 20-character line reads as 15
 * characters.
 */
using System;



namespace Fenmevan.Entities.Components
{
    public class ChatTextComponent
    {
        private DateTime _time;
        private string _text;

        public ChatTextComponent(WorldContent.ICharacter character)
        {
            IsHidden = character.IsHidden;
          
        }

        public string Text
        {
            get
            {
                if (DateTime.Now.Subtract(_time).TotalMilliseconds > 2000) _text = "";
                if(_text != null)
                if (_text.Length > 12)
                        _text = _text.Substring(0, 12) + "...";
                    return _text;
            }
            set => _text = value;
        }

        public string Name { get; set; }
        public bool IsHidden { get; internal set; }

        internal void SetText(string name, string messageText)
        {
            Name = name;
            Text = messageText;
            _time = DateTime.Now;
        }
    }
}
