/*
 * Shows a short-lived call popup for a number without blocking the caller. A background thread
 * hands window creation to the call view's dispatcher, and clicking the number in the popup opens
 * the call view panel.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Threading;

using CallPopup;

using Core;

namespace CallView
{
    class InternalCallPopup
    {
        private CallViewForm callView;

        public InternalCallPopup(string[] args, CallViewForm callView, int duration = 4000)
        {
            this.callView = callView;
            Thread thread = new Thread(delegate() 
            {
                callView.Dispatcher.Invoke(() =>
                {
                    // Only args[0] is shown, so args needs at least one element; duration is
                    // passed through unchanged, in milliseconds.
                    CallPopupWindow b = new CallPopupWindow(Application.Current.FindResource("Call").ToString(), args[0], duration,"CallAgentPro", null);
                    b.EventNumberClicked += CallPopup_EventNumberClicked;
                    b.Focusable = false;
                    b.Show();
                });
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void CallPopup_EventNumberClicked(string number)
        {
            callView.PanelShowHide(true, true);
        }
    }
}
