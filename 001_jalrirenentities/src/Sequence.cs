/*
 * An empty class with no members, usable only inside its assembly.
 */
namespace jalriren.entities
{
    internal class Sequence { }
}
