// Stands in for the BestHTTP library's SignalR classes (empty: only src/BestHTTP's declarations name them).
namespace BestHTTP.SignalR
{
  public class Connection
  {
  }
}

namespace BestHTTP.SignalR.Authentication
{
  public interface IAuthenticationProvider
  {
  }
}

namespace BestHTTP.SignalR.Hubs
{
  public class Hub
  {
  }
}

namespace BestHTTP.SignalR.Messages
{
  public class ClientMessage
  {
  }

  public class MethodCallMessage
  {
  }

  public class FailureMessage
  {
  }

  public class ProgressMessage
  {
  }

  public class ResultMessage
  {
  }
}

namespace BestHTTP.SignalR.Transports
{
  public enum TransportStates
  {
  }

  public abstract class TransportBase
  {
  }
}
