// Namespaces the client's files import that hold no types of their own.

namespace Norvomex.Widget
{
}

namespace Norvomex.View.Widget
{
}

namespace Norvomex.UIControl.Common
{
}

namespace Norvomex.Policy
{
}

namespace Norvomex.Wlan.Module
{
}

namespace DevCapture.UserControl
{
}

namespace Norvomex.Foundation.Stream
{
}

namespace Norvomex.Foundation.Exceptions
{
}

namespace Norvomex.Foundation.Entity
{
}

namespace Norvomex.Foundation.Utilities
{
}

namespace Norvomex.Foundation.Core.Log
{
}
