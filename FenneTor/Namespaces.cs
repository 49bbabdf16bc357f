// Namespaces that files import but that hold nothing yet.
namespace FenneTor.Base
{
}

namespace FenneTor.Factories
{
}

namespace FenneTor.Helpers.EqualityComparer
{
}

namespace FenneTor.Styles
{
}

namespace FenneTor.Services
{
}
