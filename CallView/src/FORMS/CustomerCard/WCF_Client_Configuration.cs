/*
 * Builds a WCF client for IToolsService from a configuration file named at run time instead of the
 * application's own config. CustomClientChannel, a ChannelFactory, overrides CreateDescription to
 * open that file and pick the client endpoint whose contract matches the service contract. It then
 * fills in that endpoint's binding, address and identity. WCF_Client_Configuration creates the
 * factory, opens a channel from it, and keeps the factory so Close can shut it down.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using CallView.CallCenterService;

namespace CallView.FORMS.CustomerCard
{
    public class WCF_Client_Configuration
    {
        /// <summary>
        /// Stays null when the factory or channel could not be created, because the constructor
        /// swallows the exception; callers test it before use.
        /// </summary>
        public IToolsService client;

        private CustomClientChannel<IToolsService> channel;
        public WCF_Client_Configuration(string receivedConfigFile)
        {
            try
            {
                channel = new CustomClientChannel<IToolsService>(receivedConfigFile);
                client = channel.CreateChannel();
            }
            catch (Exception exception)
            {

            }
        }
        public void Close()
        {
            if (channel != null)
            {
                channel.Close();
            }
        }
    }
    public class CustomClientChannel<T> : ChannelFactory<T>
    {
        string configurationPath = "";
        public CustomClientChannel(string configurationPath)
            : base(typeof(T))
        {
            this.configurationPath = configurationPath;
            // CreateDescription runs during this call and reads configurationPath, so the path has
            // to be assigned first.
            InitializeEndpoint((string)null, null);
        }
        /// <summary>
        /// Starts from the description WCF builds from the contract type and fills in from the file
        /// only the parts that are missing. If no client endpoint's contract attribute equals the
        /// contract's configuration name, the description is returned unchanged.
        /// </summary>
        protected override System.ServiceModel.Description.ServiceEndpoint CreateDescription()
        {
            ServiceEndpoint serviceEndPoint = base.CreateDescription();

            ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
            configMap.ExeConfigFilename = configurationPath;
            System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);

            ServiceModelSectionGroup group = ServiceModelSectionGroup.GetSectionGroup(config);

            ChannelEndpointElement selectedEndPoint = null;

            // The first matching endpoint wins, and later endpoints for the same contract are
            // ignored.
            foreach (ChannelEndpointElement endPoint in group.Client.Endpoints)
            {
                if (endPoint.Contract == serviceEndPoint.Contract.ConfigurationName)
                {
                    selectedEndPoint = endPoint;
                    break;
                }
            }
            if (selectedEndPoint != null)
            {
                if (serviceEndPoint.Binding == null)
                {
                    serviceEndPoint.Binding = this.CreateBinding(selectedEndPoint.Binding, group);
                }
                if (serviceEndPoint.Address == null)
                {
                     serviceEndPoint.Address = new EndpointAddress(selectedEndPoint.Address,GetIdentity(selectedEndPoint.Identity), selectedEndPoint.Headers.Headers);
                }
                // Behaviors are looked up only when the description has none and the endpoint
                // names a behaviorConfiguration.
                if (serviceEndPoint.Behaviors.Count == 0 && !string.IsNullOrEmpty(selectedEndPoint.BehaviorConfiguration))
                {
                    AddBehaviors(selectedEndPoint.BehaviorConfiguration, serviceEndPoint, group);
                }
                serviceEndPoint.Name = selectedEndPoint.Contract;
            }
            return serviceEndPoint;
        }

        void AddBehaviors(string behaviorConfiguration, ServiceEndpoint serviceEndpoint, ServiceModelSectionGroup group)
        {
            foreach (EndpointBehaviorElement behavior in
              group.Behaviors.EndpointBehaviors)
            {
                if (behavior.Count > 0)
                {
                    for (int i = 0; i < behavior.Count; i++)
                    {
                        if (behavior[i].ConfigurationElementName == behaviorConfiguration)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The identity is a UPN built from the name of the Windows account the process runs as.
        /// </summary>
        private EndpointIdentity GetIdentity(IdentityElement identity)
        {
            return EndpointIdentity.CreateUpnIdentity(WindowsIdentity.GetCurrent().Name);
        }

        /// <summary>
        /// Picks the binding section whose name matches the endpoint's binding attribute, ignoring
        /// case, and that holds at least one configured binding. It creates a binding of that
        /// section's type and applies the section's first entry to it. For
        /// binding="basicHttpBinding", the first &lt;binding&gt; under &lt;basicHttpBinding&gt; is
        /// used. Returns null when no section matches.
        /// </summary>
        private Binding CreateBinding(string name, ServiceModelSectionGroup group)
        {

            foreach (BindingCollectionElement bindingCollection in
              group.Bindings.BindingCollections)
            {
                if (bindingCollection.ConfiguredBindings.Count > 0 && bindingCollection.BindingName.ToLower() == name.ToLower())
                {
                    IBindingConfigurationElement be = bindingCollection.ConfiguredBindings[0];
                    Binding binding = (Binding)Activator.CreateInstance(bindingCollection.BindingType);
                    binding.Name = be.Name;
                    be.ApplyConfiguration(binding);
                    return binding;
                }
            }
            return null;
        }
    }
}
