// Stand-in for namespaces that the game's scripts import but use nothing of: Steamworks
// (Steamworks.NET), Rewired, and the console-platform Hedgehog.* libraries. Each namespace holds one
// internal placeholder type so that its `using` directive compiles.
namespace Steamworks { internal static class SteamworksImportPlaceholder { } }
namespace Rewired { internal static class RewiredImportPlaceholder { } }
namespace Hedgehog { internal static class HedgehogImportPlaceholder { } }
namespace Hedgehog.Data { internal static class HedgehogDataImportPlaceholder { } }
namespace Hedgehog.Items.Templates { internal static class HedgehogItemsTemplatesImportPlaceholder { } }
namespace Hedgehog.Networking { internal static class HedgehogNetworkingImportPlaceholder { } }
namespace Hedgehog.Shared { internal static class HedgehogSharedImportPlaceholder { } }
namespace Hedgehog.Shared.Controllers { internal static class HedgehogSharedControllersImportPlaceholder { } }
namespace Hedgehog.Shared.Telemetry { internal static class HedgehogSharedTelemetryImportPlaceholder { } }
namespace Hedgehog.UI { internal static class HedgehogUIImportPlaceholder { } }
namespace Hedgehog.UI.UI { internal static class HedgehogUIUIImportPlaceholder { } }
namespace Hedgehog.Utility { internal static class HedgehogUtilityImportPlaceholder { } }
