/*
 * A modal dialog for picking a start and end time. The caller constructs it with the earliest
 * record date, calls mShowDialog with the current range and position, and after it returns reads
 * cancel, mstatStart and mstatEnd. cancel stays true unless Apply accepts a range with the end not
 * before the start.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CallView;
using Xceed.Wpf.Toolkit;

namespace CallView
{
    /// <summary>
    /// Interaction logic for SetTimeRangeWindow.xaml
    /// </summary>
    public partial class SetTimeRangeWindow : Window
    {
        public DateTime mstatStart { get; private set; }
        public DateTime mstatEnd { get; private set; }
        private DateTime firstrecordDate;
        public bool cancel { get; set; }


        public SetTimeRangeWindow(bool groupWindow, DateTime firstRecordDate, string timeFormat)
        {
            this.cancel = true;
            this.firstrecordDate = firstRecordDate;
            InitializeComponent();
             this.lblLastArchDateValue.Content = firstRecordDate.ToString(timeFormat);
        }

        /// <summary>
        /// x and y are offsets from the work area's corner, and -1 in either one centres the window
        /// instead. ShowDialog blocks until the window closes.
        /// </summary>
        public void mShowDialog(DateTime statStart, DateTime statEnd, int x, int y)
        {
            mstatEnd = statEnd;
            mstatStart = statStart;

            if (x != -1 && y != -1)
            {
                System.Windows.Rect workingArea = SystemParameters.WorkArea;
                this.Left = workingArea.Left + x;
                this.Top = workingArea.Top + y;
                
            }
            else
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            dtpStart.Value = statStart;
            dtpEnd.Value = statEnd;
            this.ShowDialog();
        }

        private void butApply_Click(object sender, RoutedEventArgs e)
        {
            
            if (dtpStart.Value != null)
            {
                // A start earlier than the first record is clamped to it, e.g. 1 Jan when the
                // first record is 5 Jan gives 5 Jan.
                if (dtpStart.Value.Value >= this.firstrecordDate)
                    mstatStart = dtpStart.Value.Value;
                else mstatStart = this.firstrecordDate;
            }
      
                
            // A cleared picker leaves the value that was passed to mShowDialog.
            if (dtpEnd.Value != null)
                mstatEnd = dtpEnd.Value.Value;
            // The properties are already overwritten, so when the user then cancels they hold the
            // rejected values; callers must check cancel first.
            if (mstatEnd < mstatStart)
            {
                System.Windows.MessageBox.Show(Application.Current.FindResource("wrongDates").ToString(), Application.Current.FindResource("TIMERANGE").ToString(), MessageBoxButton.OK, MessageBoxImage.Stop);
                this.cancel = true;
            }
            else
            {
                this.cancel = false;
                this.Close();
            }

        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.cancel = true;
            this.Close();
        }


        /// <summary>
        /// Sets today from 00:00:00 to 23:59:59 and updates the properties at once, but leaves the
        /// window open and cancel unchanged.
        /// </summary>
        private void BtnToday_Click(object sender, RoutedEventArgs e)
        {
            this.dtpStart.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0,0,0);
            this.mstatStart = this.dtpStart.Value.Value;
            this.dtpEnd.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            this.mstatEnd = this.dtpEnd.Value.Value;
        }

        /// <summary>
        /// When the start passes the end, the end moves to 18:00 on the start's day. For example,
        /// an end of 9 May 17:00 with the start set to 10 May 09:00 gives an end of 10 May 18:00.
        /// </summary>
        private void DtpStart_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if ((this.dtpEnd.Value != null) && (this.dtpStart.Value != null) && (this.dtpEnd.Value.Value < this.dtpStart.Value.Value))
            {
                this.dtpEnd.Value = new DateTime(this.dtpStart.Value.Value.Year,
                this.dtpStart.Value.Value.Month,this.dtpStart.Value.Value.Day, 18, 0, 0);
            }

        }
    }
}
