using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Core;

namespace CallView.FORMS.TablesForm.V6
{
    /// <summary>
    /// Columns and row colours of the report grid.
    /// </summary>
    public class DGW_Helpers
    {
        /// <summary>
        /// Columns kept for the code (ids, states), never shown.
        /// </summary>
        private static readonly string[] hiddenColumns = { "id", "parentcall", "moncrossid", "callid", "forwardstate", "localstate" };

        private DataGrid dataGrid;
        private TableV6Form tableForm;

        public DGW_Helpers(DataGrid dataGrid, TableV6Form tableForm)
        {
            this.dataGrid = dataGrid;
            this.tableForm = tableForm;
        }

        /// <summary>
        /// The header is the column name, which is also the resource key of its title; a column with
        /// a header template can be hidden from the columns menu.
        /// </summary>
        public void reportDataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            e.Column.Header = e.PropertyName;
            if (hiddenColumns.Contains(e.PropertyName.ToLower()))
            {
                e.Column.Visibility = Visibility.Collapsed;
                return;
            }
            DataTemplate header = new DataTemplate();
            header.VisualTree = new FrameworkElementFactory(typeof(TextBlock));
            header.VisualTree.SetResourceReference(TextBlock.TextProperty, e.PropertyName);
            e.Column.HeaderTemplate = header;
            if (e.PropertyType == typeof(DateTime))
                ((DataGridBoundColumn)e.Column).Binding.StringFormat = tableForm.timeFormat;
        }

        /// <summary>
        /// Colours a row by its call result (forwardstate, answeredstate) as CallColors.Mode says.
        /// </summary>
        public void DataGrid_OnLoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.ClearValue(Control.BackgroundProperty);
            e.Row.ClearValue(Control.ForegroundProperty);
            DataRowView rowView = e.Row.Item as DataRowView;
            if (rowView == null || CallColors.Mode == ColorModes.NONE)
                return;
            int forwardState = rowView.Row["forwardstate"] == DBNull.Value ? 0 : Convert.ToInt32(rowView.Row["forwardstate"]);
            bool answered = rowView.Row["answeredstate"] != DBNull.Value && Convert.ToBoolean(rowView.Row["answeredstate"]);
            SolidColorBrush brush = CallColors.GetColorByCallResult(forwardState, answered, dataGrid.Name);
            if (CallColors.Mode == ColorModes.BACKGROUND)
                e.Row.Background = brush;
            else
                e.Row.Foreground = brush;
        }
    }
}
