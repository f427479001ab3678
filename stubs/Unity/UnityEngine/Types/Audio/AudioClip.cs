// Stands in for Unity's AudioClip: a sound asset without samples (nothing is heard headless); its
// length is 0 s.
namespace UnityEngine
{
  public sealed class AudioClip : Object
  {
    public float length { get { return 0f; } }

    public bool LoadAudioData()
    {
      return true;
    }

    public bool UnloadAudioData()
    {
      return true;
    }
  }
}
