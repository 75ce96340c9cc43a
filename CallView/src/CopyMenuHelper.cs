/*
 * Rebuilds the three copy entries of a call row's context menu from the row's calling, called and
 * connected device labels. Each entry is collapsed first and shown again only when its label holds
 * non-empty text, with a header made of the localized "copy" resource, a colon and the number part
 * extracted from that label.
 */
using System;
using System.Windows;

namespace CallView
{
    class CopyMenuHelper
    {
        public static void SetupContextMenu(CallStateVisualizator callStateVisualizator)
        {
            // Collapsing all three first keeps a label that has since been emptied from leaving a
            // stale copy entry visible from an earlier call.
            callStateVisualizator.miCopyContactCalling.Visibility = Visibility.Collapsed;
            callStateVisualizator.miCopyContactCalled.Visibility = Visibility.Collapsed;
            callStateVisualizator.miCopyContactConnected.Visibility = Visibility.Collapsed;

            // Null content and content whose text is empty both leave the entry hidden; the null
            // check must come first because ToString would throw on null.
            if (callStateVisualizator.lblCallingDev.Content != null)
            {
                if (!String.IsNullOrEmpty(callStateVisualizator.lblCallingDev.Content.ToString()))
                {
                    callStateVisualizator.miCopyContactCalling.Header = Application.Current.FindResource("copy") + ": " + InfoRow.ExtractNumberOnly(callStateVisualizator.lblCallingDev.Content.ToString());
                    callStateVisualizator.miCopyContactCalling.Visibility = Visibility.Visible;
                }
            }
            if (callStateVisualizator.lblCalledDev.Content != null)
            {
                if (!String.IsNullOrEmpty(callStateVisualizator.lblCalledDev.Content.ToString()))
                {
                    callStateVisualizator.miCopyContactCalled.Header = Application.Current.FindResource("copy") + ": " + InfoRow.ExtractNumberOnly(callStateVisualizator.lblCalledDev.Content.ToString());
                    callStateVisualizator.miCopyContactCalled.Visibility = Visibility.Visible;
                }
            }
            if (callStateVisualizator.lblConnectedDev.Content != null)
            {
                if (!String.IsNullOrEmpty(callStateVisualizator.lblConnectedDev.Content.ToString()))
                {
                    callStateVisualizator.miCopyContactConnected.Header = Application.Current.FindResource("copy") + ": " + InfoRow.ExtractNumberOnly(callStateVisualizator.lblConnectedDev.Content.ToString());
                    callStateVisualizator.miCopyContactConnected.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
