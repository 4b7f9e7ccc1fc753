// Namespaces that the pages import and that hold nothing they use.
namespace InstInterface.OS
{
}

namespace InstInterface.Actions
{
}

namespace InstHostWpf.Resources
{
}
