// Stands in for Unity's Canvas and CanvasGroup: UI root settings and group fading, kept as data.
namespace UnityEngine
{
  public sealed class Canvas : Behaviour
  {
    public Camera worldCamera { get; set; }
  }

  public sealed class CanvasGroup : Behaviour
  {
    public float alpha { get; set; } = 1f;
    public bool interactable { get; set; } = true;
  }
}
