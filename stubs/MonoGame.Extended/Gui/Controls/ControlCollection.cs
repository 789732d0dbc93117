// Replacement of MonoGame.Extended written for this project: the child list of a layout control.
// Null entries are skipped, and enumeration walks a copy, so the list may change meanwhile (from
// inside the loop or from a network thread).
using System.Collections;
using System.Collections.Generic;

namespace MonoGame.Extended.Gui.Controls
{
    public class ControlCollection : IEnumerable<Control>
    {
        private readonly List<Control> _items = new List<Control>();
        private readonly Control _owner;

        internal ControlCollection(Control owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { lock (_items) return _items.Count; }
        }

        public Control this[int index]
        {
            get { lock (_items) return _items[index]; }
        }

        public void Add(Control control)
        {
            if (control == null) return;
            lock (_items)
                _items.Add(control);
            Adopt(control);
        }

        public void Add(params Control[] controls)
        {
            foreach (var control in controls)
                Add(control);
        }

        public void Insert(int index, Control control)
        {
            if (control == null) return;
            lock (_items)
                _items.Insert(index, control);
            Adopt(control);
        }

        public bool Remove(Control control)
        {
            bool removed;
            lock (_items)
                removed = _items.Remove(control);
            if (removed)
                Release(control);
            return removed;
        }

        public void RemoveAt(int index)
        {
            Control control;
            lock (_items)
            {
                control = _items[index];
                _items.RemoveAt(index);
            }
            Release(control);
        }

        public void Clear()
        {
            Control[] removed;
            lock (_items)
            {
                removed = _items.ToArray();
                _items.Clear();
            }
            foreach (var control in removed)
                control.Parent = null;
            _owner.IsLayoutRequired = true;
        }

        public bool Contains(Control control)
        {
            lock (_items) return _items.Contains(control);
        }

        public List<Control> Clone()
        {
            lock (_items) return new List<Control>(_items);
        }

        public IEnumerator<Control> GetEnumerator()
        {
            return ((IEnumerable<Control>)Clone()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Adopt(Control control)
        {
            control.Parent = _owner;
            _owner.IsLayoutRequired = true;
        }

        private void Release(Control control)
        {
            control.Parent = null;
            _owner.IsLayoutRequired = true;
        }
    }
}
