// Stands in for Unity's Android Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaException).
// There is no Java VM here: the objects are inert and calls do nothing.
using System;

namespace UnityEngine
{
  public class AndroidJavaObject : IDisposable
  {
    public void CallStatic(string methodName, params object[] args)
    {
    }

    public void Dispose()
    {
    }
  }

  public class AndroidJavaClass : AndroidJavaObject
  {
    public AndroidJavaClass(string className)
    {
    }
  }

  public sealed class AndroidJavaException : Exception
  {
  }
}
