// Stands in for Unity's SystemInfo: describes the machine the stand-in runs on.
using System.Runtime.InteropServices;

namespace UnityEngine
{
  public static class SystemInfo
  {
    public static string deviceModel { get { return "Headless"; } }
    public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
  }
}
