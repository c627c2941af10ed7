/*
 * Each Fire overload matches one EventDelegate shape and calls the handler with its arguments,
 * doing nothing when the handler is null, so callers need no null check.
 */
namespace EventExtensions
{
    /// <summary>
    /// Raises an event only when it has listeners.
    /// </summary>
    public static class EventExtensions
    {
        public static void Fire(this EventDelegate handler)
        {
            // The handler is a parameter, so the check and the call see the same delegate even if
            // the event field changes in between.
            if (handler != null)
            {
                handler();
            }
        }

        public static void Fire<T>(this EventDelegate<T> handler, T arg)
        {
            if (handler != null)
            {
                handler(arg);
            }
        }

        public static void Fire<T1, T2>(this EventDelegate<T1, T2> handler, T1 arg1, T2 arg2)
        {
            if (handler != null)
            {
                handler(arg1, arg2);
            }
        }
    }
}
