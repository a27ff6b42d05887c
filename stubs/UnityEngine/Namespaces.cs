// Stand-in for Unity engine namespaces and types that the scripts only name in using lines (a namespace needs one type to exist in the assembly).
namespace UnityEngine
{
    // Named by `using static UnityEngine.GraphicsBuffer`; nothing of it is used.
    public sealed class GraphicsBuffer { }
}

namespace UnityEngine.Rendering
{
    public static class VirtualTexturing
    {
        // Named by `using static UnityEngine.Rendering.VirtualTexturing.Debugging`; nothing of it is used.
        public static class Debugging { }
    }
}

namespace UnityEngine.Windows
{
    // Named by the alias `File = UnityEngine.Windows.File`; nothing of it is used.
    public static class File { }
}

namespace UnityEngine.Profiling { internal static class NamespaceAnchor { } }
namespace UnityEngine.UIElements { internal static class NamespaceAnchor { } }
namespace UnityEngine.TextCore { internal static class NamespaceAnchor { } }
namespace UnityEngine.PlayerLoop { internal static class NamespaceAnchor { } }
namespace UnityEngine.Jobs { internal static class NamespaceAnchor { } }
namespace UnityEngine.Device { internal static class NamespaceAnchor { } }
namespace UnityEngine.Animations { internal static class NamespaceAnchor { } }
namespace UnityEngine.Android { internal static class NamespaceAnchor { } }
namespace UnityEngine.AI { internal static class NamespaceAnchor { } }
namespace UnityEngine.Experimental.Rendering.Universal { internal static class NamespaceAnchor { } }

namespace UnityEngine
{
    // Named by the alias `HideFlags = UnityEngine.HideFlags`; no value is used.
    public enum HideFlags { None = 0 }
}
