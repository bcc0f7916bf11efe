// Stand-in for the host inventory system: namespaces that src/ imports and that hold nothing it
// uses. A namespace reaches another assembly only with a type in it, so each holds an empty one.
namespace FASTER.Application.Security { internal static class NamespaceMarker { } }
namespace FASTER.Business.Validation { internal static class NamespaceMarker { } }
namespace FASTER.BusinessObject.Validation { internal static class NamespaceMarker { } }
namespace FASTER.Business.Vendor.Criteria { internal static class NamespaceMarker { } }
