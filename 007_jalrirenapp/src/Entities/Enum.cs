/*
 * Holder of the entities' support enums, imported whole (using static) by the security
 * controller; it uses none of them.
 */
namespace jalriren.entities.support
{
    public static class Enum
    {
    }
}
