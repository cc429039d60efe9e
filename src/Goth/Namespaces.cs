// Namespaces that files in src/ import but that hold no types of their own; they are declared here
// so those using directives resolve.

namespace Goth.Json
{
}

namespace Goth.Utils
{
}

namespace Goth.Streaming
{
}

namespace Goth.Serialisables
{
}

namespace CoreFramework.Extensions
{
}
