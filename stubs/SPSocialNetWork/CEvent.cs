// Stand-in for the event object of the SPSocialNetWork plugins' event dispatcher (CEvent), the
// argument of src/GoogleBilling.cs's DataEventHandlerFunction. Nothing in src/ reads its members.
public class CEvent
{
}
