/*
 * Saves and restores a table window's layout in a text file named after the grid or table plus
 * ".cws", one "key:value" entry per line. Numeric keys are column indices with a width, where a
 * leading "-" marks the column as hidden; w, x, y and m carry the grid width, the window position
 * and the color mode, and s and sdv carry the sort. PopulateColumnsWidthList loads the lines into
 * a list, SetColumnsWidthFromList applies them and builds the column-visibility menu, and
 * SaveTableParameters writes them back. When the grid has no sort, the save reuses the sdv entry
 * from that list, so the list must be loaded before saving if the previous sort is to be kept.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CallView.FORMS.TablesForm.V6
{
    class ParametersHelpers
    {
        public static void PopulateColumnsWidthList(DataTable dtResult, List<string> colWidths)
        {
            // A missing file leaves the list untouched; an existing file replaces its contents
            // with one raw entry per line.
            if (File.Exists(dtResult.TableName + ".cws"))
            {
                colWidths.Clear();
                using (StreamReader sr = new StreamReader(dtResult.TableName + ".cws"))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        colWidths.Add(line);
                    }
                }
            }
        }

        public static void SetColumnsWidthFromList(TableV6Form tf, DataGrid reportDataGrid, List<string> colWidths)
        {
            ContextMenu columnsVisibilityContextMenu;
            // With no saved entries, the grid keeps its defaults and the button's menu is not
            // replaced.
            if (colWidths.Count == 0) return;

            columnsVisibilityContextMenu = new ContextMenu();
            columnsVisibilityContextMenu.StaysOpen = true;
            // Visibility is applied only when the menu closes, from each item's check state; the
            // item's Tag holds the column index.
            columnsVisibilityContextMenu.Closed += (sender, e) =>
            {
                foreach (MenuItem mItem in columnsVisibilityContextMenu.Items)
                {
                    int colId = Convert.ToInt16(mItem.Tag);
                    if (!mItem.IsChecked)
                        reportDataGrid.Columns[colId].Visibility = Visibility.Collapsed;
                    else
                        reportDataGrid.Columns[colId].Visibility = Visibility.Visible;
                }
            };
            // Each entry is compared, as a string, with every column index, so "3:120" matches
            // column 3 only; keys that are not numbers match no column and fall through to the key
            // checks below.
            foreach (string ci in colWidths)
            {
                for (int i = 0; i < reportDataGrid.Columns.Count; i++)
                {
                    if (i.ToString() == ci.Split(':')[0])
                    {
                        // An entry like "3:-80" hides column 3 and sets its width to 80.
                        if (ci.Split(':')[1].ToLower().StartsWith("-"))
                        {
                            reportDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                            reportDataGrid.Columns[i].Width = new DataGridLength(Convert.ToDouble(ci.Split(':')[1].Remove(0, 1)));
                        }
                        else
                        {
                            // Writing and parsing both use the current culture; the text NaN,
                            // which is how a NaN width is saved, becomes a one-star width instead.
                            if (ci.Split(':')[1].ToLower() != "nan")
                                reportDataGrid.Columns[i].Width = new DataGridLength(Convert.ToDouble(ci.Split(':')[1]));
                            else
                                reportDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                        }

                        // Only columns with a HeaderTemplate get a menu entry, checked to match
                        // the visibility just applied.
                        if (reportDataGrid.Columns[i].HeaderTemplate != null)
                        {
                            MenuItem mi = new MenuItem();
                            mi.IsCheckable = true;
                            mi.StaysOpenOnClick = true;
                            mi.Tag = i;
                            if (reportDataGrid.Columns[i].Visibility == Visibility.Collapsed)
                                mi.IsChecked = false;
                            else
                                mi.IsChecked = true;

                            DataTemplate dt = new DataTemplate();
                            dt.VisualTree = new FrameworkElementFactory(typeof(TextBlock));
                            // The column's Header string is used as a resource key, so the label
                            // follows the active resource dictionary.
                            dt.VisualTree.SetResourceReference(TextBlock.TextProperty, reportDataGrid.Columns[i].Header.ToString());
                            mi.HeaderTemplate = dt;

                            columnsVisibilityContextMenu.Items.Add(mi);
                        }
                    }
                }
                if (ci.Split(':')[0] == "w")
                {
                    reportDataGrid.Width = Convert.ToDouble(ci.Split(':')[1]);
                    reportDataGrid.Width = double.NaN;
                }

                if (ci.Split(':')[0] == "x")
                {
                    tf.Left = Convert.ToDouble(ci.Split(':')[1]);
                }

                if (ci.Split(':')[0] == "y")
                {
                    tf.Top = Convert.ToDouble(ci.Split(':')[1]);
                }

                if (ci.Split(':')[0] == "m")//mode (Core.ColorModes)
                {
                    // The value must name a ColorModes member, or Enum.Parse throws; the color
                    // menu item with the matching Tag is then checked, and the other items are
                    // left as they are.
                    Core.CallColors.Mode = (Core.ColorModes)Enum.Parse(typeof(Core.ColorModes), ci.Split(':')[1]);

                    foreach (MenuItem mItem in tf.btnCallsColor.ContextMenu.Items)
                    {
                        if (mItem.Tag.ToString() == ci.Split(':')[1])
                        {
                            mItem.IsChecked = true;
                            break;
                        }
                    }
                }
            }
            // The menu is assigned even when no column qualified for an entry.
            tf.btnColumnsVisibility.ContextMenu = columnsVisibilityContextMenu;
        }

        public static void SaveTableParameters(TableV6Form tf, DataGrid reportDataGrid, List<string> colWidths)
        {
            // The file is named after the grid's Name, while PopulateColumnsWidthList reads it by
            // the table name, so the two must match for the settings to load back.
            using (StreamWriter sw = new StreamWriter(reportDataGrid.Name + ".cws"))
            {
                for (int i = 0; i < reportDataGrid.Columns.Count; i++)
                {
                    // A hidden column is written as, for example, "2:-75", which
                    // SetColumnsWidthFromList reads back as hidden with width 75.
                    if (reportDataGrid.Columns[i].Visibility == Visibility.Collapsed)
                        sw.WriteLine(i + ":-" + reportDataGrid.Columns[i].Width.DesiredValue);
                    else
                        sw.WriteLine(i + ":" + reportDataGrid.Columns[i].Width.DesiredValue);
                }

                sw.WriteLine("w:" + (tf.ActualWidth - 10).ToString());
                sw.WriteLine("h:" + tf.ActualHeight.ToString());

                // Only the last sort description is saved, for example "s:Ascending:Name" and
                // "sdv:Name asc".
                if (reportDataGrid.Items.SortDescriptions.Count > 0)
                {
                    sw.WriteLine("s:" + reportDataGrid.Items.SortDescriptions.Last().Direction + ":" + reportDataGrid.Items.SortDescriptions.Last().PropertyName);
                    sw.WriteLine("sdv:" + reportDataGrid.Items.SortDescriptions.Last().PropertyName + " " + (reportDataGrid.Items.SortDescriptions.Last().Direction.ToString() == "Ascending" ? "asc" : "desc"));
                }
                else
                {
                    // With no current sort, the sdv value loaded earlier is carried over, or
                    // written empty if the list has none.
                    sw.WriteLine("sdv:" + GetSortDescription(colWidths));
                }

                sw.WriteLine("x:" + tf.Left);
                sw.WriteLine("y:" + tf.Top);

                sw.WriteLine("m:" + Core.CallColors.Mode);
            }
        }

        /// <summary>
        /// Returns the value of the first sdv entry; Split keeps only the text between the first
        /// and second colons, so "sdv:a:b" yields "a".
        /// </summary>
        public static string GetSortDescription(List<string> colWidths)
        {
            foreach (string ci in colWidths)
            {
                if (ci.Split(':')[0] == "sdv")
                {
                    return ci.Split(':')[1];
                }
            }
            return string.Empty;
        }
    }
}
