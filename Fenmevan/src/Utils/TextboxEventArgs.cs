/*
 * Carries a text box's text and selection start, plus a numeric flag that is false unless the
 * caller passes it.
 */
namespace Fenmevan.Utils
{
  public class TextboxEventArgs
  {
    public string Text { get; set; }
    public int SelectionStart { get; set; }
    public bool IsNumeric { get; set; }

    public TextboxEventArgs(string text, int selectionStart, bool isNumeric = false)
    {
      Text = text;
      SelectionStart = selectionStart;
      IsNumeric = isNumeric;
    }
  }
}
