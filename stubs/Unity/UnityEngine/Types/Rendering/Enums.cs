// Stands in for Unity's rendering enums: FogMode, RenderTextureFormat and DepthTextureMode.
using System;

namespace UnityEngine
{
  public enum FogMode
  {
    Linear = 1,
    ExponentialSquared = 3,
  }

  public enum RenderTextureFormat
  {
    ARGB32 = 0,
  }

  [Flags]
  public enum DepthTextureMode
  {
    Depth = 1,
  }
}
