// Stand-in for the Android host (Mono.Android), which is not built here. It holds only the
// namespaces that the library's usings name, and the one member that Core/Resource.cs calls.
namespace Android.Content { }
namespace Android.Net { }
namespace Android.OS { }
namespace Android.Preferences { }
namespace Android.Views { }
namespace Android.Widget { }

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>On the device this fixes up the resource ids; here the ids are already final.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
