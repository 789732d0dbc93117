// Stand-in for Android.Widget: the text box the soft keyboard types into and the layout holding it.
using System;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = "";

        public TextView(Context context) : base(context)
        {
        }

        public ImeAction ImeOptions { get; set; }
        public InputTypes InputType { get; set; }
        public GravityFlags Gravity { get; set; }
        public int SelectionStart { get; protected set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>
        /// Setting the text puts the cursor at its start.
        /// </summary>
        public string Text
        {
            get { return _text; }
            set { Replace(0, _text.Length, value ?? "", 0); }
        }

        /// <summary>
        /// One line: the keyboard's Enter key performs the editor action instead of breaking the line.
        /// </summary>
        public void SetSingleLine()
        {
        }

        public void SetRawInputType(InputTypes type)
        {
            InputType = type;
        }

        /// <summary>
        /// What the soft keyboard's action key (Done) calls.
        /// </summary>
        public void OnEditorAction(ImeAction actionCode)
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs(actionCode));
        }

        protected void Replace(int start, int end, string text, int selection)
        {
            _text = _text.Substring(0, start) + text + _text.Substring(end);
            SelectionStart = selection;
            TextChanged?.Invoke(this, new TextChangedEventArgs());
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId)
            {
                ActionId = actionId;
            }

            public ImeAction ActionId { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context)
        {
        }

        public void SetSelection(int index)
        {
            if (index < 0 || index > Text.Length)
                throw new ArgumentOutOfRangeException(nameof(index));
            SelectionStart = index;
        }

        /// <summary>
        /// What the soft keyboard does to the text: it puts the typed text in place of the range
        /// start..end, e.g. end = start to insert and text "" to delete, with the cursor after it.
        /// </summary>
        public void Replace(int start, int end, string text)
        {
            Replace(start, end, text, start + text.Length);
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }
}
