// Namespaces the second-generation files import that hold no types of their own.

namespace Norvomex.Helper.AppSystem
{
}

namespace Norvomex.Helper.AppSystem.DataBase
{
}

namespace Norvomex.Services
{
}

namespace Norvomex.Assets.Images
{
}

namespace Norvomex.Utils
{
}
