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
  }

  public enum RuntimePlatform
  {
    OSXEditor,
    WindowsEditor,
    IPhonePlayer,
    Android,
    LinuxEditor,
  }

  public enum NetworkReachability
  {
    ReachableViaLocalAreaNetwork,
  }

  public enum ThreadPriority
  {
    Low = 0,
  }
}
