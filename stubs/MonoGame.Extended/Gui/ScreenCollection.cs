// Replacement of MonoGame.Extended written for this project: the screens of a GuiSystem, in
// drawing order. Packet handlers change it from network threads and while walking it, so it is
// locked and enumeration walks a copy.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MonoGame.Extended.Gui
{
    public class ScreenCollection : IEnumerable<Screen>
    {
        private readonly List<Screen> _screens = new List<Screen>();
        private readonly GuiSystem _owner;

        internal ScreenCollection(GuiSystem owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { lock (_screens) return _screens.Count; }
        }

        public Screen this[int index]
        {
            get { lock (_screens) return _screens[index]; }
        }

        /// <summary>
        /// Adds the screen on top; it is neither shown nor made active.
        /// </summary>
        public void Add(Screen screen)
        {
            lock (_screens)
                _screens.Add(screen);
            screen.Parent = _owner;
        }

        /// <summary>
        /// Removes the screen and detaches it from the Gui (once it is in the list no more); a
        /// screen not in the list is ignored.
        /// </summary>
        public bool Remove(Screen screen)
        {
            bool removed, detached;
            lock (_screens)
            {
                removed = _screens.Remove(screen);
                detached = removed && !_screens.Contains(screen);
            }
            if (detached)
                Detach(screen);
            return removed;
        }

        public void RemoveAt(int index)
        {
            Screen screen;
            bool detached;
            lock (_screens)
            {
                screen = _screens[index];
                _screens.RemoveAt(index);
                detached = !_screens.Contains(screen);
            }
            if (detached)
                Detach(screen);
        }

        /// <summary>
        /// The first screen of that name, or null.
        /// </summary>
        public Screen GetScreen(string name)
        {
            lock (_screens)
                return _screens.FirstOrDefault(s => s.Name == name);
        }

        public IEnumerator<Screen> GetEnumerator()
        {
            Screen[] copy;
            lock (_screens)
                copy = _screens.ToArray();
            return ((IEnumerable<Screen>)copy).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Detach(Screen screen)
        {
            screen.Parent = null;
            _owner.OnScreenRemoved(screen);
        }
    }
}
