/*
 * Builds the Unity-side service implementations for one command context. The offline flag goes
 * only to the discovery service. ContentService is the shared UnityContentService.Instance, while
 * the other services are created new for each context.
 */
using UnityEngine;
using Brivatec.Sdk;

namespace QuareTor.Sdk
{
    /// <summary>
    /// This class represents the command execution context used when running Brivatec commands inside a Unity editor.
    /// </summary>
    public class UnityCommandExecutionContext : IClientCommandExecutionContext, ICommandExecutionContext2
    {
        /// <summary>
        /// LoggingService must be assigned before StorageService, which is built with it.
        /// </summary>
        public UnityCommandExecutionContext(bool offline)
        {
            AnalyticService = new UnityAnalyticService();
            ContentService = UnityContentService.Instance;
            LoggingService = new UnityLoggingService("UnityCommandExecutionContext");
            IapService = new UnityIapService();
            InboxService = new UnityInboxService();
            WalletService = new UnityWalletService();
            StorageService = new UnityStorageService(LoggingService);
            SharedModelService = new UnitySharedModelService();
            BrokerService = new UnityBrokerService();
            DiscoveryService = new UnityDiscoveryService(offline);
            CommunicationService = new UnityCommunicationService();
        }

        public IAnalyticService AnalyticService { get; set; }

        /// <summary>
        /// Exposed as the concrete UnityStorageService type rather than an interface.
        /// </summary>
        public UnityStorageService StorageService { get; set; }
        public IBrokerService BrokerService { get; set; }
        public IContentService ContentService { get; set; }
        public ILoggingService LoggingService { get; set; }
        public IDiscoveryService DiscoveryService { get; set; }
        public IIapService IapService { get; private set; }
        public IInboxService InboxService { get; private set; }
        
        public IWalletService WalletService { get; private set; }
        
        public ISupportService SupportService { get; private set; }
        public ISharedModelService SharedModelService { get; private set; }
        
        public ICommunicationService CommunicationService { get; private set; }
        public long Time { get; set; }
        public long Sequence { get; set; }
    }
}
