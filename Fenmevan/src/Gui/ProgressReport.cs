/*
 * Holds one progress message with its percent for the SendProgress event.
 */
using System;

namespace Fenmevan.Gui
{
    public class ProgressReport
    {
        public String Message { get; set; }
        public int Progress { get; set; }

        public ProgressReport(String message,int progress)
        {
            Message = message;
            Progress = progress;
        }
    }
}
