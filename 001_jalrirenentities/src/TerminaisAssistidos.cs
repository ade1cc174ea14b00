/*
 * An empty public class with no fields, properties or methods.
 */
namespace jalriren.entities
{
    public class TerminaisAssistidos
    {
    }
}
