// Stand-in for the Unity engine: the visual scripting namespaces that some scripts import. The game
// calls nothing in them, so each holds one empty marker type, which a namespace needs to exist.
namespace Unity.VisualScripting
{
    internal static class Marker { }
}

namespace Unity.VisualScripting.Dependencies.NCalc
{
    internal static class Marker { }
}
