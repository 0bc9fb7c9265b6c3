// Stand-in for Project Server 2010's communications assembly, which this machine lacks: the
// interface that the administration's channel wrapper is closed over.
namespace Microsoft.Office.Project.Server.Interfaces
{
    public interface ITimeSheet
    {
    }
}

namespace Microsoft.Office.Project.Server.Communications
{
    /// <summary>
    /// Keeps the namespace that the localization imports.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}
