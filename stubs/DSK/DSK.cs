// Stand-in for the outside library DSK, which can't be had. The code imports the namespace
// (using DSK;) and calls none of its members, so it holds only this marker.
namespace DSK
{
    internal static class Marcador
    {
    }
}
