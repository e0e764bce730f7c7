using System.Runtime.InteropServices;

namespace TORLAFEN.API.Bases
{
    /// <summary>
    /// Basic classes for API client.
    /// </summary>
    [ComVisible(false)]
    internal class NamespaceDoc
    { }
}
