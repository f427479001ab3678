// Namespaces of Unity modules and plug-ins that src/ imports without using any of their types
// (UnityEngine.Networking, .Rendering, .Serialization, .Assertions, .AI; Spine, I2 Localization,
// Pixel Crushers, SceneReference, MiniJSON, Stores, Unity Analytics service, sqlite3 for Unity):
// each holds one internal placeholder type, since a namespace with no type in it does not exist
// outside this assembly.
namespace UnityEngine.Networking { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Rendering { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Serialization { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Assertions { internal static class NamespacePlaceholder { } }
namespace UnityEngine.AI { internal static class NamespacePlaceholder { } }
namespace Spine.Unity { internal static class NamespacePlaceholder { } }
namespace I2.Loc { internal static class NamespacePlaceholder { } }
namespace PixelCrushers { internal static class NamespacePlaceholder { } }
namespace RoboRyanTron.SceneReference { internal static class NamespacePlaceholder { } }
namespace MiniJSON { internal static class NamespacePlaceholder { } }
namespace Stores { internal static class NamespacePlaceholder { } }
namespace UnityAnalyticsService { internal static class NamespacePlaceholder { } }
namespace Sqlite3Unity3d { internal static class NamespacePlaceholder { } }
