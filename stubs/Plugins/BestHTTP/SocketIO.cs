// Stand-in for BestHTTP's BestHTTP.SocketIO namespace, which the game imports without using any of its types.
namespace BestHTTP.SocketIO
{
    internal static class NamespaceMark
    {
    }
}
