/*
 * Base for modal screens whose outcome is awaited: ShowDialog shows the screen and returns a task
 * that completes the first time DialogResult is assigned.
 */
using MonoGame.Extended.Gui;
using System.Threading.Tasks;

namespace Fenmevan.Screens.Dialogs
{
    public abstract class DialogScreen : Screen
    {
        DialogResult _dialogResult;
        public DialogResult DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                SetDialogResult();
            }
        }

        public Screen ReturnScreen { get; set; }

        /// <summary>
        /// Created once per instance and completed once, so later assignments change DialogResult
        /// but not the awaited result, and a second ShowDialog returns the first result at once.
        /// </summary>
        TaskCompletionSource<DialogResult> _taskSource = new TaskCompletionSource<DialogResult>();

        public async Task<DialogResult> ShowDialog()
        {
            Show();
            return await _taskSource.Task;
        }

        private void SetDialogResult()
        {
            if (!_taskSource.Task.IsCompleted)
                _taskSource.SetResult(this.DialogResult);
        }
    }
}
