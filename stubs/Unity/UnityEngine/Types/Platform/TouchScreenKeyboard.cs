// Stands in for Unity's TouchScreenKeyboard: the on-screen keyboard of mobile devices. None is ever
// opened headless; the type exists for the input fields that check their keyboard's status.
namespace UnityEngine
{
  public class TouchScreenKeyboard
  {
    public enum Status
    {
      Visible,
      Done,
      Canceled,
      LostFocus,
    }

    public Status status { get; private set; }
  }
}
