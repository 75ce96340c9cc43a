/*
 * Shows one call as a row in the call view window, with device labels, two sign images, an
 * indicator, a clock and up to three action buttons. The constructor builds the row, attaches it
 * to callView.mainPanel and starts three WinForms timers. Two of those timers blink labels
 * according to the *_inc and *_held flags, and the third advances the call clock once a second.
 * Each refresh goes through Stat_Check, which copies fields from the current CallState and picks
 * flags, sign characters and icons by CallStatus. It then calls RefreshLabels to recolour the row
 * and ButtonsVisualization to choose the button captions, while clicks go to Button_Resolver and
 * command acknowledgements come back through MonitorReply, RecordReply, NewShortConnID and
 * CommandAckReceived.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using CIDLL;
using Core;
using System.Collections.Generic;

namespace CallView
{
    /// <summary>
    /// Holds the state for one row. The blink flags set by Stat_Check are read by the timer
    /// handlers, and the brushes saved by Colors_Backup are read back by Color_Restore, so an
    /// instance serves one CallState at a time.
    /// </summary>
    public class CallStateVisualizator:InfoRow
    {

        #region CALL TIMERS

        /// <summary>
        /// Drives the fast blink for labels whose *_inc flag is set. RefreshLabels stops it and
        /// starts it again around each recolouring.
        /// </summary>
        System.Windows.Forms.Timer incoming_timer;
        /// <summary>
        /// Drives the slower blink for labels whose *_held flag is set, and for the indicator when
        /// indicator_held is set.
        /// </summary>
        System.Windows.Forms.Timer hold_timer;
        /// <summary>
        /// Ticks once a second to advance t_span and redraw lblClock. It runs from construction
        /// until Close, whatever the call status.
        /// </summary>
        System.Windows.Forms.Timer sec_timer;
        
        #endregion

        #region BACKUPING VARIABLES

        /// <summary>
        /// Text copies taken by Colors_Backup on a hold or held pass, so that Color_Restore can put
        /// the label texts back on the later retrieved pass.
        /// </summary>
        string lblCallingDevText;
        string lblCalledDevText;
        string lblConnectedDevText;
        string lblFirstSignText;
        string lblSecondSignText;
        string lblIndicatorText;
        /// <summary>
        /// Holders for the sign image sources saved by Colors_Backup; only their Source property is
        /// used here.
        /// </summary>
        Image fSignBackUp;
        Image sSignBackUp;

        #endregion

        #region DEBUG
        /// <summary>
        /// Constant switch for the colouring block in RefreshLabels; with true, that block runs on
        /// every refresh.
        /// </summary>
        const bool show = true;
        #endregion

        /// <summary>
        /// Single tooltip shared by the recall and conference paths. Each path creates a new
        /// instance before filling it, and Conference clears its content when three or fewer calls
        /// remain.
        /// </summary>
        ToolTip tt;

        #region Ops vars
                
        /// <summary>
        /// Amount added to t_span on each sec_timer tick, matching that timer's 1000 ms interval.
        /// </summary>
        TimeSpan delta = new TimeSpan(0, 0, 1);
        /// <summary>
        /// Alerting limit of two minutes. sec_timer_Tick tests it with equality, so it only fires
        /// on the tick where t_span is exactly 00:02:00.
        /// </summary>
        TimeSpan time_out = new TimeSpan(0, 2, 0);                

        #endregion


        /// <summary>
        /// Builds the row for one CallState, gives it a fresh InforowID, starts the timers and adds
        /// the row's panel to callView.mainPanel. The row is therefore on screen before the first
        /// Stat_Check call fills it.
        /// </summary>
        public CallStateVisualizator(CallState CallSt, string myext, CallViewForm callView)
        {
            
            // Stat_Check, the timers and the click handlers all read this reference; CurrCS
            // replaces it on each periodic refresh.
            CurrCallState = CallSt; //Read associated com var
            CurrCallState.InforowID = Guid.NewGuid(); //Generate infrow Uniq ID
            this.callView = callView; //Associate with callviewform
            // The row number is copied into each control's Tag so a handler can tell which row a
            // control belongs to, and it is also passed to Button_Resolver on every click.
            roomNr = CallSt.CallStateNr; //Get labels current place


            // Both fields start with the same extension. CheckMyExt and the my-call checks accept
            // a match on either one.
            MyExt = myext; //Store ext number, registred at the moment
            MyNamedExt = myext;
            
            //Find out elements current positions				
            lblCallingDev.Tag = roomNr;
            lblCalledDev.Tag = roomNr;
            lblConnectedDev.Tag = roomNr;
            lblFirstSign.Tag = roomNr;
            lblSecondSign.Tag = roomNr;
            lblIndicator.Tag = roomNr;
            btnOpenDbCard.Tag = roomNr;

            #region Init incoming & hold Timers

            // System.Windows.Forms timers raise Tick on the thread that created them, here the UI
            // thread building the row, so the handlers can change WPF controls directly.
            incoming_timer = new System.Windows.Forms.Timer();
            hold_timer = new System.Windows.Forms.Timer();

            //Incoming blink timer
            incoming_timer.Interval = 200;

            //Hold timer
            hold_timer.Interval = 600;
                        
            // The two blink handlers only read flags. Which labels blink is decided by Stat_Check
            // through the *_inc and *_held fields.
            incoming_timer.Tick += new EventHandler(IncomingTimerTick);
            hold_timer.Tick += new EventHandler(HoldTimerTick);

            // Setting Enabled to true already starts a Forms timer, so the Start calls below
            // repeat that.
            incoming_timer.Enabled = hold_timer.Enabled = true;

            incoming_timer.Start();
            hold_timer.Start();

            // Third timer for the call clock, ticking every 1000 ms so that each tick matches the
            // one-second delta.
            sec_timer = new System.Windows.Forms.Timer();
            sec_timer.Tick += new EventHandler(sec_timer_Tick);
            sec_timer.Interval = 1000;
            sec_timer.Enabled = true;
            sec_timer.Start();

            #endregion
            
            //Init call buttons
            fSignBackUp = new Image();
            // The backup holders are created once here, so Colors_Backup can assign their Source
            // without a null check.
            sSignBackUp = new Image();


            #region lblLayout Align


            // Row layout from top to bottom is dkPanel, the button strip, then a one-unit border
            // as separator. The negative left margin pulls the whole row 40 units to the left.
            globStPanel.Orientation = Orientation.Vertical;
            globStPanel.Margin = new Thickness(-40, 0, 0, 0);

            // The border has no child. It is added after the buttons and serves as the line
            // between rows.
            Border border = new Border();
            border.BorderBrush = System.Windows.Media.Brushes.SlateBlue;
            border.BorderThickness = new Thickness(1);
            border.HorizontalAlignment = HorizontalAlignment.Stretch;
            border.VerticalAlignment = VerticalAlignment.Stretch;

            #region btnStPanel

            // The button strip is 24 units high, the same step Stat_Check uses when it computes
            // yPosition.
            btnStPanel.Orientation = Orientation.Horizontal;
            btnStPanel.Height = 24;
            btnStPanel.Margin = new Thickness(5,1,0,1);
            
            btnCallAnswCancel.VerticalAlignment = VerticalAlignment.Center;

            btnRedirect.Margin = new Thickness(40, 0, 0, 0);
            btnAction.Margin = new Thickness(40, 0, 0, 0);

            // All three call buttons start hidden. ButtonsVisualization later sets their captions
            // and visibility for each call status.
            btnCallAnswCancel.Visibility = Visibility.Hidden;
            btnRedirect.Visibility = Visibility.Hidden;
            btnAction.Visibility = Visibility.Hidden;

                        
            btnRedirect.VerticalAlignment = VerticalAlignment.Center;

            // The order of Children fixes the on-screen order: answer or cancel, then redirect,
            // then action.
            btnStPanel.Children.Add(btnCallAnswCancel);
            btnStPanel.Children.Add(btnRedirect);
            btnStPanel.Children.Add(btnAction);
            
            
            btnStPanel.HorizontalAlignment = HorizontalAlignment.Left;



            #endregion

            // dkPanel is added first, so it sits above the buttons in the vertical stack.
            globStPanel.Children.Add(dkPanel);
            
            globStPanel.Children.Add(btnStPanel);
            globStPanel.Children.Add(border);
            

            // Because this happens in the constructor, creating the object places the row on
            // screen at once.
            callView.mainPanel.Children.Add(globStPanel);
                        
            #endregion

            // The three call buttons share CallBtn_Click. Button_Resolver receives the clicked
            // Button itself, so one handler is enough for all of them.
            btnOpenDbCard.Click += new RoutedEventHandler(OpenDbCard_Click);
            btnCallAnswCancel.Click += new RoutedEventHandler(CallBtn_Click);
            btnRedirect.Click += new RoutedEventHandler(CallBtn_Click);
            btnAction.Click += new RoutedEventHandler(CallBtn_Click);
            
        }

        #region Timers Handling

        /// <summary>
        /// Timer for incoming blink colors control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void IncomingTimerTick(object sender, EventArgs e)
        {
            // Each true flag flips one label's foreground on every 200 ms tick. A label with both
            // its *_inc and *_held flags set is flipped by both timers.
            if (calling_dev_inc) { Inverse_Color(lblCallingDev); }
            if (called_dev_inc ) { Inverse_Color(lblCalledDev);  }
            if (connected_dev_inc) { Inverse_Color(lblConnectedDev); };
            if (indicator_inc) { Inverse_Color(lblIndicator); };
            // For a talking call the indicator is not blinked. It is recomputed every tick, so it
            // switches between Chartreuse and Red as soon as the CheckMyExt results change.
            if (indicator_talk) {ColorForLabels(lblIndicator, false);};
                    
        }

        /// <summary>
        /// Timer for hold color blinking control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void HoldTimerTick(object sender, EventArgs e)
        {
            // Held labels alternate between gray and black every 600 ms.
            if (calling_dev_held) { Inverse_Color_Hold(lblCallingDev); }
            if (called_dev_held) { Inverse_Color_Hold(lblCalledDev); };
            if (connected_dev_held) { Inverse_Color_Hold(lblConnectedDev); };
            // The indicator uses Inverse_Color here, so a held indicator alternates red and black
            // at the slower 600 ms pace.
            if (indicator_held) { Inverse_Color(lblIndicator); };
        }

        /// <summary>
        /// Counts call's seconds,create's time span string
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void sec_timer_Tick(object sender, EventArgs e)
        {

            #region Control alerting time
            // Clock colour follows the status on each tick: red while alerting or originated, blue
            // once established. Any other status keeps the last colour.
            if (CurrCallState.CallStatus == "alerting" || CurrCallState.CallStatus == "originated")
            {
                lblClock.Foreground = new SolidColorBrush(Colors.Red);
            }
            if (CurrCallState.CallStatus == "established")
            {
                lblClock.Foreground = new SolidColorBrush(Colors.Blue);
            };
            #endregion

            // t_span grows by one second per tick, and Stat_Check sets it back to zero on an
            // established pass. For example, 00:00:59 plus delta gives 00:01:00, shown as "01:00".
            t_span += delta;
            string hours = string.Format("{0:D2}", t_span.Hours);
            string minutes = string.Format("{0:D2}", t_span.Minutes);
            string seconds = string.Format("{0:D2}", t_span.Seconds);
            
            // Hours appear only from one hour on. For example, 1 h 5 min 3 s shows as "01:05:03",
            // while 5 min 3 s shows as "05:03".
            if (t_span.Hours != 0)
            {   
                lblClock.Content = hours + ":" + minutes + ":" + seconds;
            }
            else
            {
                lblClock.Content = minutes + ":" + seconds;
                //~! autodrop by timeout
                if ((CurrCallState.CallStatus == "alerting") & t_span == time_out)
                {
                    // The check lives in the under-one-hour branch, which the two-minute limit
                    // always falls in. When an alerting call's t_span reaches exactly 00:02:00,
                    // status becomes "to_canceling" and stays so until the next Stat_Check pass
                    // overwrites it.
                    this.status = "to_canceling";
                };
            }
        }

        #endregion

        #region Current CallState Refreshment

        /// <summary>
        /// Refresh period update CurrCallState
        /// </summary>
        /// <param name="Callst"></param>
        public void CurrCS(CallState Callst)
        {
            // Only swaps the reference. Nothing is redrawn until Stat_Check runs with the new
            // state.
            CurrCallState = Callst;
        }

                              
        #endregion


        #region Buttons Handling


        /// <summary>
        /// Handles the database-card button. Like CallBtn_Click, it forwards everything to
        /// Button_Resolver and keeps no state of its own.
        /// </summary>
        private void OpenDbCard_Click(object sender, EventArgs e)
        {

            Button button = (Button)sender;

            // shortConnectionID is read at click time, so the resolver sees any value already
            // updated by NewShortConnID or CommandAckReceived.
            callView.CallViewButtonsHandler.Button_Resolver(this.roomNr,
                this.status,
                button,
                this.CurrCallState,
                this.CurrCallState.shortConnectionID);
            
        }

        /// <summary>
        /// Shared by the answer/cancel, redirect and action buttons. The cast needs sender to be a
        /// Button, which holds for the three buttons wired in the constructor.
        /// </summary>
        private void CallBtn_Click(object sender, RoutedEventArgs e)
        {
            Button button =(Button)sender;

            callView.CallViewButtonsHandler.Button_Resolver(this.roomNr,
                this.status, 
                button,
                this.CurrCallState, 
                this.CurrCallState.shortConnectionID);
        }

                        
        #endregion

        #region Refresh Fields Content

        /// <summary>
        /// Re-applies label texts and colours from the current flags. The width is passed through
        /// LocateLabels and returned unchanged.
        /// </summary>
        public int RefreshLabels(int width)
        {
            
            // The blink timers are stopped before the reset and started again at the end, which
            // also restarts their interval count from zero.
            incoming_timer.Stop();
            hold_timer.Stop();

            // Reset_Colors clears any blink colour left in the foregrounds, and the colouring
            // block below then sets each device label's foreground again.
            Reset_Colors();

            // The texts come from the fields Stat_Check filled, including the "IVR"/"VM"
            // substitutions and any "Parked in:" or queue suffix.
            lblCallingDev.Content = Calling_dev;
            lblCalledDev.Content = Called_dev;
            lblConnectedDev.Content = connected_dev;

            LocateLabels(dir_zone, width);

            #region LabelDevTxt

           
            if (show)
            {
                // The indicator is coloured first. Its colour depends on the dropped flags and
                // CheckMyExt, not on the dropped argument passed here.
                ColorForLabels(lblIndicator,false);
                
                
                ColorForLabels(lblCallingDev,calling_dev_dropped);
                ColorForLabels(lblCalledDev, called_dev_dropped);
                ColorForLabels(lblConnectedDev, connected_dev_dropped);
                // The first sign dims when either device it sits between has dropped; the second
                // sign follows the connected device only.
                ColorForLabels(lblFirstSign, (called_dev_dropped |calling_dev_dropped));
               
                ColorForLabels(lblSecondSign, connected_dev_dropped);
                // The sign images get the same dimming rule as their sign labels, through
                // ColorForImage.
                ColorForImage(fSign, (called_dev_dropped |calling_dev_dropped));
                ColorForImage(sSign, connected_dev_dropped);
            }
            #endregion

            // Restarted after colouring, so the blink handlers begin from the freshly set black or
            // dark green foregrounds.
            incoming_timer.Start();
            hold_timer.Start();


            return width;
        }

        #endregion


        #region Color Procs

        /// <summary>
        /// Sets the image to the configured transparency, or to a fixed 0.4 when the matching
        /// device has dropped.
        /// </summary>
        private void ColorForImage(Image img, bool dropped)
        {
            // settings.trnsy is the normal opacity for both images and labels, cast to double.
            img.Opacity = (double)callView.settings.trnsy;
            if (dropped) img.Opacity = 0.4;
        }


        private void ColorForLabels(Label lbl,  bool dropped)
        {

            // Reference comparison. The indicator has its own rule and ignores the dropped
            // argument.
            if (lbl == lblIndicator)
            {
                lbl.Background = System.Windows.Media.Brushes.Transparent;
                
                // Green when any device label shows my extension on a live leg of my own call (see
                // CheckMyExt), otherwise red. For example, my extension on a dropped calling leg
                // and on no other leg gives red.
                if ((CheckMyExt(lblCallingDev) && !calling_dev_dropped ) ||
                     (CheckMyExt(lblCalledDev) && !called_dev_dropped) ||
                     (CheckMyExt(lblConnectedDev) && !connected_dev_dropped))
                    lbl.Background = System.Windows.Media.Brushes.Chartreuse;
                else 
                    lbl.Background = System.Windows.Media.Brushes.Red;

            }
            else
            {
                // Normal labels start at the configured opacity. A dropped one is then forced to
                // 0.4 with black text.
                lbl.Opacity = (double)callView.settings.trnsy;
            
                // Dropped takes priority over my-extension, so my own dropped leg is shown black
                // and dimmed rather than dark green.
                if (dropped)
                {
                    lbl.Foreground = System.Windows.Media.Brushes.Black;
                    lbl.Opacity = 0.4;
                }
                else if (CheckMyExt(lbl))
                {
                    lbl.Foreground = System.Windows.Media.Brushes.DarkGreen;
                    lbl.Background = System.Windows.Media.Brushes.Transparent;
                }
                else
                {
                    lbl.Foreground = System.Windows.Media.Brushes.Black;
                    lbl.Background = System.Windows.Media.Brushes.Transparent;
                };
            }
        }

        /// <summary>
        /// Timer prc
        /// </summary>
        /// <param name="lbl"></param>
        private void Inverse_Color(Label lbl)
        {
            // Black or Green become Red, and anything else becomes Black, so successive ticks
            // alternate red and black. A DarkGreen or Transparent label turns black on the first
            // tick.
            if ((lbl.Foreground.Equals(System.Windows.Media.Brushes.Black) || lbl.Foreground.Equals(System.Windows.Media.Brushes.Green)))
                lbl.Foreground = System.Windows.Media.Brushes.Red;
            else
                lbl.Foreground = System.Windows.Media.Brushes.Black;

        }

        /// <summary>
        /// Timer prc
        /// </summary>
        /// <param name="lbl"></param>
        private void Inverse_Color_Hold(Label lbl)
        {
            // Same toggle as Inverse_Color but with Gray, giving a gray and black alternation for
            // held legs.
            if ((lbl.Foreground.Equals(System.Windows.Media.Brushes.Black)|| lbl.Foreground.Equals(System.Windows.Media.Brushes.Green)))
                lbl.Foreground = System.Windows.Media.Brushes.Gray;
                else
                    lbl.Foreground = System.Windows.Media.Brushes.Black;
        }

        /// <summary>
        /// Check what label contains = shuttle ext number
        /// </summary>
        /// <param name="lbl"></param>
        /// <returns></returns>
        private bool CheckMyExt(Label lbl)
        {
            // True only when the label text equals one of my extension strings and the call's
            // subject is also mine. A label showing my extension on someone else's call returns
            // false.
            bool res = false;

            // Content must be a string or null for these casts.
            if ( ((string)lbl.Content == MyExt || (string)lbl.Content== MyNamedExt) 
                && (MyExt == call_subj || MyNamedExt == call_subj)) res =true;
            return res;
        }

        /// <summary>
        /// Returns old_width unchanged and does not read dir_zone. Callers use its return value as
        /// their own result.
        /// </summary>
        public int LocateLabels(string dir_zone, int old_width)
        {
            return old_width;
        }

        #endregion

        #region CLOSE & Victims clearing/free

        /// <summary>
        /// Stops and disposes the three row timers, the call's AppDelayTimer when present, and
        /// DbData when set. The row's panel stays in mainPanel after this.
        /// </summary>
        public void Close()
        {

            //Stop timers
            incoming_timer.Stop();
            incoming_timer.Dispose();

            hold_timer.Stop();
            hold_timer.Dispose();

            sec_timer.Stop();
            sec_timer.Dispose();

            // AppDelayTimer belongs to the CallState, so closing the row also ends that timer.
            if (CurrCallState.AppDelayTimer != null)
            {
                CurrCallState.AppDelayTimer.Stop();
                CurrCallState.AppDelayTimer.Dispose();
            }

            if (DbData != null) DbData.Dispose();
        }

        #endregion


        #region Check Status
        /// <summary>
        /// Main refresh entry. With redraw it only recomputes the position; otherwise it rebuilds
        /// every display field from CurrCallState. Every path returns width unchanged.
        /// </summary>
        public int Stat_Check(int yPos, int width, bool redraw = false)
        {


            // Rows are stacked 24 units apart with a 5-unit offset. For example, yPos 3 gives 3 *
            // 24 + 5 = 77.
            yPosition = ((yPos) * 24) + 5;

            // A redraw pass skips status handling entirely and leaves flags, texts and buttons as
            // they are.
            if (redraw)
            {
                return LocateLabels("any",width);
            }
            else
            {

                // On an "update" pass the flags and device texts from the previous pass are kept,
                // so blinking and dimming continue. Any other pass starts from cleared flags.
                if (CurrCallState.callUpdateState != "update")
                    FlagsReset();

                //PARAMS:
                dir_zone = CurrCallState.dir_zone;
                // call_subj starts as the server's value. The status cases below may replace it,
                // and the final value is written back to CurrCallState.
                call_subj = CurrCallState.call_subj;
                Calling_dev = CurrCallState.calling_dev;
                // A calling number starting with "1 85" is shown as "IVR". The null check keeps
                // StartsWith from being called on null.
                if (Calling_dev != null && Calling_dev.StartsWith("1 85")) Calling_dev = "IVR";
                Called_dev = CurrCallState.called_dev;
                if (Called_dev != null && Called_dev.StartsWith("1 85")) Called_dev = "IVR";
                // The called and alerting devices also map callView.vmDN to "VM"; the calling
                // device gets only the "IVR" rule.
                if (Called_dev != null && Called_dev == callView.vmDN) Called_dev = "VM";
                alerting_dev = CurrCallState.alerting_dev;
                if (alerting_dev != null && alerting_dev.StartsWith("1 85")) alerting_dev = "IVR";
                if (alerting_dev != null && alerting_dev == callView.vmDN) alerting_dev = "VM";

                // Compared with Called_dev in the forward cases to choose between the
                // single-forward and the multi-forward icon.
                lastRedirDev = CurrCallState.LastRedirDev;

                CallsInFront = CurrCallState.calls_in_front;
                local_state = CurrCallState.local_state;
                ParkCell = CurrCallState.ParkCell;

                //placeholders foe variables avoiding brook in "connected" variable
                V_connected_dev = CurrCallState.answ_ext;
                // The V_ copies carry the answering and alerting devices with the same "IVR"/"VM"
                // mapping. Each case then chooses whether connected_dev takes one of them.
                if (V_connected_dev != null && V_connected_dev.StartsWith("1 85")) V_connected_dev = "IVR";
                if (V_connected_dev != null && V_connected_dev == callView.vmDN) V_connected_dev = "VM";
                V_alerting_dev = CurrCallState.alerting_dev;
                if (V_alerting_dev != null && V_alerting_dev.StartsWith("1 85")) V_alerting_dev = "IVR";
                if (V_alerting_dev != null && V_alerting_dev == callView.vmDN) V_alerting_dev = "VM";
                // A mobile-device number other than -1 is appended to the connected text. For
                // example, answering device 205 with device 2 becomes "205[M2]"; the buttons are
                // then left untouched further down.
                if (CurrCallState.UsedContainerMobileDeviceNr != -1)
                {
                    V_connected_dev += "["+"M" + CurrCallState.UsedContainerMobileDeviceNr+"]";
                }


                // Conference data is copied for Conference and ConfHeld, which read CallsInConf
                // and CurrCallState.ConfParties.
                conf_joining_dev = CurrCallState.conf_joining_dev;
                conf_leaving_dev = CurrCallState.conf_leaving_dev;
                CallsInConf = CurrCallState.calls_in_conf;
                ConfParties = CurrCallState.ConfParties;

                // status also feeds ButtonsVisualization and the click handlers, which keep seeing
                // this value until the next pass.
                status = CurrCallState.CallStatus;
                // Cleared on every non-redraw pass. Only the established and retrieved cases set
                // it back to true, and only for my own call.
                CurrCallState.connectionActive = false;

                RefreshCallsInFront(CallsInFront, CurrCallState);


                #region Check States
                // Each case sets which labels blink, are held or are dimmed, which device goes in
                // connected_dev, and the sign characters and images. RefreshLabels and
                // ButtonsVisualization read those results afterwards.
                switch (status)
                {
                    case "alerting":
                        // An update pass for an alerting call changes nothing here, so the
                        // previous alerting look stays.
                        if (CurrCallState.callUpdateState == "update")
                        {
                            break;
                        }
                        // For a plain incoming alert the called device becomes the call's subject,
                        // which decides whether the call counts as mine.
                        call_subj = Called_dev;
                        first_sign = '4'.ToString();

                        // Images use relative pack URIs into this assembly's Resources folder.
                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        // If the alerting device differs from the called one, it is shown as a
                        // ringing second leg in connected_dev. Otherwise the called label and the
                        // indicator blink.
                        if ((V_alerting_dev != null) && (V_alerting_dev != Called_dev))
                        {
                            connected_dev = V_alerting_dev;
                            connected_dev_inc = true;

                            second_sign = '4'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }
                        else
                        {
                            second_sign = "";
                            called_dev_inc = true;
                            indicator_inc = true;



                            // For a called value of "REJECTED" or "IGNORED", the three add-contact
                            // menu headers are rebuilt from the localized "addNumber" and
                            // "toCallCenterContacts" resources.
                            if (Called_dev == "REJECTED" || Called_dev == "IGNORED")
                            {
                                miAddContactCalling.Header =  System.Windows.Application.Current.FindResource("addNumber")+ ": " + Calling_dev + " " + System.Windows.Application.Current.FindResource("toCallCenterContacts");
                                miAddContactCalled.Header =   System.Windows.Application.Current.FindResource("addNumber") + ": " + Called_dev + " " + System.Windows.Application.Current.FindResource("toCallCenterContacts");
                                miAddContactConnected.Header = System.Windows.Application.Current.FindResource("addNumber") + ": " + connected_dev + " " + System.Windows.Application.Current.FindResource("toCallCenterContacts");

                                // The Tags hold the bare device text, separate from the localized
                                // header text.
                                miAddContactCalling.Tag = Calling_dev;
                                miAddContactCalled.Tag = Called_dev;
                                miAddContactConnected.Tag = connected_dev;
                            }
                        }

                        break;

                    // Recall alert: the side the recall rings on blinks and another side is shown
                    // held. The three checks are independent, so more than one can apply on one
                    // pass.
                    case "alerting_recall":
                        tt = new ToolTip();
                        tt.Content = "Recall";
                        // Compared with the raw CurrCallState.alerting_dev, before any "IVR"/"VM"
                        // mapping.
                        if (CurrCallState.alerting_dev == calling_dev_DN)
                        {
                            calling_dev_inc = true;
                            first_sign = '3'.ToString();
                            fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-recall-rigth-icon.png", UriKind.Relative));
                            fSign.Margin = new Thickness(8, 0, 8, 0);
                            fSign.ToolTip = tt;
                            fSign.IsHitTestVisible = true;
                            called_dev_held = true;
                        }

                        if (CurrCallState.alerting_dev == called_devDN)
                        {
                            called_dev_inc = true;
                            first_sign = '4'.ToString();
                            fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-recall-left-icon.png", UriKind.Relative));
                            fSign.Margin = new Thickness(8, 0, 8, 0);
                            fSign.ToolTip = tt;
                            fSign.IsHitTestVisible = true;
                            calling_dev_held = true;
                        }

                        // Recall ringing on the connected device: that leg blinks, the calling
                        // side is held and the called side is dimmed.
                        if (CurrCallState.alerting_dev == v_connected_DN)
                        {
                            connected_dev = V_connected_dev;
                            connected_dev_inc = true;
                            first_sign = '4'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-recall-left-icon.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                            sSign.ToolTip = tt;
                            sSign.IsHitTestVisible = true;
                            calling_dev_held = true;
                            called_dev_dropped = true;
                        }

                        break;
                    // Extension recall: the called leg is dimmed, the connected leg blinks and the
                    // calling leg is held. No sign images are set in this case, so the previous
                    // ones stay.
                    case "recall_ext":
                        call_subj = Called_dev;
                        called_dev_dropped = true;
                        connected_dev = V_connected_dev;
                        connected_dev_inc = true;
                        first_sign = '4'.ToString();
                        second_sign = '4'.ToString();
                        second_sign_dropped = true;
                        calling_dev_held = true;
                        break;

                    // Forwarded alert: the alerting device becomes both subject and connected
                    // device. The called leg dims while the new leg and the indicator blink.
                    case "alerting_fwd":
                        call_subj = V_alerting_dev;
                        connected_dev = V_alerting_dev;

                        first_sign = '4'.ToString();

                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        // When the last redirecting device is the called one, or is "notRequired",
                        // the forward icon is used; any other redirecting device gives the
                        // multi-forward icon.
                        if (lastRedirDev == Called_dev || lastRedirDev == "notRequired")
                        {
                            second_sign = '8'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-forward-icon.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }
                        else
                        {
                            second_sign = ':'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-multiforward-icon.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }


                        // Same flag set as the other forward-like cases: dim the called leg, blink
                        // the connected leg and the indicator.
                        called_dev_dropped = true;
                        connected_dev_inc = true;
                        indicator_inc = true;
                        break;

                    // Same display as "alerting_fwd"; the two statuses differ only in
                    // ButtonsVisualization.
                    case "alerting_fwd_na":
                        call_subj = V_alerting_dev;
                        connected_dev = V_alerting_dev;

                        first_sign = '4'.ToString();

                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        if (lastRedirDev == Called_dev || lastRedirDev == "notRequired")
                        {
                            second_sign = '8'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-forward-icon.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }
                        else
                        {
                            second_sign = ':'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-multiforward-icon.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }


                        called_dev_dropped = true;
                        connected_dev_inc = true;
                        indicator_inc = true;
                        break;


                    // Failed forward: the connected leg shows the answering device and is dimmed,
                    // while the called leg and the indicator keep blinking.
                    case "alerting_fwd_failed":
                        call_subj = V_alerting_dev;
                        connected_dev = V_connected_dev;

                        first_sign = '4'.ToString();

                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);


                        // A failed forward always uses this sign character with the forward-failed
                        // icon, with no lastRedirDev check.
                        second_sign = ':'.ToString();

                        sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-forward-failed-icon.png", UriKind.Relative));
                        sSign.Margin = new Thickness(8, 0, 8, 0);



                        called_dev_inc = true;
                        connected_dev_dropped = true;
                        indicator_inc = true;
                        break;
                    // Like the forward cases, except that cliRouted selects the VIP forward icon
                    // for both single and multiple forwarding.
                    case "redirected":
                        call_subj = V_alerting_dev;
                        connected_dev = V_alerting_dev;

                        first_sign = '4'.ToString();
                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        if (lastRedirDev == Called_dev || lastRedirDev == "notRequired")
                        {
                            second_sign = '8'.ToString();
                            if (CurrCallState.cliRouted)
                            {
                                sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-forward-vip-icon.png", UriKind.Relative));
                            }
                            else
                            {
                                sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-forward-icon.png", UriKind.Relative));
                            }
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }
                        else
                        {
                            second_sign = ':'.ToString();
                            if (CurrCallState.cliRouted)
                            {
                                sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-forward-vip-icon.png", UriKind.Relative));
                            }
                            else
                            {
                                sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-multiforward-icon.png", UriKind.Relative));
                            }
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }

                        called_dev_dropped = true;
                        connected_dev_inc = true;
                        indicator_inc = true;
                        // connected_dev was already set to V_alerting_dev at the top of this case;
                        // this assigns the same value again.
                        connected_dev = V_alerting_dev;
                        break;
                    // "overflowNQ", "overflow" and "divertedBackToGroup" render exactly like
                    // "alerting_fwd".
                    case "overflowNQ":
                        call_subj = V_alerting_dev;
                        connected_dev = V_alerting_dev;

                        first_sign = '4'.ToString();

                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);


                        if (lastRedirDev == Called_dev || lastRedirDev == "notRequired")
                        {
                            second_sign = '8'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-forward-icon.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }
                        else
                        {
                            second_sign = ':'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-multiforward-icon.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }

                        called_dev_dropped = true;
                        connected_dev_inc = true;
                        indicator_inc = true;
                        break;

                    case "overflow":
                        call_subj = V_alerting_dev;
                        connected_dev = V_alerting_dev;

                        first_sign = '4'.ToString();

                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        if (lastRedirDev == Called_dev || lastRedirDev == "notRequired")
                        {
                            second_sign = '8'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-forward-icon.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }
                        else
                        {
                            second_sign = ':'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-multiforward-icon.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }



                        called_dev_dropped = true;
                        connected_dev_inc = true;
                        indicator_inc = true;
                        break;

                    case "divertedBackToGroup":
                        call_subj = V_alerting_dev;
                        connected_dev = V_alerting_dev;

                        first_sign = '4'.ToString();
                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        if (lastRedirDev == Called_dev || lastRedirDev == "notRequired")
                        {
                            second_sign = '8'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-forward-icon.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }
                        else
                        {
                            second_sign = ':'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-multiforward-icon.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }

                        called_dev_dropped = true;
                        connected_dev_inc = true;
                        indicator_inc = true;
                        break;

                    // Outgoing call being set up: the calling device is the subject, and the
                    // indicator is recomputed on each tick.
                    case "originated":
                        call_subj = Calling_dev;
                        indicator_talk = true;
                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-outgoing-icon.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        first_sign = '4'.ToString();

                        break;

                    // Forwarded outgoing call. call_subj is not changed here, so it keeps the
                    // value copied from the call state.
                    case "originated_fwd":
                        connected_dev = V_alerting_dev;
                        first_sign = '4'.ToString();
                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-outgoing-icon.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        if (lastRedirDev == Called_dev || lastRedirDev == "notRequired")
                        {
                            second_sign = '8'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-forward-icon.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }
                        else
                        {
                            second_sign = ':'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-multiforward-icon.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                        }

                        called_dev_dropped = true;
                        connected_dev_inc = true;
                        indicator_talk = true;
                        break;

                    // Colours, texts and sign sources are saved before this case changes anything.
                    // They therefore hold the look from before the hold, which the "retrieved"
                    // case puts back.
                    case "held":
                        //сохранение цветов совершается вне зависимости от местоположения элементов
                        //поэтому локально возвращаем параметры цвета
                        Colors_Backup();

                        // A held conference is handed to ConfHeld, which only sets the connected
                        // text and dims the conferencing side.
                        if (local_state == "conferenced")
                        {
                            ConfHeld();
                            break;
                        }

                        // Uses the non-short-circuit |. It is true when the connected device is
                        // the called one or there is none; only otherwise is a separate connected
                        // leg drawn.
                        bool connectedIsCalled = (Called_dev == V_connected_dev) | (V_connected_dev == null);
                        if (!connectedIsCalled)
                        {
                            connected_dev = V_connected_dev;
                            called_dev_dropped = true;

                            // dir_zone.Remove(5) keeps the first five characters; for example,
                            // "INC_L..." gives "INC_L". dir_zone must be at least five characters
                            // long here, or Remove throws.
                            if (dir_zone.Remove(5).StartsWith("OUT"))
                            {
                                second_sign = 'W'.ToString();
                                sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-left-icon1.png", UriKind.Relative));
                                sSign.Margin = new Thickness(8, 0, 8, 0);
                                calling_dev_held = true;
                            }
                            // Incoming directions put the hold sign on the connected side and
                            // blink that leg as held; outgoing directions hold the calling side.
                            if (dir_zone.Remove(5) == "INC_P")
                            {
                                second_sign = 'X'.ToString();
                                sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-rigth-icon1.png", UriKind.Relative));
                                sSign.Margin = new Thickness(8, 0, 8, 0);
                                connected_dev_held = true;
                            }
                            if (dir_zone.Remove(5) == "INC_L")
                            {
                                second_sign = 'X'.ToString();
                                sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-rigth-icon1.png", UriKind.Relative));
                                sSign.Margin = new Thickness(8, 0, 8, 0);
                                connected_dev_held = true;
                            }
                        }
                        else if (connectedIsCalled)
                        {
                            // With no separate connected leg, only the first sign is used: "INC_L"
                            // holds the called side and "OUT_L" the calling side. Other directions
                            // set no hold sign.
                            if (dir_zone.Remove(5) == "INC_L")
                            {
                                first_sign = 'X'.ToString();
                                fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-rigth-icon1.png", UriKind.Relative));
                                fSign.Margin = new Thickness(8, 0, 8, 0);
                                called_dev_held = true;
                            }

                            if (dir_zone.Remove(5) == "OUT_L")
                            {
                                first_sign = 'W'.ToString();
                                fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-left-icon1.png", UriKind.Relative));
                                fSign.Margin = new Thickness(8, 0, 8, 0);
                                calling_dev_held = true;
                            }
                        }
                        break;

                    case "hold":
                        //сохранение цветов совершается вне зависимости от местоположения элементов
                        //поэтому локально возвращаем параметры цвета
                        Colors_Backup();

                        if (local_state == "conferenced")
                        {
                            ConfHeld();
                            break;
                        }

                        // The bool becomes 1 or 0 for the inner switch. It is 1 when the connected
                        // device matches the called or calling device or is null, so only two
                        // parties are shown.
                        switch (((Called_dev == V_connected_dev) | (Calling_dev == V_connected_dev)) | (V_connected_dev == null) ? 1 : 0)
                        {
                            // Two-party hold: incoming directions hold the calling side, outgoing
                            // ones the called side, both on the first sign.
                            case 1:
                                if (dir_zone.Remove(5).StartsWith("INC"))
                                {
                                    first_sign = 'W'.ToString();
                                    fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-left-icon1.png", UriKind.Relative));
                                    fSign.Margin = new Thickness(8, 0, 8, 0);
                                    calling_dev_held = true;
                                }
                                if (dir_zone.Remove(5).StartsWith("OUT"))
                                {
                                    first_sign = 'X'.ToString();
                                    fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-rigth-icon1.png", UriKind.Relative));
                                    fSign.Margin = new Thickness(8, 0, 8, 0);
                                    called_dev_held = true;
                                }

                                break;

                            // Three-party hold: the connected leg is shown and the sign goes in
                            // the second position.
                            case 0:
                                connected_dev = V_connected_dev;

                                // local_state is set to "talk" before the checks below, so each
                                // !(local_state == "unconferenced") evaluates to true and the
                                // dimmed flag is set.
                                local_state = "talk";

                                if (dir_zone.Remove(5) == "INC_L")
                                {//until unhold - will be talk box			
                                    called_dev_dropped = !(local_state == "unconferenced");
                                    second_sign = 'W'.ToString();
                                    sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-left-icon1.png", UriKind.Relative));
                                    sSign.Margin = new Thickness(8, 0, 8, 0);
                                    calling_dev_held = true;
                                }
                                // This test is not chained to the "INC_L" one, but the
                                // five-character prefix can equal only one of the compared values,
                                // so at most one branch runs.
                                if (dir_zone.Remove(5) == "INC_P")
                                {//until unhold - will be talk box			
                                    called_dev_dropped = !(local_state == "unconferenced");
                                    second_sign = 'W'.ToString();
                                    sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-left-icon1.png", UriKind.Relative));
                                    sSign.Margin = new Thickness(8, 0, 8, 0);
                                    calling_dev_held = true;
                                }
                                else if (dir_zone.Remove(5) == "OUT_L")
                                {
                                    called_dev_dropped = !(local_state == "unconferenced");
                                    second_sign = 'X'.ToString();
                                    sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-rigth-icon1.png", UriKind.Relative));
                                    sSign.Margin = new Thickness(8, 0, 8, 0);
                                    connected_dev_held = true;
                                }
                                else if (dir_zone.Remove(5) == "OUT_P")
                                {
                                    // For "OUT_P" the calling side is dimmed and the called side
                                    // is held, the mirror of the other branches.
                                    calling_dev_dropped = !(local_state == "unconferenced");
                                    second_sign = 'W'.ToString();
                                    sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-left-icon1.png", UriKind.Relative));
                                    sSign.Margin = new Thickness(8, 0, 8, 0);
                                    called_dev_held = true;
                                }

                                break;
                        }
                        break;

                    // After leaving a conference, whichever of calling or called equals the
                    // conferencing device gets the talk sign, and the connected leg is held.
                    case "unconferenced":
                        connected_dev = V_connected_dev;
                        if (Calling_dev == CurrCallState.conferencingDev)
                        {
                            first_sign = 'Е'.ToString();
                            fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                            fSign.Margin = new Thickness(8, 0, 8, 0);

                            second_sign = 'X'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-rigth-icon1.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                            connected_dev_held = true;
                        };
                        if (Called_dev == CurrCallState.conferencingDev)
                        {
                            first_sign = 'Е'.ToString();
                            fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                            fSign.Margin = new Thickness(8, 0, 8, 0);

                            second_sign = 'X'.ToString();
                            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-rigth-icon1.png", UriKind.Relative));
                            sSign.Margin = new Thickness(8, 0, 8, 0);
                            connected_dev_held = true;
                        };
                        // connected_blinking lives on the call state, so it persists between
                        // passes. UnconfHeld and UnconfRetrieved read and flip it.
                        CurrCallState.connected_blinking = true;
                        break;

                    // Retrieve: my call becomes active again, and the look saved on hold is
                    // restored instead of being recomputed.
                    case "retrieved":
                        if (call_subj == MyExt || call_subj == MyNamedExt) CurrCallState.connectionActive = true;

                        Color_Restore();

                        LocateLabels("", width);
                        // This flag makes the end of Stat_Check skip RefreshLabels once; it is
                        // cleared right after.
                        retrieved = true;
                        break;

                    // Parked call: the called label reads "Parked in: " plus the park cell, so
                    // cell 3 gives "Parked in: 3". No first sign character is shown.
                    case "parked":
                        Called_dev = "Parked in: " + ParkCell;
                        first_sign = String.Empty;
                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-parked-icon.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        indicator_talk = true;
                        calling_dev_held = true;
                        break;


                    // Same display as "parked".
                    case "parker":
                        Called_dev = "Parked in: " + ParkCell;
                        first_sign = String.Empty;
                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-parked-icon.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        indicator_talk = true;
                        calling_dev_held = true;
                        break;


                    /**
                     * Blind transfer constructions MUST be only here, after all 
                     */
                    case "A_to_ext_blind_transferred":

                        // Blind transfer from A to an extension: the first sign uses the hold-left
                        // icon for the held caller and the second sign the incoming icon for the
                        // ringing target.
                        connected_dev = V_alerting_dev;
                        first_sign = '4'.ToString();

                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-left-icon1.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        second_sign = '4'.ToString();
                        sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        sSign.Margin = new Thickness(8, 0, 8, 0);


                        connected_dev_inc = true;
                        calling_dev_held = true;

                        break;


                    // Completed screened transfer: the called leg dims and the second sign shows
                    // the talk icon. call_subj keeps the server value.
                    case "A_to_ext_screened_transferred":
                        connected_dev = V_connected_dev;
                        called_dev_dropped = true;
                        first_sign = '4'.ToString();

                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);


                        second_sign = 'Е'.ToString();
                        sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                        sSign.Margin = new Thickness(8, 0, 8, 0);

                        indicator_talk = true;
                        break;


                    // Blind transfer to C: the ringing device becomes both subject and connected
                    // device. The calling side is held while the new leg and the indicator blink.
                    case "ext_to_C_blind_transferred":
                        call_subj = V_alerting_dev;
                        connected_dev = V_alerting_dev;

                        first_sign = '4'.ToString();

                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        second_sign = '4'.ToString();
                        sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        sSign.Margin = new Thickness(8, 0, 8, 0);


                        calling_dev_held = true;
                        connected_dev_inc = true;
                        indicator_inc = true;
                        break;


                    // Screened transfer to C: the answering device becomes both subject and
                    // connected device, and the called leg dims.
                    case "ext_to_C_screened_transferred":
                        call_subj = V_connected_dev;
                        connected_dev = V_connected_dev;
                        called_dev_dropped = true;
                        first_sign = '4'.ToString();

                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        second_sign = 'Е'.ToString();
                        sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                        sSign.Margin = new Thickness(8, 0, 8, 0);


                        indicator_talk = true;
                        break;


                    // In this and the three following transfer cases, the dimmed side depends on
                    // direction: "OUT_P" dims the calling side, and any other direction dims the
                    // called side.
                    case "co_to_ext_blind_transferred":
                        call_subj = V_alerting_dev;
                        connected_dev = V_alerting_dev;

                        if (dir_zone.Remove(5) == "OUT_P") calling_dev_dropped = true;
                        else called_dev_dropped = true;

                        first_sign = '4'.ToString();

                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        second_sign = '4'.ToString();
                        sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        sSign.Margin = new Thickness(8, 0, 8, 0);

                        connected_dev_inc = true;
                        indicator_inc = true;
                        break;


                    // Screened form of the previous case: the answering device is shown connected,
                    // and the second sign shows talk instead of ringing.
                    case "co_to_ext_screened_transferred":
                        connected_dev = V_connected_dev;
                        call_subj = V_connected_dev;

                        if (dir_zone.Remove(5) == "OUT_P") calling_dev_dropped = true;
                        else called_dev_dropped = true;

                        first_sign = '4'.ToString();

                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        second_sign = 'Е'.ToString();
                        sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                        sSign.Margin = new Thickness(8, 0, 8, 0);

                        indicator_talk = true;
                        break;


                    // Unlike co_to_ext, this blind transfer uses the answering device rather than
                    // the alerting one for both subject and connected leg.
                    case "ext_to_co_blind_transferred":
                        call_subj = V_connected_dev;
                        connected_dev = V_connected_dev;

                        if (dir_zone.Remove(5) == "OUT_P") calling_dev_dropped = true;
                        else called_dev_dropped = true;

                        first_sign = '4'.ToString();

                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        second_sign = '4'.ToString();
                        sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        sSign.Margin = new Thickness(8, 0, 8, 0);

                        connected_dev_inc = true;
                        indicator_inc = true;
                        break;


                    // Same display as "co_to_ext_screened_transferred".
                    case "ext_to_co_screened_transferred":
                        connected_dev = V_connected_dev;
                        call_subj = V_connected_dev;

                        if (dir_zone.Remove(5) == "OUT_P") calling_dev_dropped = true;
                        else called_dev_dropped = true;

                        first_sign = '4'.ToString();

                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                        fSign.Margin = new Thickness(8, 0, 8, 0);

                        second_sign = 'Е'.ToString();
                        sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                        sSign.Margin = new Thickness(8, 0, 8, 0);


                        indicator_talk = true;
                        break;


                    // The conference redraw is skipped when the call state marks the intruder as
                    // "systemIntruding"; nothing else is set in this case then.
                    case "conferenced":
                        if (CurrCallState.Intruder != "systemIntruding")
                        {
                            Conference();
                        }
                        break;

                    case "conf_minus":
                        if (CurrCallState.Intruder != "systemIntruding")
                        {
                            Conference();
                        }
                        break;

                    // Queued: a "parkcell" or "parked" local state gets the parked look, and
                    // otherwise only incoming directions get a display.
                    case "queued":
                        if (local_state == "parkcell")
                        {
                            Called_dev = "Parked in: " + ParkCell;
                            first_sign = String.Empty;

                            fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-parked-icon.png", UriKind.Relative));
                            fSign.Margin = new Thickness(8, 0, 8, 0);

                            sSign.Source = null;
                            indicator_talk = true;
                            calling_dev_held = true;
                        }
                        else if (local_state == "parked")
                        {
                            Called_dev = "Parked in: " + ParkCell;
                            first_sign = String.Empty;

                            fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-parked-icon.png", UriKind.Relative));
                            fSign.Margin = new Thickness(8, 0, 8, 0);

                            sSign.Source = null;
                            indicator_talk = true;
                            calling_dev_held = true;
                        }
                        else
                        {
                            // Remove(4) keeps four characters, so "INC_L" and "INC_P" both match
                            // "INC_". Queued outgoing calls set nothing here.
                            switch (dir_zone.Remove(4))
                            {
                                case "INC_":
                                    first_sign = '4'.ToString();

                                    fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                                    fSign.Margin = new Thickness(8, 0, 8, 0);

                                    second_sign = '4'.ToString();

                                    sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-incoming-icon-left.png", UriKind.Relative));
                                    sSign.Margin = new Thickness(8, 0, 8, 0);

                                    connected_dev = V_alerting_dev;
                                    connected_dev_inc = true;
                                    // With a known count of calls in front, the called label gets
                                    // the count as a suffix, so "601" and "2" give "601:2". The
                                    // queue icon then replaces the two ringing signs.
                                    if (!String.IsNullOrEmpty(CallsInFront))
                                    {
                                        Called_dev = Called_dev + ":" + CallsInFront;

                                        first_sign = '>'.ToString();
                                        fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-queue-icon.png", UriKind.Relative));
                                        fSign.Margin = new Thickness(8, 0, 8, 0);

                                        second_sign = null;

                                        sSign.Source = null;
                                    };
                                    indicator_talk = true;
                                    calling_dev_held = true;
                                    break;

                                default:
                                    break;
                            }
                        }
                        break;

                    // Talking. Each direction decides whether the answering device is drawn as a
                    // separate leg. Afterwards the group check, my-call activity, the
                    // database-card button, the menus and the clock are updated.
                    case "established":
                        switch (dir_zone.Remove(5))
                        {
                            case "OUT_L":
                                // Precedence gives (connected equals called AND not pickup) OR
                                // (connected is null). True means a direct two-party talk with one
                                // talk sign; false draws the answering device as a third leg and
                                // dims the called one.
                                if ((V_connected_dev == Called_dev) & (local_state != "callPickupEstablished") | (V_connected_dev == null))
                                {
                                    first_sign = 'Е'.ToString();

                                    fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                                    fSign.Margin = new Thickness(8, 0, 8, 0);

                                    second_sign = null;

                                    sSign.Source = null;

                                    indicator_talk = true;
                                }
                                else
                                {
                                    connected_dev = V_connected_dev;
                                    called_dev_dropped = true;
                                    second_sign = 'Е'.ToString();

                                    sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                                    sSign.Margin = new Thickness(8, 0, 8, 0);

                                    indicator_talk = true;
                                }
                                break;

                            case "OUT_P":
                                if ((V_connected_dev == Called_dev) & (local_state != "callPickupEstablished") | (V_connected_dev == null))
                                {
                                    first_sign = 'Е'.ToString();

                                    fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                                    fSign.Margin = new Thickness(8, 0, 8, 0);

                                    second_sign = null;

                                    sSign.Source = null;

                                    indicator_talk = true;
                                }
                                else
                                {
                                    connected_dev = V_connected_dev;
                                    // For "OUT_P" the dimmed side depends on local_state.
                                    // Forwarding, overflow, redirected or no answering device dim
                                    // the called leg, and anything else dims the calling leg;
                                    // local_state must be non-null for StartsWith.
                                    if (local_state == "forward_imm" || local_state == "forward_na" || local_state.StartsWith("overflow") || V_connected_dev == null)
                                        called_dev_dropped = true;
                                    else if (local_state == "redirected")
                                        called_dev_dropped = true;
                                    else
                                        calling_dev_dropped = true;
                                    second_sign = 'Е'.ToString();

                                    sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                                    sSign.Margin = new Thickness(8, 0, 8, 0);

                                    indicator_talk = true;
                                }

                                break;

                            // Incoming directions also set call_subj: the called device for a
                            // direct talk, or the answering device when a third leg is shown.
                            case "INC_L":
                                if ((V_connected_dev == Called_dev) & (local_state != "callPickupEstablished") | (V_connected_dev == null))
                                {
                                    first_sign = 'Е'.ToString();
                                    fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                                    fSign.Margin = new Thickness(8, 0, 8, 0);
                                    second_sign = null;
                                    sSign.Source = null;
                                    indicator_talk = true;
                                    call_subj = Called_dev;
                                }
                                else
                                {
                                    connected_dev = V_connected_dev;
                                    called_dev_dropped = true;
                                    second_sign = 'Е'.ToString();
                                    sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                                    sSign.Margin = new Thickness(8, 0, 8, 0);


                                    indicator_talk = true;
                                    call_subj = V_connected_dev;
                                }
                                break;
                            case "INC_P":
                                if ((V_connected_dev == Called_dev) &
                                (local_state != "callPickupEstablished") |
                                (V_connected_dev == null))
                                {
                                    first_sign = 'Е'.ToString();

                                    fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                                    fSign.Margin = new Thickness(8, 0, 8, 0);

                                    indicator_talk = true;
                                    second_sign = null;
                                    sSign.Source = null;
                                }
                                else
                                {
                                    connected_dev = V_connected_dev;
                                    called_dev_dropped = true;
                                    second_sign = 'Е'.ToString();
                                    sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                                    sSign.Margin = new Thickness(8, 0, 8, 0);

                                    indicator_talk = true;
                                    call_subj = V_connected_dev;
                                }

                                break;

                            default:
                                break;
                        };

                        //проверка на группы
                        if (callView.settings.groups != null && callView.settings.groups != "")
                        {
                            // settings.groups is a colon-separated list, so "601:602" gives two
                            // entries. If the raw called device is one of them, the answering
                            // device becomes the subject.
                            List<string> groups = callView.settings.groups.Split(':').ToList();

                            foreach (string member in groups)
                            {
                                // Uses CurrCallState.called_dev, before the "IVR"/"VM" mapping,
                                // and stops at the first match.
                                if (CurrCallState.called_dev == member)
                                {
                                    call_subj = connected_dev;
                                    break;
                                }
                            }





                        };

                        // Marks the connection active only when the final subject is me.
                        if (call_subj == MyExt || call_subj == MyNamedExt)
                        {
                            CurrCallState.connectionActive = true;
                        }

                        // The database-card button is shown for an established call outside
                        // "unconferenced" when the user has the outer_contacts right; this case
                        // only ever shows it.
                        if (CurrCallState.local_state != "unconferenced" && CheckRights(Core.UserRights.outer_contacts) == true)
                        {
                            btnOpenDbCard.Visibility = Visibility.Visible;
                        };

                        // On a pickup the labels are written at once, because their texts feed the
                        // menu headers below.
                        if (local_state == "callPickupEstablished")
                        {
                            lblCallingDev.Content = Calling_dev;
                            lblCalledDev.Content = Called_dev;
                            lblConnectedDev.Content = connected_dev;
                        }

                        // The menu headers are built from the label texts. Except after the pickup
                        // write above, those still hold the values from the previous RefreshLabels
                        // call, because RefreshLabels runs later in this method.
                        if (lblCallingDev.Content != null)
                        {
                            //edit menu items
                            miAddContactCalling.Header = System.Windows.Application.Current.FindResource("addNumber") + ": " + lblCallingDev.Content.ToString() + " " + System.Windows.Application.Current.FindResource("toCallCenterContacts"); 
                            miAddContactCalling.Tag = lblCallingDev.Content.ToString();

                        }

                        if (lblCalledDev.Content != null)
                        {
                            miAddContactCalled.Header = System.Windows.Application.Current.FindResource("addNumber") + ": " + lblCalledDev.Content.ToString() + " " + System.Windows.Application.Current.FindResource("toCallCenterContacts");
                            miAddContactCalled.Tag = lblCalledDev.Content.ToString();
                        }

                        if (lblConnectedDev.Content != null)
                        {
                            miAddContactConnected.Header = System.Windows.Application.Current.FindResource("addNumber") + ": " + lblConnectedDev.Content.ToString() + " " + System.Windows.Application.Current.FindResource("toCallCenterContacts");
                            miAddContactConnected.Tag = lblConnectedDev.Content.ToString();
                        }

                        // Each established pass sets the clock back to zero, so the displayed time
                        // counts from the latest established update.
                        t_span = new TimeSpan(0, 0, 0);

                        break;



                    // Failed call: all three legs dim and the buttons are hidden. Neither switch
                    // in ButtonsVisualization has a "failed" case, so these buttons stay hidden.
                    case "failed":
                        calling_dev_dropped = true;
                        called_dev_dropped = true;
                        connected_dev_dropped = true;
                        btnCallAnswCancel.Visibility = Visibility.Hidden;
                        btnRedirect.Visibility = Visibility.Hidden;
                        btnAction.Visibility = Visibility.Hidden;

                        break;

                    // Cancel disposes the timers through Close. The end of this method then skips
                    // RefreshLabels, so the timers are not started again.
                    case "canceling":
                        Close();

                        break;
                }
                #endregion
                #region REMARK

                // After a retrieve, Color_Restore has already put back the colours saved on hold,
                // and RefreshLabels would overwrite them, so it is skipped for that one pass; an
                // "update" pass also skips it so the previous look is kept, and a "canceling" pass
                // so the timers that Close disposed are not started again.
                if (!retrieved && CurrCallState.callUpdateState != "update" && status != "canceling")
                {
                    RefreshLabels(width);
                }
                // Cleared on every pass, so only the pass that handled "retrieved" skips the
                // refresh.
                retrieved = false;
                // The subject chosen above is stored back, so code reading the call state sees the
                // same subject this row used.
                CurrCallState.call_subj = call_subj;

                
                #endregion
                //Change buttons visibility to Fails tray
                if (CurrCallState.UsedContainerMobileDeviceNr == -1)//skip this when we on MD
                {
                    // On a mobile-device leg the button strip is left as it was.
                    ButtonsVisualization();
                }

                // Context-menu setup runs on every non-redraw pass, after the add-contact headers
                // have been set.
                CopyMenuHelper.SetupContextMenu(this);

                return width;
            }
        }

        #endregion


        /// <summary>
        /// Reads row 0 of Core.Core.rights, using the enum member's name as the column. That column
        /// must exist and hold a value Convert.ToBoolean accepts.
        /// </summary>
        public bool CheckRights(Core.UserRights right)
        {
            return Convert.ToBoolean(Core.Core.rights.Rows[0][right.ToString()]);
        }


        #region Support Procs

        /// <summary>
        /// Very similar on "Reset Colors", but reset values to start phase - 
        /// it's not Color setups, it's FLAGS variables 
        /// </summary>
        void FlagsReset()
        {
            // Clears every blink, hold and dim flag plus the three device texts. The sign
            // characters and sign images are not reset here, so each case that uses them sets them
            // itself.
            calling_dev_inc = false;
            called_dev_inc = false;
            connected_dev_inc = false;
            calling_dev_held = false;
            called_dev_held = false;
            connected_dev_held = false;
            calling_dev_dropped = false;
            called_dev_dropped = false;
            connected_dev_dropped = false;
            first_sign_dropped = false;
            second_sign_dropped = false;
            indicator_inc = false;
            indicator_held = false;
            indicator_talk = false;
            indicator_held = false;
            indicator_hold = false;

            Calling_dev = "";
            Called_dev = "";
            connected_dev = "";

        }

        /// <summary>
        /// Resets foregrounds and backgrounds before RefreshLabels recolours. The indicator becomes
        /// six spaces on red, a coloured block with no visible text.
        /// </summary>
        void Reset_Colors()
        {
            
            lblCalledDev.Foreground = System.Windows.Media.Brushes.Transparent;
            lblCallingDev.Foreground = System.Windows.Media.Brushes.Transparent;
            lblConnectedDev.Foreground = System.Windows.Media.Brushes.Transparent;

            lblFirstSign.Foreground = System.Windows.Media.Brushes.Black;
            lblSecondSign.Foreground = System.Windows.Media.Brushes.Black;

            lblCalledDev.Background = System.Windows.Media.Brushes.Transparent;
            lblCallingDev.Background = System.Windows.Media.Brushes.Transparent;
            lblConnectedDev.Background = System.Windows.Media.Brushes.Transparent;

            lblFirstSign.Background = System.Windows.Media.Brushes.Transparent;
            lblSecondSign.Background = System.Windows.Media.Brushes.Transparent;
            lblIndicator.Content = "      ";
            lblIndicator.Foreground = System.Windows.Media.Brushes.Transparent;
            lblIndicator.Background = System.Windows.Media.Brushes.Red;
        }

        /// <summary>
        /// Snapshot of all label brushes, label texts and sign image sources, taken on hold and
        /// held passes and read back by Color_Restore.
        /// </summary>
        void Colors_Backup()
        {
            //локальное созранение цветов
            lblCalledDevForeColor = lblCalledDev.Foreground;
            lblCallingDevForeColor = lblCallingDev.Foreground;
            lblConnectedDevForeColor = lblConnectedDev.Foreground;
            lblFirstSignForeColor = lblFirstSign.Foreground;
            lblSecondSignForeColor = lblSecondSign.Foreground;

            lblCalledDevBackColor = lblCalledDev.Background;
            lblCallingDevBackColor = lblCallingDev.Background;
            lblConnectedDevBackColor = lblConnectedDev.Background;
            lblFirstSignBackColor = lblFirstSign.Background;
            lblSecondSignBackColor = lblSecondSign.Background;

            lblIndicatorForeColor = lblIndicator.Foreground;
            lblIndicatorBackColor = lblIndicator.Background;

            // Each label's Content must be a string or null for these casts.
            lblCallingDevText = (string)lblCallingDev.Content;
            lblCalledDevText = (string)lblCalledDev.Content;
            lblConnectedDevText = (string)lblConnectedDev.Content;
            lblFirstSignText = (string)lblFirstSign.Content;
            lblSecondSignText = (string)lblSecondSign.Content;
            lblIndicatorText = (string)lblIndicator.Content;


            // Only the Source references are copied, not the Image objects.
            fSignBackUp.Source = fSign.Source;
            sSignBackUp.Source = sSign.Source;
            
        }

        /// <summary>
        /// Puts back the snapshot from Colors_Backup. The "retrieved" case relies on an earlier
        /// hold or held pass having taken it.
        /// </summary>
        void Color_Restore()
        {

            lblCalledDev.Foreground = lblCalledDevForeColor;
            lblCallingDev.Foreground = lblCallingDevForeColor;
            lblConnectedDev.Foreground = lblConnectedDevForeColor;
            lblFirstSign.Foreground = lblFirstSignForeColor;
            lblSecondSign.Foreground = lblSecondSignForeColor;

            lblCalledDev.Background = lblCalledDevBackColor;
            lblCallingDev.Background = lblCallingDevBackColor;
            lblConnectedDev.Background = lblConnectedDevBackColor;
            lblFirstSign.Background = lblFirstSignBackColor;
            lblSecondSign.Background = lblSecondSignBackColor;

            lblIndicator.Foreground = lblIndicatorForeColor;
            lblIndicator.Background = lblIndicatorBackColor;

            lblCallingDev.Content = lblCallingDevText;
            lblCalledDev.Content = lblCalledDevText;
            lblConnectedDev.Content = lblConnectedDevText;
            lblIndicator.Content = lblIndicatorText;

            // The sign images return to the sources saved at hold time.
            fSign.Source = fSignBackUp.Source;
            sSign.Source = sSignBackUp.Source;
            

        }


        /// <summary>
        /// Picks which party to show in the connected slot and sets conference icons on both signs.
        /// Above three calls it also adds a "+n" suffix and a tooltip listing every party.
        /// </summary>
        void Conference()
        {
            // CallsInConf must be a numeric string or null. Convert.ToInt16 throws FormatException
            // on other text, and null gives 0, so the loop does not run.
            int partyCount = Convert.ToInt16(CallsInConf);



            // Parties from index 2 up to partyCount - 1 are compared with the subject, so
            // CallsInConf "4" checks indexes 2 and 3. ConfParties needs at least partyCount
            // entries, and the last match wins.
            for (int i = 2; i < partyCount; i++)
            {
                string tmpCalledDev = call_subj;

                // A subject such as "Name<201>extra" keeps the text from the first "<" on and then
                // drops the angle brackets, giving "201extra".
                if ((call_subj.Contains("<")) && (call_subj.Contains(">")))
                {
                    //format should be like: [MESSAGE]<exten>[MORE MESSAGES]
                    tmpCalledDev = (call_subj.Remove(0, call_subj.IndexOf("<"))).Replace("<", "").Replace(">", "");
                }

                // When the extracted subject equals a party, that party becomes the connected
                // text.
                if (tmpCalledDev == CurrCallState.ConfParties[i])
                    V_connected_dev = CurrCallState.ConfParties[i];
            }

            first_sign = 'Е'.ToString();

            fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-conference-icon.png", UriKind.Relative));
            fSign.Margin = new Thickness(8, 0, 8, 0);
            indicator_talk = true;

            second_sign = 'Е'.ToString();

            sSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-conference-icon.png", UriKind.Relative));
            sSign.Margin = new Thickness(8, 0, 8, 0);
            indicator_talk = true;

            // Above three calls the connected text gets the extra count as a suffix; for example,
            // 5 calls give "+2".
            if (Convert.ToInt16(CallsInConf) > 3)
            {
                V_connected_dev = V_connected_dev + "+" + (Convert.ToInt16(CallsInConf) - 3);
                string partyList = "";

                // Every party, indexes 0 and 1 included, is looked up by phone. A contact name
                // that is still non-empty after removing angle brackets is shown instead of the
                // number, one per line.
                foreach (string ext in CurrCallState.ConfParties)
                {
                    var phCont = (LaNet.Contact.SimplifiedContact)DialerPanel.Dialer.FindContactByPhone(ext);

                    //search & set confName
                    string confName = phCont.PhoneNameString;
                    partyList += "\r\n" +
                        ((!string.IsNullOrEmpty(confName.Replace("<", "").Replace(">", ""))) ?
                        confName : ext); //trimming
                };
                //Trim trailing ":"
                partyList = partyList.TrimEnd(':').TrimEnd(' ');

                // A new tooltip replaces the old one on each large-conference pass, and the
                // connected label is made hit-testable so the tooltip can show.
                tt = new ToolTip();
                tt.Content = "Conferenced devices: " + partyList;

                lblConnectedDev.ToolTip = tt;
                lblConnectedDev.IsHitTestVisible = true;
            }
            else
            {
                // With three or fewer calls the tooltip text is cleared and the label stops taking
                // mouse input.
                if (tt != null) tt.Content = null;

                lblConnectedDev.IsHitTestVisible = false;
            };
            // connected_dev is written last so that it includes any "+n" suffix.
            connected_dev = V_connected_dev;
        }


        /// <summary>
        /// Held conference: shows the answering device and dims whichever of called or calling is
        /// the conferencing device.
        /// </summary>
        void ConfHeld()
        {
            connected_dev = V_connected_dev;
            if (CurrCallState.conferencingDev == Called_dev) called_dev_dropped = true;
            if (CurrCallState.conferencingDev == Calling_dev) calling_dev_dropped = true;


        }


        /// <summary>
        /// Chooses signs for a held call after a conference split, depending on whether call_subj
        /// is the connected, called or calling device, and sets connected_blinking to match.
        /// </summary>
        void UnconfHeld()
        {
            connected_dev = V_connected_dev;

            // When the subject is on the connected leg, the talk sign goes first and the connected
            // leg is held. The second sign depends on which side was conferencing.
            if (connected_dev == call_subj)
            {
                //calling_dev < conf < => called_dev // =>>case2
                if (Called_dev == CurrCallState.conferencingDev)
                {
                    first_sign = 'Е'.ToString();
                    fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                    fSign.Margin = new Thickness(8, 0, 8, 0);

                    second_sign = 'X'.ToString();
                }
                if (Calling_dev == CurrCallState.conferencingDev)
                {
                    first_sign = 'Е'.ToString();
                    fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                    fSign.Margin = new Thickness(8, 0, 8, 0);

                    second_sign = 'W'.ToString();
                }

                CurrCallState.connected_blinking = true;
                connected_dev_held = true;

            }
            else if (Called_dev == call_subj)//=>case1
            {
                // When the subject is on the called side, the called leg is held and
                // connected_blinking is cleared.
                first_sign = 'X'.ToString();
                fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-rigth-icon1.png", UriKind.Relative));
                fSign.Margin = new Thickness(8, 0, 8, 0);

                second_sign = 'Е'.ToString();

                CurrCallState.connected_blinking = false;
                called_dev_held = true;
            }
            else if (Calling_dev == call_subj)
            {
                first_sign = 'W'.ToString();
                fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-left-icon1.png", UriKind.Relative));
                fSign.Margin = new Thickness(8, 0, 8, 0);

                second_sign = 'Е'.ToString();

                CurrCallState.connected_blinking = false;
                calling_dev_held = true;
            };
        }


        /// <summary>
        /// Toggles connected_blinking. When it was set, the held side moves to the calling or
        /// called leg and the flag clears; when it was not set, the connected leg is held and the
        /// flag is set.
        /// </summary>
        void UnconfRetrieved()
        {
            connected_dev = V_connected_dev;


            if (CurrCallState.connected_blinking)
            {
                //calling_dev < conf < => called_dev 
                if (Called_dev == CurrCallState.conferencingDev)
                {
                    first_sign = 'W'.ToString();
                    
                    second_sign = 'Е'.ToString();
                    
                    calling_dev_held = true;
                }
                if (Calling_dev == CurrCallState.conferencingDev)
                {
                    first_sign = 'X'.ToString();
                    fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-hold-rigth-icon1.png", UriKind.Relative));
                    fSign.Margin = new Thickness(8, 0, 8, 0);

                    second_sign = 'Е'.ToString();
                    
                    called_dev_held = true;
                }

                CurrCallState.connected_blinking = false;
            }
            else
            {
                if (Called_dev == CurrCallState.conferencingDev)
                {
                    first_sign = 'Е'.ToString();
                    fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                    fSign.Margin = new Thickness(8, 0, 8, 0);

                    second_sign = 'X'.ToString();
                }
                if (Calling_dev == CurrCallState.conferencingDev)
                {
                    first_sign = 'Е'.ToString();
                    fSign.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CallView;component/Resources/call-successful-icon.png", UriKind.Relative));
                    fSign.Margin = new Thickness(8, 0, 8, 0);

                    second_sign = 'X'.ToString();
                }

                connected_dev_held = true;
                CurrCallState.connected_blinking = true;
            }
        }

        #endregion
        
        

        #region Call Buttons Visible Control
        
        /// <summary>
        /// Chooses button captions for the current status. My own calls (call_subj is me) use the
        /// first switch and return; all other calls use the second switch.
        /// </summary>
        void ButtonsVisualization()
        {
            // The strip is made visible before the control-ability check, so on a port without
            // control ability the buttons keep whatever visibility they had.
            btnStPanel.Visibility = Visibility.Visible;

            //fast check control - cancel if no control ability 
            if (Core.GetFromDN.CheckControlAbility(Core.Core.MyPortType) == false) return; 


            //Define buttons visualization for my call states
            if (call_subj == MyExt || call_subj == MyNamedExt)
            {
                switch (this.status)
                {
                    case "alerting":
                        // ANSWER and REDIRECT are offered only for port types from apt up to but
                        // excluding sip, with mkt left out. Other ports get an empty strip.
                        if (Core.Core.MyPortType >= CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.apt && 
                                 Core.Core.MyPortType < CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.sip && Core.Core.MyPortType!=CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.mkt)
                                ButtonsVisualization("ANSWER", "REDIRECT", "");
                        else 
                            ButtonsVisualization("", "", "");
                        break;

                    case "alerting_fwd":
                        if (Core.Core.MyPortType >= CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.apt && 
                                Core.Core.MyPortType < CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.sip && 
                                Core.Core.MyPortType != CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.mkt)
                            ButtonsVisualization("ANSWER", "REDIRECT", "");
                        else
                            ButtonsVisualization("", "", "");
                        break;

                    case "alerting_fwd_na":
                        if (Core.Core.MyPortType >= CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.apt && 
                                Core.Core.MyPortType < CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.sip && 
                                Core.Core.MyPortType != CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.mkt)
                            ButtonsVisualization("ANSWER", "REDIRECT", "");
                        else
                            ButtonsVisualization("", "", "");
                        break;

                    case "alerting_recall":
                        ButtonsVisualization("RETRIEVE", "", "");
                        break;

                    // Both branches produce the same HANG UP button.
                    case "originated":
                        if (!CurrCallState.dir_zone.Contains("LOCAL"))
                            ButtonsVisualization("HANG UP", "", "");
                        else
                            ButtonsVisualization("HANG UP", "", "");
                        break;

                    case "originated_fwd":
                        ButtonsVisualization("HANG UP", "", "");
                        break;

                    // A conferenced local state replaces HOLD and TRANSFER with CONFERENCE,
                    // because the second call overrides the first.
                    case "established":
                        ButtonsVisualization("HANG UP", "HOLD", "TRANSFER");
                        if (local_state == "conferenced") 
                                ButtonsVisualization("HANG UP", "CONFERENCE", "");
                        break;

                    case "conferenced":
                        ButtonsVisualization("HANG UP", "", "");
                        break;

                    case "conf_minus":
                        ButtonsVisualization("HANG UP", "", "");
                        break;

                    case "queued":
                        ButtonsVisualization("HANG UP", "UNPARK", "DIAL");
                        break;

                    //my call states
                    case "hold":
                        // heldInitiatedScID is set by NewShortConnID once my hold is acknowledged;
                        // with it, DIAL is offered next to RETRIEVE.
                        if (!string.IsNullOrEmpty(CurrCallState.heldInitiatedScID))
                        {
                            ButtonsVisualization("", "RETRIEVE", "DIAL");
                        }
                        else ButtonsVisualization("", "RETRIEVE", "");
                        break;

                    case "held":
                        ButtonsVisualization("HANG UP", "", "");
                        break;

                    case "retrieved":
                        ButtonsVisualization("HANG UP", "HOLD", "TRANSFER");
                        break;

                    case "unconferenced":
                        ButtonsVisualization("HANG UP", "HOLD", "TRANSFER");
                        break;

                    case "A_to_ext_blind_transferred":
                        ButtonsVisualization("HANG UP", "", "");
                        break;

                    case "A_to_ext_screened_transferred":
                        ButtonsVisualization("HANG UP", "HOLD", "TRANSFER");
                        break;

                    case "ext_to_C_blind_transferred":
                        if (alerting_dev == MyExt || alerting_dev == MyNamedExt) ButtonsVisualization("ANSWER", "REDIRECT", "");
                        else ButtonsVisualization("PICKUP CALL", "", "");
                        break;

                    case "ext_to_C_screened_transferred":
                        ButtonsVisualization("HANG UP", "HOLD", "TRANSFER");
                        break;

                    case "co_to_ext_blind_transferred":
                        if (alerting_dev == MyExt || alerting_dev == MyNamedExt) ButtonsVisualization("ANSWER", "REDIRECT", "");
                        else ButtonsVisualization("PICKUP CALL", "", "");
                        break;

                    case "co_to_ext_screened_transferred":
                        ButtonsVisualization("HANG UP", "HOLD", "TRANSFER");
                        break;

                    // No buttons are set for this status on my own call, so those from the
                    // previous pass stay.
                    case "ext_to_co_blind_transferred":
                        break;

                    case "ext_to_co_screened_transferred":
                        ButtonsVisualization("HANG UP", "HOLD", "TRANSFER");
                        break;
                }
                // The other-call handling below is never reached for my own calls.
                return;

            
            }           

            //Define buttons visualization for other states   
            switch (this.status)
                {
                    #region OTHERS Call State Cases
                    // Someone else's alerting call. Door phones in my groups get OPEN DOOR, and
                    // group calls get ANSWER GROUP when my extension rings. Other alerts get
                    // ANSWER/REDIRECT or PICKUP CALL.
                    case "alerting":

            
                        string estGrButtonLabel = "";

                        // A door-phone caller whose called device is one of my groups
                        // (CheckInGroup starting with "YES") shows only OPEN DOOR, and the case
                        // ends.
                        if (Calling_dev.StartsWith("DOORPHONE"))
                        {
                            string grCheckResultDr = CheckInGroup(CurrCallState.called_dev);
                            if (grCheckResultDr.StartsWith("YES"))
                            {
                                estGrButtonLabel = "OPEN DOOR";
                                ButtonsVisualization("", "", estGrButtonLabel);
                                break;
                            }
                        }

                        string grCheckResult = CheckInGroup(CurrCallState.called_dev);
                        if (grCheckResult.StartsWith("YES"))
                        {
                            // With no ringing entries the method returns, leaving the buttons from
                            // the previous pass.
                            if (CurrCallState.ringingInGroupscID.Count == 0) return;
                            foreach (string ringingEntry in CurrCallState.ringingInGroupscID)
                            {
                                // Each entry is split on ':' and its first part compared with
                                // MyExt, so "201:abc" matches extension 201. The loop stops at the
                                // first match, and each earlier non-matching entry sets the
                                // action-only view.
                                if (ringingEntry.Split(':')[0] == MyExt)
                                {
                                    if (Core.Core.MyPortType >= CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.apt && 
                                        Core.Core.MyPortType < CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.sip && 
                                        Core.Core.MyPortType != CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.mkt)
                                        ButtonsVisualization("ANSWER GROUP", "", estGrButtonLabel);
                                    else
                                        ButtonsVisualization("", "", "");
                                    break;
                                }
                                else ButtonsVisualization("", "", estGrButtonLabel);
                            }

                        }
                        else if (grCheckResult.StartsWith("NOT"))
                        {
                            ButtonsVisualization("", "", estGrButtonLabel);
                        }
                        else
                        {
                            // Not a configured group: the buttons are cleared first, then answer
                            // or pickup depends on whether the alert rings on me.
                            ButtonsVisualization("", "", "");
                            if (alerting_dev == MyExt || alerting_dev == MyNamedExt)
                            {
                                if (Core.Core.MyPortType >= CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.apt &&
                                Core.Core.MyPortType < CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.sip && 
                                Core.Core.MyPortType !=
                                    CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.mkt)
                                    ButtonsVisualization("ANSWER", "REDIRECT", estGrButtonLabel);
                                else 
                                    ButtonsVisualization("", "", "");
                            }
                            else ButtonsVisualization("PICKUP CALL", "", estGrButtonLabel);
                        }
                        break;

                    case "alerting_fwd":
                        ButtonsVisualization("", "", "");

                        if (Calling_dev != MyExt && Calling_dev != MyNamedExt) ButtonsVisualization("PICKUP CALL","","");
                        break;


                    // Forward-no-answer to a group: ANSWER GROUP for a group that contains me,
                    // PICKUP GROUP for another configured group, and otherwise answer or pickup as
                    // for a plain alert.
                    case "alerting_fwd_na":
                            string estGrButtonLabelFwdNa = "";
                            string grAlCheckResult = CheckInGroup(CurrCallState.alerting_dev);

                        if (grAlCheckResult.StartsWith("YES"))
                        {
                            if (Core.Core.MyPortType >= CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.apt &&
                                Core.Core.MyPortType < CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.sip && 
                                Core.Core.MyPortType!=CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.mkt)
                                ButtonsVisualization("ANSWER GROUP","",estGrButtonLabelFwdNa);
                            else 
                                ButtonsVisualization("", "", "");
                            break;
                        }
                        else if (grAlCheckResult.StartsWith("NOT"))
                        {
                            ButtonsVisualization("PICKUP GROUP", "", estGrButtonLabelFwdNa);
                        }
                        else
                        {
                            ButtonsVisualization("", "", "");
                            if (alerting_dev == MyExt || alerting_dev == MyNamedExt) 
                            {
                                if (Core.Core.MyPortType >= CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.apt && 
                                    Core.Core.MyPortType < CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.sip && 
                                    Core.Core.MyPortType != CSTAHandler.KmeSpecificPrivateData.KmeSystemData.PortType.mkt)
                                    ButtonsVisualization("ANSWER", "REDIRECT", estGrButtonLabelFwdNa);
                                else
                                    ButtonsVisualization("", "", "");
                            }
                            else ButtonsVisualization("PICKUP CALL", "", estGrButtonLabelFwdNa);
                        }
                        break;

                    case "alerting_recall":
                        ButtonsVisualization("", "", "");
                        if (Calling_dev != MyExt && Calling_dev != MyNamedExt) ButtonsVisualization("PICKUP CALL", "", "");
                        break;

                    case "redirected":
                        //Actually only VIP hunterLSL gets such status and there is no ButtonsVisualization needed
                        if (Calling_dev != MyExt && Calling_dev != MyNamedExt) ButtonsVisualization("PICKUP CALL", "", "");
                        break;
                    
                    case "originated":
                        ButtonsVisualization("", "", "");
                        break;

                    case "originated_fwd":
                        ButtonsVisualization("", "", "");
                        break;

                    // Another user's talk: INTRUDE, MONITOR and RECORD appear only when none of
                    // the three devices is mine and the third class-of-service setting is
                    // "enable".
                    case "established":
                        ButtonsVisualization("", "", "");
                        if (Calling_dev != MyExt &&
                            connected_dev != MyExt &&
                            Called_dev != MyExt &&
                            Calling_dev != MyNamedExt &&
                            connected_dev != MyNamedExt &&
                            Called_dev != MyNamedExt)
                        {
                        // myCosSetts must have at least three entries for this index.
                        if (callView.myCosSetts[2] == "enable")
                                 ButtonsVisualization("INTRUDE", "MONITOR", "RECORD");
                        };
                        break;

                    case "conferenced":
                        ButtonsVisualization("", "", "");
                        break;

                    case "conf_minus":
                        ButtonsVisualization("", "", "");
                        break;

                    case "queued":
                        //if VIP state - AnswGroup has to be visible
                        //Intend to show button only on gr calls from VIP-members in arg "CurrCallState.monitorCorossRefID"
                        if (CurrCallState.monitorCorossRefID.StartsWith("1 65 "))
                        {
                            // ANSWER GROUP is offered only if MyExt is a member of the group named
                            // in monitorCorossRefID.
                            if (GetFromDN.CheckExtIsGroupMember(MyExt, CurrCallState.monitorCorossRefID))
                            {
                                ButtonsVisualization("ANSWER GROUP", "", "");
                            }
                            else ButtonsVisualization("", "", "");
                        }
                        else
                        {
                            ButtonsVisualization("", "", "");
                        }
                        break;

                    // Hold, held, unconferenced and the outgoing transfer cases set nothing for
                    // other users' calls.
                    case "hold":
                        break;

                    case "held":
                        break;

                    case "retrieved":
                        ButtonsVisualization("", "", "");
                        if (Calling_dev != MyExt && 
                            connected_dev != MyExt && 
                            Called_dev != MyExt && 
                            Calling_dev != MyNamedExt && 
                            connected_dev != MyNamedExt && 
                            Called_dev != MyNamedExt)
                        {
                            if (callView.myCosSetts[2] == "enable") 
                                ButtonsVisualization("INTRUDE", "MONITOR", "RECORD");
                        };
                        break;

                    case "unconferenced":
                        break;

                    case "parked":
                        ButtonsVisualization("", "", "");
                        break;
                    
                    case "A_to_ext_blind_transferred":
                        break;

                    case "A_to_ext_screened_transferred":
                        ButtonsVisualization("", "", "");
                        if (Calling_dev != MyExt && 
                            connected_dev != MyExt && 
                            Called_dev != MyExt && 
                            Calling_dev != MyNamedExt && 
                            connected_dev != MyNamedExt && 
                            Called_dev != MyNamedExt)
                        {
                            if (callView.myCosSetts[2] == "enable") 
                                ButtonsVisualization("INTRUDE", "MONITOR", "RECORD");
                        };
                        break;

                    // Same group logic as the co_to_ext blind transfer below, with OPEN DOOR added
                    // for door-phone callers.
                    case "ext_to_C_blind_transferred":
                        string estGrButtonLabelExttoC = "";
                        if (Calling_dev.StartsWith("DOORPHONE")) estGrButtonLabelExttoC = "OPEN DOOR";
                        string gCheckResultbt = CheckInGroup(CurrCallState.alerting_dev);
                        if (gCheckResultbt.StartsWith("YES"))
                        {
                            ButtonsVisualization("ANSWER GROUP", "", estGrButtonLabelExttoC);
                            break;
                        }
                        else if (gCheckResultbt.StartsWith("NOT"))
                        {
                            ButtonsVisualization("PICKUP GROUP", "", estGrButtonLabelExttoC);
                        }
                        else
                        {
                            ButtonsVisualization("", "", "");
                            // This branch compares the alerting device with MyExt only, not with
                            // MyNamedExt.
                            if (alerting_dev == MyExt) ButtonsVisualization("ANSWER", "REDIRECT", estGrButtonLabelExttoC);
                            else ButtonsVisualization("PICKUP CALL", "", estGrButtonLabelExttoC);
                        }
                        break;

                    case "ext_to_C_screened_transferred":
                        ButtonsVisualization("", "", "");
                        if (Calling_dev != MyExt && 
                            connected_dev != MyExt && 
                            Called_dev != MyExt && 
                            Calling_dev != MyNamedExt && 
                            connected_dev != MyNamedExt && 
                            Called_dev != MyNamedExt)
                        {
                            if (callView.myCosSetts[2] == "enable") 
                                ButtonsVisualization("INTRUDE", "MONITOR", "RECORD");
                        };
                        break;

                    case "co_to_ext_blind_transferred":
                        string estGrButtonLabelCotoE = "";
                        if (Calling_dev.StartsWith("DOORPHONE")) estGrButtonLabelCotoE = "OPEN DOOR";
                        string gCheckResult = CheckInGroup(CurrCallState.alerting_dev);
                        if (gCheckResult.StartsWith("YES")) 
                        { 
                            ButtonsVisualization("ANSWER GROUP", "", estGrButtonLabelCotoE );
                            break; 
                        }
                        else if (gCheckResult.StartsWith("NOT")) 
                        {
                            ButtonsVisualization("PICKUP GROUP", "", estGrButtonLabelCotoE);
                        }
                        else
                        {
                            ButtonsVisualization("", "", "");
                            if (alerting_dev == MyExt || alerting_dev == MyNamedExt) ButtonsVisualization("ANSWER", "REDIRECT", estGrButtonLabelCotoE);
                            else ButtonsVisualization("PICKUP CALL", "", estGrButtonLabelCotoE);
                        }
                        break;

                    // Screened transfer of another user's call: answer when it rings on me,
                    // otherwise pickup.
                    case "co_to_ext_screened_transferred":
                        if (alerting_dev == MyExt || alerting_dev == MyNamedExt) ButtonsVisualization("ANSWER", "REDIRECT", "");
                        else ButtonsVisualization("PICKUP CALL", "", "");
                        break;

                    case "ext_to_co_blind_transferred":
                        break;

                    case "ext_to_co_screened_transferred":
                        break;
                    #endregion
            }
        }

        /// <summary>
        /// Applies three captions. If all are empty the whole strip hides; otherwise each empty
        /// caption hides its button and each non-empty one sets the caption and shows the button.
        /// </summary>
        void ButtonsVisualization(string btnAckContent, string btnRedirContent, string btnActionContent)
        {
            if (btnAckContent == "" && btnRedirContent == "" && btnActionContent == "")
            {
                btnStPanel.Visibility = Visibility.Hidden;
            }
            else 
            {
                btnStPanel.Visibility = Visibility.Visible;
            
                if ( btnAckContent != "")
                {
                    
                    btnCallAnswCancel.Content = btnAckContent;
                    btnCallAnswCancel.Visibility = Visibility.Visible;
                    // Removing before adding keeps exactly one Backspace handler attached, because
                    // delegates to the same method on the same object compare equal.
                    btnCallAnswCancel.KeyDown -= new System.Windows.Input.KeyEventHandler(btnCallAnswCancel_KeyDown);
                    btnCallAnswCancel.KeyDown+=new System.Windows.Input.KeyEventHandler(btnCallAnswCancel_KeyDown);
            }
            else 
                {
                    btnCallAnswCancel.Visibility = Visibility.Hidden;
                    // A hidden answer button also loses its Backspace handler.
                    btnCallAnswCancel.KeyDown -= new System.Windows.Input.KeyEventHandler(btnCallAnswCancel_KeyDown);
            }

                if (btnRedirContent != "")
                {
                    btnRedirect.Content = btnRedirContent;
                    btnRedirect.Visibility = Visibility.Visible;
                }
                else btnRedirect.Visibility = Visibility.Hidden;

                if (btnActionContent != "")
                {
                    btnAction.Content = btnActionContent;
                    btnAction.Visibility = Visibility.Visible;
                }
                else btnAction.Visibility = Visibility.Hidden;

            };
        }

        public void RefreshCallsInFront(string callsInFront, CallState CurrCallState)
        {
        }

        /// <summary>
        /// Returns "YES:&lt;group&gt;:&lt;count&gt;" when device is a configured group that my row
        /// lists, "NOT_MY:&lt;group&gt;" when it is configured but not listed for me, and an empty
        /// string otherwise. The callers test only the prefix.
        /// </summary>
        string CheckInGroup(string device)
        {
            //Check if alerting/Called dev is on my groups
            int gr = 0;

            // Without a groups setting, every device gets an empty string.
            if (!string.IsNullOrEmpty(callView.settings.groups))
            {
                //if intersection
                List<string> configuredGroups = callView.settings.groups.Split(':').ToList();
                // The first configured group equal to device decides the result; later groups are
                // not checked.
                foreach (string configuredGroup in configuredGroups)
                {
                    if (device == configuredGroup)
                    {
                        //Get Portnumber for later connId
                        foreach (string[] line in Core.Core.pbx_dss_parms_list)
                        {
                            // Rows of pbx_dss_parms_list whose index 1 equals MyExt are my rows.
                            // Their index 8 holds colon-separated entries whose first character is
                            // dropped before comparing, so "x601" compares as "601".
                            if (!string.IsNullOrEmpty(line[1]) && line[1] == MyExt)
                            {
                                // Remove(0, 1) needs at least one character; empty entries are
                                // skipped by the null-or-empty check.
                                foreach (string pnOne in line[8].Split(':').ToList())
                                        if (!string.IsNullOrEmpty(pnOne) && pnOne.Remove(0, 1) == configuredGroup)
                                    {
                                        //count groups connIDs
                                        foreach (string[] grps in Core.Core.pbx_dss_parms_list)
                                        {
                                            // For the group's own row, entries at index 9 that
                                            // start with "i" are counted into gr.
                                            if (grps[1] == pnOne.Remove(0, 1))
                                            {
                                                foreach (string pnTwo in grps[9].Split(':').ToList())
                                                {
                                                    if (pnTwo.StartsWith("i"))
                                                        gr++;
                                                };
                                            }
                                        };
                                        // Returns on the first matching entry, with gr summed over
                                        // every row for that group.
                                        return "YES:" + pnOne.Remove(0, 1) + ":" + gr;
                                    }
                            };
                        };
                        // Reached when none of my rows lists the group.
                        return "NOT_MY:" + configuredGroup;
                    }
                }
            };
            return string.Empty;
        }

        /// <summary>
        /// Backspace on the answer button presses it.
        /// </summary>
        void btnCallAnswCancel_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Back)
            {
                // Raises a Click event on the button, so CallBtn_Click handles Backspace the same
                // way as a mouse click.
                btnCallAnswCancel.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        #region Monitor & Record Routine

        /// <summary>
        /// An inMON acknowledgement with a connection id stores that id as ConnectionToClear,
        /// switches the strip to STOP MONITOR and unsubscribes from EvtCmdAckReceived.
        /// </summary>
        public void MonitorReply(ComState.CommandState command)
        {
            if (!string.IsNullOrEmpty(command.shortConnectionID) && command.Command == ComState.CommandsTypes.CmdsType.inMON)
            {
                CurrCallState.ConnectionToClear = command.shortConnectionID;
                ButtonsVisualization("STOP MONITOR", "", "");
                // After this, later acknowledgements no longer reach this row's monitor handler.
                callView.EvtCmdAckReceived -=MonitorReply;
            }
        }

        /// <summary>
        /// Same test and storage as MonitorReply, but shows STOP RECORD; it does not detach itself
        /// from any event here.
        /// </summary>
        public void RecordReply(ComState.CommandState command)
        {
            if (!string.IsNullOrEmpty(command.shortConnectionID) && command.Command == ComState.CommandsTypes.CmdsType.inMON)
            {

                CurrCallState.ConnectionToClear = command.shortConnectionID;
                ButtonsVisualization("STOP RECORD", "", "");
            }
            
        }

        /// <summary>
        /// Receives new connId from expansion box IDSS_Panel and updates CD's connID with it.
        /// Tool for updating connId without server state.
        /// </summary>
        /// <param name="command"></param>
        public void NewShortConnID(ComState.CommandState command)
        {
            //keep only for this callstate!
            if (command.CallStNr != CurrCallState.CallStateNr) return;
            // Only acknowledgements for this row's CallStateNr are used. MIK, ALT and conference
            // commands with a new id switch the row to the talk buttons, and a hold command stores
            // the id and shows RETRIEVE and DIAL.
            if (!string.IsNullOrEmpty(command.shortNewConnectionID) && 
                    (  command.Command == ComState.CommandsTypes.CmdsType.inMIK ||
                       command.Command == ComState.CommandsTypes.CmdsType.inALT ||
                       command.Command == ComState.CommandsTypes.CmdsType.inConfAct))

            {
                CurrCallState.shortConnectionID = command.shortNewConnectionID;
                ButtonsVisualization("HANG UP", "HOLD", "TRANSFER");
            }

            //if we initiated hold
            if (!string.IsNullOrEmpty(command.shortNewConnectionID) && command.Command == ComState.CommandsTypes.CmdsType.inHoldAct)
            {
                // Stored on the call state so that the "hold" case of ButtonsVisualization keeps
                // offering DIAL on later passes.
                CurrCallState.heldInitiatedScID = command.shortNewConnectionID;
                ButtonsVisualization("", "RETRIEVE", "DIAL");
            }
                
            
        }
        #endregion

        /// <summary>
        /// Receives ack-result command and return connID for CallPickup call on AcceptTrafficAck
        /// </summary>
        /// <param name="ack"></param>
        public void CommandAckReceived(ComState.CommandState ack)
        {
            // Only AcceptTrafficAck is handled. It copies ack.ConnectionID into shortConnectionID
            // and offers PICKUP CALL.
            switch (ack.Command)
            {
                case ComState.CommandsTypes.CmdsType.AcceptTrafficAck:
                    CurrCallState.shortConnectionID = ack.ConnectionID;
                    ButtonsVisualization("PICKUP CALL", "", "");
                    break;
                default:break;
                
            }
        }
    }
        #endregion
}
