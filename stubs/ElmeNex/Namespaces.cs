// Stands in for the studio framework namespaces that src only imports.
namespace ElmeNex.Core.Utilities { }
namespace ElmeNex.Core.UI { }
namespace ElmeNex.Core.Data { }
namespace ElmeNex.Core.Audio { }
namespace ElmeNex.Audio { }
namespace ElmeNex.App.Utils { }
namespace ElmeNex.App.Data { }
namespace ElmeNex.Platform.Ads { }
namespace com.snowgies.flow { }
namespace StandardNamespace { }
namespace FrozenPeggle { }
