/*
 * Void delegates with zero, one or two arguments, raised through Fire.
 */
namespace EventExtensions
{
    public delegate void EventDelegate();

    public delegate void EventDelegate<T>(T arg);

    public delegate void EventDelegate<T1, T2>(T1 arg1, T2 arg2);
}
