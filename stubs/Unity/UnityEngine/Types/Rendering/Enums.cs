// Stands in for Unity's rendering enums: FogMode, RenderTextureFormat and DepthTextureMode.
using System;

namespace UnityEngine
{
  public enum FogMode
  {
    Linear = 1,
    Exponential = 2,
    ExponentialSquared = 3,
  }

  public enum RenderTextureFormat
  {
    ARGB32 = 0,
    Default = 7,
  }

  [Flags]
  public enum DepthTextureMode
  {
    None = 0,
    Depth = 1,
    DepthNormals = 2,
  }
}
