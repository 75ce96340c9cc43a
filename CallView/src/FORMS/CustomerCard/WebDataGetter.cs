/*
 * Fetches a client's record from the call-center service by phone number and maps it onto a
 * customer card. The constructor sets up the service only when the core has a fields map and
 * wcfclientconfig.config exists in the current directory. It then opens the client and starts a
 * timer that polls the service every ten seconds. GetClientInfo maps records through FieldsMapper,
 * and Close releases the factory and the timer.
 */
using CallView.CallCenterService;
using Npgsql;
using System.IO;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Timers;
using System.Xml.XPath;

namespace CallView.FORMS.CustomerCard
{
 public   class WebDataGetter
    {
        ResultStatus rsCallCenter;

        /// <summary>
        /// This is set to true as soon as the config file is found, before the client is known to
        /// work. After that, each timer tick sets it. The ticks run on thread-pool threads, so the
        /// value can change while other code reads it.
        /// </summary>
        public bool IsReady
        {
            set;
            get;
        }
        private System.Timers.Timer PushingTimer { get; set; }



        private WCF_Client_Configuration wcfConfig { get; set; }
        public WebDataGetter(Core.Core core)
        {
            IsReady = false;
            if (core.fieldsMap != null)
            {
                if (File.Exists("wcfclientconfig.config"))
                {
                    IsReady = true;
                    wcfConfig = new WCF_Client_Configuration("wcfclientconfig.config");
                    if (wcfConfig.client != null)
                    {
                        StartPushingTimer();


                    }
                    else
                    {
                    }
                }
                else
                {

                }
            }
        }

        private void StartPushingTimer()
        {
           PushingTimer= new System.Timers.Timer(10000);    // Set up the timer for 10 seconds
            PushingTimer.AutoReset = true;
            PushingTimer.Elapsed += new System.Timers.ElapsedEventHandler(PushingTimer_Elapsed);
            PushingTimer.Start();
            IsReady = true;
        }
        // Specify what is done when the timer is raised.
        private void PushingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The result is unused; the tick records only whether a call with this fixed
                // argument returned without throwing.
                ResultStatus rs = wcfConfig.client?.OCM_ClientInfo("101100110");
                IsReady = true;
            }
            catch
            {
                IsReady = false;
            }
        }

        
        /// <summary>
        /// Returns the service's result whatever its Code, mapping the record into the card only
        /// when Code is 0 and the XML is non-empty. Returns null when there is no client or when
        /// anything throws, which includes a null result or a failure inside FieldsMapper.
        /// </summary>
        public ResultStatus GetClientInfo(CustomerCard customerCard, string phone, Core.Core core)
        {
            try
            {
                if (wcfConfig != null)
                {
                    if (wcfConfig.client != null)
                    {
                        rsCallCenter = wcfConfig.client?.OCM_ClientInfo(phone);
                        if (rsCallCenter.Code == 0)
                        {

                            string xmlData = rsCallCenter.Data.GetXml();
                            if (!string.IsNullOrEmpty(xmlData))
                            {

                                // The mapper does all its work in its constructor, so the instance
                                // is not kept.
                                new FieldsMapper(phone, xmlData, customerCard,core.fieldsMap);
                            }
                            else
                            {

                            }
                        }
                        else
                        {


                        }
                        return rsCallCenter;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Either member may be null if the constructor skipped setup, and both calls allow for
        /// that.
        /// </summary>
        public void Close()
        {
            wcfConfig?.Close();
            PushingTimer?.Dispose();
        }
    }
}
