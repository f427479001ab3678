// Stands in for Unity's class attributes: RequireComponent (read by the engine stand-in's
// AddComponent), CreateAssetMenu, SelectionBase, HelpURL, ExecuteInEditMode and AddComponentMenu
// (editor-only, kept as data).
using System;

namespace UnityEngine
{
  /// <summary>The components Unity adds alongside this one when it is added to a game object.</summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
  public sealed class RequireComponent : Attribute
  {
    public Type m_Type0;
    public Type m_Type1;

    public RequireComponent(Type requiredComponent)
    {
      m_Type0 = requiredComponent;
    }

    public RequireComponent(Type requiredComponent, Type requiredComponent2)
    {
      m_Type0 = requiredComponent;
      m_Type1 = requiredComponent2;
    }
  }

  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  public sealed class CreateAssetMenuAttribute : Attribute
  {
    public string menuName { get; set; }
    public string fileName { get; set; }
    public int order { get; set; }
  }

  [AttributeUsage(AttributeTargets.Class, Inherited = true)]
  public class SelectionBaseAttribute : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
  public class HelpURLAttribute : Attribute
  {
    public HelpURLAttribute(string url)
    {
      URL = url;
    }

    public string URL { get; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ExecuteInEditMode : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AddComponentMenu : Attribute
  {
    public AddComponentMenu(string menuName, int order)
    {
      componentMenu = menuName;
      componentOrder = order;
    }

    public string componentMenu { get; }
    public int componentOrder { get; }
  }
}
