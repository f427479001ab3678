// Stands in for Unity's Animator: no animation is played headless, so the parameters set on it have no
// effect. It has no controller (there are no controller assets), so it stays in the empty state.
using System.Text;

namespace UnityEngine
{
  public enum AnimatorControllerParameterType
  {
    Bool = 4,
  }

  /// <summary>Stands in for Unity's AnimatorStateInfo: the state a layer is in (the empty state here).</summary>
  public struct AnimatorStateInfo
  {
    public float length { get; set; }
    public int shortNameHash { get; set; }
  }

  /// <summary>Stands in for Unity's AnimatorClipInfo: a clip playing in a layer.</summary>
  public struct AnimatorClipInfo
  {
  }

  /// <summary>Stands in for Unity's RuntimeAnimatorController: the state machine asset an Animator plays.</summary>
  public class RuntimeAnimatorController : Object
  {
  }

  public class Animator : Behaviour
  {
    private static readonly uint[] s_crcTable = BuildCrcTable();

    public float speed { get; set; } = 1f;

    /// <summary>The state machine it plays: none unless set.</summary>
    public RuntimeAnimatorController runtimeAnimatorController { get; set; }

    /// <summary>The id of a parameter or state name: the CRC-32 of its UTF-8 bytes, the same on every run.</summary>
    public static int StringToHash(string name)
    {
      uint crc = 0xFFFFFFFFu;
      foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
      {
        crc = s_crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
      }
      return (int)~crc;
    }

    private static uint[] BuildCrcTable()
    {
      var table = new uint[256];
      for (uint i = 0; i < 256; i++)
      {
        uint c = i;
        for (int k = 0; k < 8; k++)
        {
          c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        }
        table[i] = c;
      }
      return table;
    }

    public void SetBool(string name, bool value) { }
    public void SetBool(int id, bool value) { }

    public void SetTrigger(string name) { }
    public void SetTrigger(int id) { }
    public void ResetTrigger(int id) { }

    public void SetInteger(int id, int value) { }

    public void SetFloat(int id, float value) { }

    /// <summary>Would advance the animation by deltaTime seconds; there is none to advance.</summary>
    public void Update(float deltaTime)
    {
    }

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
    {
      return default(AnimatorStateInfo);
    }

    public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
    {
      return default(AnimatorStateInfo);
    }

    /// <summary>The clips playing in the layer: none.</summary>
    public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
    {
      return new AnimatorClipInfo[0];
    }
  }
}
