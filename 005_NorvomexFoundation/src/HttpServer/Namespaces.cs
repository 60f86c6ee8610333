// Namespaces that files of this library import without using any of their types.
namespace Cluster.Collections { }
namespace Norvomex.Foundation.Helpers { }
namespace Norvomex.Foundation.Managers { }
namespace Norvomex.Foundation.Messages { }
namespace Norvomex.Foundation.Storages { }
