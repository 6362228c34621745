using System;
using System.Windows.Forms;
using Microsoft.Deployment.WindowsInstaller;

namespace SelveVik.Installer.AD.Connector.CustomActions
{
    public class InstallerHelper
    {        
        /// <summary>
        /// Shows the status text as an action-start message, then resets the bar to 4 ticks and
        /// advances 1, so each status shows the bar a quarter filled.
        /// </summary>
        internal static void StatusMessage(Session session, string status)
        {
            //setup record for the Call AddProgressInfo
            Record rec = new Record(3);
            rec[1] = "callAddProgressInfo";
            rec[2] = status;
            rec[3] = "Incrementing tick [1] of [2]";

            //display tick message
            session.Message(InstallMessage.ActionStart, rec);
            // Pumps pending Windows messages so the UI can repaint before the action continues
            // blocking.
            Application.DoEvents();
            ResetProgressBar(session, 4);
            IncrementProgressBar(session, 1);
        }

        private static MessageResult ResetProgressBar(Session session, int totalTicks)
        {
            //setup Record for the Call ProgressBar
            var rec = new Record(3);
            // Progress record field 1 of 0 means reset; field 3 must be 0 for the bar to move
            // forward.
            rec[1] = 0; //reset
            rec[2] = totalTicks; //total ticks
            rec[3] = 0; //pBForward, needs to be zero

            //run ResetProgressbar message
            return session.Message(InstallMessage.Progress, rec);
        }

        private static MessageResult IncrementProgressBar(Session session, int ticks)
        {
            var rec = new Record(3);
            // Field 1 of 2 means increment the bar by field 2 ticks.
            rec[1] = 2;
            rec[2] = ticks; //the number of ticks to increment
            rec[3] = 0;

            //run ProgressbarIncrementBy message
            return session.Message(InstallMessage.Progress, rec);
        }
    }
}
