// Namespaces that files import and that hold no class of this project yet.
namespace Bellario.Elementos
{
}

namespace Bellario.Models
{
}
