// Namespaces that the first-commit files import but from which they use nothing: each holds one
// empty internal type so that the using directives compile.
namespace Lorvolin.Bus.Asx.FW.ExceptionLib
{
    internal static class NamespaceHolder
    {
    }
}

namespace Lorvolin.Bus.Asx.FW.UtilLib
{
    internal static class NamespaceHolder
    {
    }
}

namespace Lorvolin.Bus.Asx.Logic.AccountRemoteObject
{
    internal static class NamespaceHolder
    {
    }
}

namespace Lorvolin.Bus.Asx.Logic.NetworkMicRemoteObject
{
    internal static class NamespaceHolder
    {
    }
}

namespace Lorvolin.Bus.Asx.Logic.eqcmn
{
    internal static class NamespaceHolder
    {
    }
}

namespace Lorvolin.Bus.Asx.Logic.Common.Vo
{
    internal static class NamespaceHolder
    {
    }
}

namespace Lorvolin.Bus.Asx.Logic.Equipments.Common.Vo
{
    internal static class NamespaceHolder
    {
    }
}
