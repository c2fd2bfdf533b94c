using System;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Forms;

// no way to implement cancel button during block insertion, therefore have to make a custom progress bar
// attached to which a message filter is appended, that "unblocks" resultant keystrokes
// so cancellation by using escape and multiple simultaneous key presses are prevented
// https://forums.autodesk.com/t5/net/progress-metre-esc-and-non-modal-dialog-not-working-with-long/m-p/3521667#M26341
namespace ZendeNia
{
    /// <summary>
    /// Owns a ProgressMeter and a message filter while a long operation runs; dispose it so the
    /// filter is removed and the meter stopped.
    /// </summary>
    public class LongOperationManager : IDisposable, IMessageFilter
    {
        const int WM_KEYDOWN = 0x100;
        private ProgressMeter pm;
        public bool cancelled;
        int current;

        public LongOperationManager(string message, int limit)
        {
            Application.AddMessageFilter(this);
            pm = new ProgressMeter();
            pm.Start(message);
            pm.SetLimit(limit);
        }
        public void Dispose()
        {
            pm.Stop();
            pm.Dispose();
            Application.RemoveMessageFilter(this);
        }
        public bool Tick()
        {
            pm.MeterProgress();
            // DoEvents pumps queued messages so an Escape press reaches PreFilterMessage during
            // the loop.
            Application.DoEvents();
            if (cancelled)
                pm.Stop();
            // Returns false once Escape was seen, so the caller's loop can stop.
            return !cancelled; // go with return false to cancel normally
        }

        public void meterProgress(int percent)
        {
            // current counts the steps already metered; the meter advances one step per increment
            // until it equals percent.
            while(current != percent)
            {
                pm.MeterProgress();
                current++;
            }
        }

        public bool PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            // Intercept KEYDOWN
            if (m.Msg == WM_KEYDOWN)
            {
                // Get the KEYDOWN keycode
                Keys k = (Keys)((int)m.WParam & 0xFFFF);

                // Check for KeyDown/ESC
                // Note: the redundancy check here is in case you add more to this class later on
                if (m.Msg == WM_KEYDOWN && k == Keys.Escape)
                {
                    cancelled = true;
                }

                // Every key-down is swallowed while the filter is installed, not just Escape, so
                // keystrokes never reach AutoCAD during the operation.
                return true;
            }

            // Default: don't intercept anything
            return false;
        }
    }
}
