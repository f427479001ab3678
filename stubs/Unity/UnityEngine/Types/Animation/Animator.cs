// Stands in for Unity's Animator: no animation is played headless; the parameters set on it are stored
// (triggers stay set until ResetTrigger, as there is no state machine to use them up) and can be read back.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
  public enum AnimatorControllerParameterType
  {
    Float = 1,
    Int = 3,
    Bool = 4,
    Trigger = 9,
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

  public class Animator : Behaviour
  {
    private static readonly uint[] s_crcTable = BuildCrcTable();

    /// <summary>A parameter value by id. Kept in a list of structs so that Instantiate copies it per animator.</summary>
    private struct Parameter
    {
      public int Id;
      public object Value;
    }

    private List<Parameter> _parameters = new List<Parameter>();

    public float speed { get; set; } = 1f;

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

    private void Set(int id, object value)
    {
      int index = _parameters.FindIndex(p => p.Id == id);
      if (index < 0)
      {
        _parameters.Add(new Parameter { Id = id, Value = value });
      }
      else
      {
        _parameters[index] = new Parameter { Id = id, Value = value };
      }
    }

    private T Get<T>(int id)
    {
      int index = _parameters.FindIndex(p => p.Id == id);
      return index >= 0 && _parameters[index].Value is T value ? value : default(T);
    }

    public void SetBool(string name, bool value) { Set(StringToHash(name), value); }
    public void SetBool(int id, bool value) { Set(id, value); }
    public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
    public bool GetBool(int id) { return Get<bool>(id); }

    public void SetTrigger(string name) { Set(StringToHash(name), true); }
    public void SetTrigger(int id) { Set(id, true); }
    public void ResetTrigger(string name) { Set(StringToHash(name), false); }
    public void ResetTrigger(int id) { Set(id, false); }

    public void SetInteger(string name, int value) { Set(StringToHash(name), value); }
    public void SetInteger(int id, int value) { Set(id, value); }
    public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
    public int GetInteger(int id) { return Get<int>(id); }

    public void SetFloat(string name, float value) { Set(StringToHash(name), value); }
    public void SetFloat(int id, float value) { Set(id, value); }
    public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
    public float GetFloat(int id) { return Get<float>(id); }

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
