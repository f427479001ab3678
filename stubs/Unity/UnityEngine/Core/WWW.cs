// Stands in for Unity's UnityEngine.WWW for local paths: the file is read at once in the constructor,
// so isDone is true straight away (spin loops on MoveNext end). Other URLs end with an error.
using System;
using System.IO;

namespace UnityEngine
{
  public class WWW : CustomYieldInstruction
  {
    public WWW(string url)
    {
      string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring("file://".Length) : url;
      if (path.Contains("://"))
      {
        error = "The stand-in WWW reads local files only: " + url;
        return;
      }
      try
      {
        bytes = File.ReadAllBytes(path);
      }
      catch (Exception e)
      {
        error = e.Message;
      }
    }

    public byte[] bytes { get; private set; } = new byte[0];

    public string error { get; }

    public bool isDone
    {
      get { return true; }
    }

    public override bool keepWaiting
    {
      get { return false; }
    }
  }
}
