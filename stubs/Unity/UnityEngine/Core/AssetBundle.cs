// Stands in for Unity's UnityEngine.AssetBundle. There are no bundle files: a bundle "loaded" from any path is an
// empty one whose assets are what Resources.Load gives for the same name (a ScriptableObject of that type name, or
// a blank prefab).

namespace UnityEngine
{
  public class AssetBundle : Object
  {
    public static AssetBundle LoadFromFile(string path)
    {
      return new AssetBundle { name = System.IO.Path.GetFileName(path) };
    }

    public AssetBundleRequest LoadAssetAsync(string name)
    {
      return new AssetBundleRequest(Resources.Load(name));
    }

    public void Unload(bool unloadAllLoadedObjects)
    {
      Destroy(this);
    }
  }
}
