// Stands in for Unity's platform enums: SystemLanguage, RuntimePlatform, NetworkReachability and
// ThreadPriority (only the values the game and the stand-in name).
namespace UnityEngine
{
  public enum SystemLanguage
  {
    ChineseSimplified,
    ChineseTraditional,
    English,
    French,
    German,
    Italian,
    Japanese,
    Korean,
    Portuguese,
    Russian,
    Spanish,
    Unknown,
  }

  public enum RuntimePlatform
  {
    OSXEditor,
    OSXPlayer,
    WindowsPlayer,
    WindowsEditor,
    IPhonePlayer,
    Android,
    LinuxPlayer,
    LinuxEditor,
  }

  public enum NetworkReachability
  {
    NotReachable,
    ReachableViaCarrierDataNetwork,
    ReachableViaLocalAreaNetwork,
  }

  public enum ThreadPriority
  {
    Low = 0,
    BelowNormal = 1,
    Normal = 2,
    High = 4,
  }
}
