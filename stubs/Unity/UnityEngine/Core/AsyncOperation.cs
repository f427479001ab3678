// Stands in for Unity's UnityEngine.AsyncOperation (scene loads, UnloadUnusedAssets) and AssetBundleRequest.

namespace UnityEngine
{
  public class AsyncOperation : YieldInstruction
  {
    public bool isDone { get; private set; }

    public float progress { get; internal set; }

    public bool allowSceneActivation { get; set; } = true;

    /// <summary>Stand-in only: ends the operation (progress 1).</summary>
    public void Complete()
    {
      progress = 1f;
      isDone = true;
    }
  }

  public class AssetBundleRequest : AsyncOperation
  {
    /// <summary>Stand-in only: a request already done, carrying the given asset(s).</summary>
    public AssetBundleRequest(Object asset, Object[] allAssets = null)
    {
      this.asset = asset;
      this.allAssets = allAssets ?? (asset == null ? new Object[0] : new[] { asset });
      Complete();
    }

    public Object asset { get; }

    public Object[] allAssets { get; }
  }
}
