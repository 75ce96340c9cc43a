/*
 * Builds the WPF context menus for the call-table filter buttons: one top-level item per domain
 * filter, each with a submenu of result filters chosen by call direction (incoming, outgoing or
 * lost). Clicking a result item clears the checks on its siblings and on the top-level domain
 * items, checks it and its parent, then raises FilterArgumentsReadyEvent with the two enum values
 * read from their Tags plus the owning ContextMenu. SetEvaluationMenuItems separately rebuilds the
 * items under the mark-as button from Core.Core.evaluations and wires each one to the form's click
 * handler.
 */
using Core;
using System.Windows;
using System.Windows.Controls;

namespace CallView.FORMS.TablesForm.V6
{
    internal class MenuItemHelpers
    {
        /// <summary>
        /// The button's Tag string picks the direction, so a Tag of "lostCalls" gives lost-call
        /// submenus; Tag must not be null, or ToString throws.
        /// </summary>
        public static void SetFilterOptions(Button button, TableV6Form tf)
        {
            SetTopLevelMenuItems(button, button.Tag.ToString());
        }

        public static void SetEvaluationMenuItems(TableV6Form tf)
        {
            // Without evaluations data the existing menu is left as it is.
            if (Core.Core.evaluations == null) return;

            // Walks down from the last index to 1, so each RemoveAt leaves the indices still to
            // visit in place; index 0 is never removed, so the first item stays ahead of the
            // rebuilt ones.
            var i = tf.btnMarkAsCalledBack.ContextMenu.Items.Count;
            for (var j = i - 1; j > 0; j--)
            {
                ((MenuItem)tf.btnMarkAsCalledBack.ContextMenu.Items[j]).Click -= tf.itemMarkAs_Click;
                tf.btnMarkAsCalledBack.ContextMenu.Items.RemoveAt(j);
            }

            foreach (System.Data.DataRow row in Core.Core.evaluations.Rows)
            {
                // The name column is the resource key; because this lookup sits outside the try
                // block, a name with no matching resource throws here instead of being skipped.
                string translated = Application.Current.FindResource(row["name"].ToString()).ToString();
                // Rows whose resource resolves to an empty string get no menu item.
                if (translated != string.Empty)
                {
                    // Tag keeps the raw name while Header shows the translated text.
                    MenuItem mi = new MenuItem { Tag = row["name"].ToString() };
                    // Any exception while setting up the item is swallowed, so that row gets no
                    // menu entry and the loop goes on with the next row.
                    try
                    {
                        mi.Header = translated;
                        mi.Click += tf.itemMarkAs_Click;
                        tf.btnMarkAsCalledBack.ContextMenu.Items.Add(mi);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// A direction that matches none of the three strings leaves the domain items without
        /// submenus.
        /// </summary>
        static void SetTopLevelMenuItems(Button button, string direction = "incomingCalls")
        {
            // A fresh ContextMenu on each call drops the previous items together with their Click
            // handlers.
            button.ContextMenu = new ContextMenu();

            // This covers domain filter values 0 to 2, starting at allCalls. The bound onlyPublic has to
            // change if values are added to the enum.
            for (CallDomainFilterTypes dft = CallDomainFilterTypes.allCalls; dft <= CallDomainFilterTypes.onlyPublic; dft++)
            {
                MenuItem mi = new MenuItem();
                mi.Header = Application.Current.FindResource(dft.ToString());
                mi.Tag = dft;
                // NaN height lets the item size itself to its content.
                mi.Height = double.NaN;
                mi.Padding = new System.Windows.Thickness(5, 0, 0, 0);

                if (direction == "incomingCalls")
                    SetIncLevel_1_MenuItems(mi);

                if (direction == "outgoingCalls")
                    SetOutLevel_1_MenuItems(mi);

                if (direction == "lostCalls")
                    SetLostLevel_1_MenuItems(mi);

                // allCalls starts checked as the default domain; the top-level items have no Click
                // handler, so they are only checked or unchecked through Mi_Click on a child.
                if (dft == CallDomainFilterTypes.allCalls)
                    mi.IsChecked = true;

                button.ContextMenu.Items.Add(mi);
            }
        }

        /// <summary>
        /// Every enum value from allCalls through notServed gets an item, so the range depends on
        /// the enum's order and on those values being contiguous.
        /// </summary>
        private static void SetIncLevel_1_MenuItems(MenuItem mItem)
        {
            for (CallResultFilterTypes crft = CallResultFilterTypes.allCalls; crft <= CallResultFilterTypes.notServed; crft++)
            {
                MenuItem mi = new MenuItem();
                mi.Header = Application.Current.FindResource(crft.ToString());
                mi.Tag = crft;
                mi.IsCheckable = true;
                mi.Height = double.NaN;
                mi.Padding = new System.Windows.Thickness(5, 0, 0, 0);
                mi.Click += Mi_Click;

                if (crft == CallResultFilterTypes.allCalls)
                    mi.IsChecked = true;

                mItem.Items.Add(mi);
            }
        }

        /// <summary>
        /// For outgoing calls, the submenu has allCalls followed by the range from outAnswered to
        /// outNotAnswered.
        /// </summary>
        private static void SetOutLevel_1_MenuItems(MenuItem mItem)
        {
            // allCalls lies outside the outAnswered..outNotAnswered range, so it is added on its
            // own first and starts checked.
            MenuItem mi = new MenuItem();
            mi.Header = Application.Current.FindResource(CallResultFilterTypes.allCalls.ToString());
            mi.Tag = CallResultFilterTypes.allCalls;
            mi.IsCheckable = true;
            mi.Height = double.NaN;
            mi.Padding = new System.Windows.Thickness(5, 0, 0, 0);
            mi.Click += Mi_Click;

            mi.IsChecked = true;

            mItem.Items.Add(mi);

            // Every enum value between outAnswered and outNotAnswered is included, which depends
            // on the enum's order.
            for (CallResultFilterTypes crft = CallResultFilterTypes.outAnswered; crft <= CallResultFilterTypes.outNotAnswered; crft++)
            {
                MenuItem mi_Level_2 = new MenuItem();
                mi_Level_2.Header = Application.Current.FindResource(crft.ToString());
                mi_Level_2.Tag = crft;
                mi_Level_2.IsCheckable = true;
                mi_Level_2.Height = double.NaN;
                mi_Level_2.Padding = new System.Windows.Thickness(5, 0, 0, 0);
                mi_Level_2.Click += Mi_Click;

                if (crft == CallResultFilterTypes.allCalls)
                    mi_Level_2.IsChecked = true;

                mItem.Items.Add(mi_Level_2);
            }
        }

        /// <summary>
        /// For lost calls, the submenu has allCalls followed by the range from lost to onlyMyCalls.
        /// </summary>
        private static void SetLostLevel_1_MenuItems(MenuItem mItem)
        {
            // As in the outgoing submenu, allCalls is added first and starts checked, because it
            // lies outside the lost..onlyMyCalls range.
            MenuItem mi = new MenuItem();
            mi.Header = Application.Current.FindResource(CallResultFilterTypes.allCalls.ToString());
            mi.Tag = CallResultFilterTypes.allCalls;
            mi.IsCheckable = true;
            mi.Height = double.NaN;
            mi.Padding = new System.Windows.Thickness(5, 0, 0, 0);
            mi.Click += Mi_Click;

            mi.IsChecked = true;

            mItem.Items.Add(mi);

            for (CallResultFilterTypes crft = CallResultFilterTypes.lost; crft <= CallResultFilterTypes.onlyMyCalls; crft++)
            {
                MenuItem mi_Level_2 = new MenuItem();
                mi_Level_2.Header = Application.Current.FindResource(crft.ToString());
                mi_Level_2.Tag = crft;
                mi_Level_2.IsCheckable = true;
                mi_Level_2.Height = double.NaN;
                mi_Level_2.Padding = new System.Windows.Thickness(5, 0, 0, 0);
                mi_Level_2.Click += Mi_Click;

                if (crft == CallResultFilterTypes.allCalls)
                    mi_Level_2.IsChecked = true;

                mItem.Items.Add(mi_Level_2);
            }
        }

        /// <summary>
        /// Clears checks at two levels: each item in the clicked item's submenu and, when that
        /// submenu hangs from a ContextMenu, each top-level item. A clicked item placed directly in
        /// a ContextMenu clears nothing. The foreach casts every entry to MenuItem, so both levels
        /// must hold only MenuItem entries.
        /// </summary>
        private static void UncheckItems(object sender)
        {
            MenuItem mItem = (MenuItem)sender;

            if (mItem.Parent is MenuItem)
            {
                MenuItem mi = (MenuItem)mItem.Parent;
                foreach (MenuItem mItemChild in mi.Items)
                    mItemChild.IsChecked = false;

                if (mi.Parent is ContextMenu)
                {
                    ContextMenu cm = (ContextMenu)mi.Parent;
                    foreach (MenuItem m in cm.Items)
                        m.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Example: clicking "lost" under onlyPublic clears the checks, checks lost and onlyPublic,
        /// then raises the event with (onlyPublic, lost, the button's ContextMenu).
        /// </summary>
        private static void Mi_Click(object sender, RoutedEventArgs e)
        {
            CallDomainFilterTypes domainFilter = CallDomainFilterTypes.allCalls;
            CallResultFilterTypes resultFilter = CallResultFilterTypes.allCalls;
            MenuItem mItem = (MenuItem)sender;
            // If the clicked item is not inside a submenu, the domain stays allCalls and menu
            // stays null.
            object menu = null;

            UncheckItems(sender);//this will uncheck all siblings of the checked item

            mItem.IsChecked = true;

            // The unboxing cast requires Tag to hold a CallResultFilterTypes value.
            resultFilter = (CallResultFilterTypes)mItem.Tag;

            if (mItem.Parent is MenuItem)
            {
                MenuItem mi = (MenuItem)mItem.Parent;
                mi.IsChecked = true;
                domainFilter = (CallDomainFilterTypes)mi.Tag;
                // The ContextMenu above the domain item is passed on as the third event argument.
                menu = mi.Parent;
            }

            On_FilterArgumentsReadyEvent(domainFilter, resultFilter, menu);
        }

        public static event FilterArgumentsReady FilterArgumentsReadyEvent;
        private static void On_FilterArgumentsReadyEvent(CallDomainFilterTypes domainArg, CallResultFilterTypes resultArg, object menu)
        {
            // Nothing is raised when there are no subscribers.
            if (FilterArgumentsReadyEvent != null)
            {
                FilterArgumentsReadyEvent(domainArg, resultArg, menu);
            }
        }
    }
}
