/*
 * Plain records linking a platform to a bundle name and URL, or to a collection URL.
 */
namespace Pegasus.Model.Content {
  public class AssetBundle {
    public string Platform;
    public string Name;
    public string AssetBundleUrl;
  }

  public class AssetBundleCollection {
    public string Platform;
    public string CollectionUrl;
  }
}
