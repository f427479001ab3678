// Stands in for Unity's UnityEngine.RectTransform as data: anchors, pivot, size and anchored position
// (no layout runs; anchoredPosition is the local position).
namespace UnityEngine
{
  public class RectTransform : Transform
  {
    public enum Axis
    {
      Horizontal,
      Vertical
    }

    public Vector2 sizeDelta { get; set; } = Vector2.zero;

    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

    public Vector2 anchoredPosition
    {
      get { return new Vector2(localPosition.x, localPosition.y); }
      set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
    }

    public Vector3 anchoredPosition3D
    {
      get { return localPosition; }
      set { localPosition = value; }
    }

    /// <summary>The rectangle in local space: the anchors' share of the parent's size plus sizeDelta, placed by the pivot.</summary>
    public Rect rect
    {
      get
      {
        Vector2 size = Size();
        return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
      }
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
      Vector2 parentSize = ParentSize();
      if (axis == Axis.Horizontal)
      {
        sizeDelta = new Vector2(size - parentSize.x * (anchorMax.x - anchorMin.x), sizeDelta.y);
      }
      else
      {
        sizeDelta = new Vector2(sizeDelta.x, size - parentSize.y * (anchorMax.y - anchorMin.y));
      }
    }

    /// <summary>Fills the four corners (bottom-left, top-left, top-right, bottom-right) in world space.</summary>
    public void GetWorldCorners(Vector3[] fourCornersArray)
    {
      Rect r = rect;
      fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
      fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
      fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
      fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
    }

    private Vector2 Size()
    {
      Vector2 parentSize = ParentSize();
      return new Vector2(parentSize.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, parentSize.y * (anchorMax.y - anchorMin.y) + sizeDelta.y);
    }

    private Vector2 ParentSize()
    {
      RectTransform parentRect = parent as RectTransform;
      return parentRect == null ? Vector2.zero : parentRect.Size();
    }
  }
}
