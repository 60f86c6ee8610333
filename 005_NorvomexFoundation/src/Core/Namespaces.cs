// Namespaces of this library that files import without using any of their types.
namespace Norvomex.Foundation.ComponentModel { }
namespace Norvomex.Foundation.Core.Log { }
namespace Norvomex.Foundation.Entity { }
namespace Norvomex.Foundation.Exceptions { }
namespace Norvomex.Foundation.Utilities { }
