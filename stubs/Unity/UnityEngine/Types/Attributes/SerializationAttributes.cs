// Stands in for Unity's serialization attributes: SerializeField (a private field Unity saves) and
// HideInInspector (a saved field the editor does not show).
using System;

namespace UnityEngine
{
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class SerializeField : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class HideInInspector : Attribute
  {
  }
}
