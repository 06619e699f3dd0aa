// Stand-in for the Unity engine: placeholders so `using UnityEngine.U2D;` and `using UnityEngine.Assertions;` compile.
namespace UnityEngine.U2D
{
    internal static class U2DPlaceholder { }
}

namespace UnityEngine.Assertions
{
    internal static class AssertionsPlaceholder { }
}
