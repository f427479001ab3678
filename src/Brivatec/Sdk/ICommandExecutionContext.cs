/*
 * Bundles the services a command can reach while it executes: analytics, broker, content, logging,
 * discovery, in-app purchases, inbox, wallet, support, shared models and communication.
 * ICommandExecutionContext2 extends it with time and sequence.
 */
namespace Brivatec.Sdk
{
    public interface ICommandExecutionContext
    {
        IAnalyticService AnalyticService { get; }

        IBrokerService BrokerService { get; }

        IContentService ContentService { get; }

        ILoggingService LoggingService { get; }

        IDiscoveryService DiscoveryService { get; }

        IIapService IapService { get; }

        IInboxService InboxService { get; }

        IWalletService WalletService { get; }

        ISupportService SupportService { get; }

        ISharedModelService SharedModelService { get; }

        ICommunicationService CommunicationService { get; }
    }
}
