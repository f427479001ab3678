// Stands in for Unity's editor (inspector) attributes. They only describe how the editor shows a
// field, so here they just keep their arguments.
using System;

namespace UnityEngine
{
  /// <summary>Base of attributes that change how the editor draws a field.</summary>
  [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
  public abstract class PropertyAttribute : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
  public class HeaderAttribute : PropertyAttribute
  {
    public readonly string header;

    public HeaderAttribute(string header)
    {
      this.header = header;
    }
  }

  [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
  public class TooltipAttribute : PropertyAttribute
  {
    public readonly string tooltip;

    public TooltipAttribute(string tooltip)
    {
      this.tooltip = tooltip;
    }
  }

  [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
  public sealed class RangeAttribute : PropertyAttribute
  {
    public readonly float min;
    public readonly float max;

    public RangeAttribute(float min, float max)
    {
      this.min = min;
      this.max = max;
    }
  }

  [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
  public class SpaceAttribute : PropertyAttribute
  {
    public readonly float height;

    public SpaceAttribute(float height)
    {
      this.height = height;
    }
  }
}
