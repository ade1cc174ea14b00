/*
 * An error carried back to a screen in a JSON answer (the Exception itself does not serialise).
 */
namespace jalriren.services.core.Helpers
{
    public class Exception2
    {
        public string Message { get; set; }
    }
}
