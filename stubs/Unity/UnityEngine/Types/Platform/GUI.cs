// Stands in for Unity's immediate-mode GUI: nothing is drawn headless; TextArea hands back the text unchanged.
namespace UnityEngine
{
  public static class GUI
  {
    public static void Box(Rect position, string text)
    {
    }

    public static string TextArea(Rect position, string text)
    {
      return text;
    }
  }
}
