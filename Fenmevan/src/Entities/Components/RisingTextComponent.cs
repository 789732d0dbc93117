/*
 * Keeps the floating combat and status texts shown above an entity. Each Add method builds a
 * RisingText with its own colour, size and offset and appends it under _lockObject. Process ages
 * every text by the frame time and drops the expired ones, and GetTexts returns a snapshot for
 * drawing.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Entities.Components
{
    public class RisingTextComponent
    {
        private List<RisingText> _texts = new List<RisingText>();
        private Random _random = new Random();
        private object _lockObject = new object();

        /// <summary>
        /// Scratch list reused by Process between its two passes.
        /// </summary>
        private List<RisingText> _textsToRemove = new List<RisingText>();

        public List<RisingText> GetTexts()
        {
            // Returns a copy, so callers can iterate while Process or the Add methods change
            // _texts.
            lock (_lockObject)
            {
                var list = new List<RisingText>();
                list.AddRange(_texts);
                return list;
            }
        }

        public void Process(GameTime gameTime)
        {
            var elapsed = gameTime.ElapsedGameTime;

            lock (_lockObject)
            {
                // Expired texts are only collected here. Removing them during the foreach would
                // throw InvalidOperationException.
                foreach (var risingText in _texts)
                {
                    risingText.DisplayDuration += elapsed.Milliseconds;

                    // With the default 2000 ms, a text is removed on the first frame its
                    // accumulated time passes 2000.
                    if (risingText.DisplayDuration > risingText.TotalDuration)
                        _textsToRemove.Add(risingText);
                }
            }

            lock (_lockObject)
            {
                for (int i = _textsToRemove.Count - 1; i >= 0; i--)
                    _texts.Remove(_textsToRemove[i]);
            }

            _textsToRemove.Clear();
        }

        /// <summary>
        /// Damage, miss and block texts are skipped once 25 are showing. Crits become dark red at
        /// size 18. Random.Next(7, 13) gives an X offset of 7 to 12.
        /// </summary>
        public void AddDamage(string damage, bool isCrit)
        {
            if (_texts.Count < 25)
            {
                var text = new RisingText(damage);

                if (isCrit)
                {
                    text.Color = Color.DarkRed;
                    text.Size = 18;
                }

                text.X = _random.Next(7, 13);

                lock (_lockObject)
                {
                    _texts.Add(text);
                }
            }
        }

        /// <summary>
        /// Yellow text at the default size and the default X of 10.
        /// </summary>
        internal void AddMiss()
        {
            if(_texts.Count < 25)
            {
                var text = new RisingText("Miss!");
                text.Color = Color.Yellow;

                lock(_lockObject)
                {
                    _texts.Add(text);
                }
            }
        }
        internal void AddBlock()
        {
            if (_texts.Count < 25)
            {
                var text = new RisingText("Block");

                text.Color = Color.Orange;

                lock (_lockObject)
                {
                    _texts.Add(text);
                }
            }
        }

        /// <summary>
        /// Experience texts are not capped. Starting DisplayDuration at −1000 with a TotalDuration
        /// of 3000 keeps them up for just over 4000 ms. Zero or negative amounts are shown in
        /// black.
        /// </summary>
        internal void ExpUp(int exp)
        {
            var text = new RisingText(exp.ToString());

            if (exp > 0)
                text.Color = Color.White;
            else
                text.Color = Color.Black;

            text.X = _random.Next(7, 13);
            text.DisplayDuration = 0 - 1000;
            text.TotalDuration = 3000;

            lock (_lockObject)
            {
                _texts.Add(text);
            }
        }

        /// <summary>
        /// Not capped. White text at size 24 with the default duration.
        /// </summary>
        internal void LevelUp(Int16 lvl)
        {
            var text = new RisingText("Level " + lvl.ToString());
            text.Color = Color.White;
            text.Size = 24;
            lock (_lockObject)
            {
                _texts.Add(text);
            }
        }

        internal void AddHP(string text)
        {
            var risingText = new RisingText(text);

            // Convert.ToInt32 throws FormatException on text that is not an integer.
            var hp = Convert.ToInt32(text);

            if (hp > 0)
                risingText.Color = Color.LimeGreen;
            else
            {
                risingText.Color = Color.Red;
                // Non-positive amounts drop their first character and turn red, so "-35" is shown
                // as a red "35".
                risingText.Text = risingText.Text.Substring(1, risingText.Text.Length-1);
            }

            lock (_lockObject)
            {
                _texts.Add(risingText);
            }
        }

        /// <summary>
        /// Sky-blue text, shown exactly as given, with no cap.
        /// </summary>
        internal void AddMP(string text)
        {
            var risingText = new RisingText(text);

            risingText.Color = Color.SkyBlue;

            lock (_lockObject)
            {
                _texts.Add(risingText);
            }
        }
    }

    public class RisingText
    {
        public string Text { get; set; }
        public int Size { get; set; }
        public Color Color { get; set; }
        public int DisplayDuration { get; set; }
        public int TotalDuration { get; set; }
        public int X { get; set; }

        /// <summary>
        /// Defaults: red, size 12, X offset 10, shown for 2000 ms.
        /// </summary>
        public RisingText(string text)
        {
            Text = text;
            Size = 12;
            Color = Color.Red;
            TotalDuration = 2000;
            DisplayDuration = 0;
            X = 10;
        }
    }
}
