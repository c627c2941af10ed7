using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Invoke and coroutine calls of MonoBehaviour that take the method itself instead of its name.
/// </summary>
public static class MonoBehExtensions
{
    private class Scheduled
    {
        public Delegate method;
        public Coroutine coroutine;
        public List<Scheduled> entries;
    }

    private static readonly ConditionalWeakTable<MonoBehaviour, List<Scheduled>> scheduled = new ConditionalWeakTable<MonoBehaviour, List<Scheduled>>();

    /// <summary>
    /// Calls method after time seconds through MonoBehaviour.Invoke by its name, so it runs on an
    /// inactive object too.
    /// </summary>
    public static void Invoke(this MonoBehaviour behaviour, Action method, float time)
    {
        behaviour.Invoke(method.Method.Name, time);
    }

    /// <summary>
    /// Cancels every pending call of method on this behaviour.
    /// </summary>
    public static void CancelInvoke(this MonoBehaviour behaviour, Action method)
    {
        behaviour.CancelInvoke(method.Method.Name);
    }

    public static void Reinvoke(this MonoBehaviour behaviour, Action method, float time)
    {
        behaviour.CancelInvoke(method);
        behaviour.Invoke(method, time);
    }

    /// <summary>
    /// Cancels the pending calls of method, then calls it after time seconds and every repeatRate
    /// seconds after that.
    /// </summary>
    public static void ReinvokeRepeating(this MonoBehaviour behaviour, Action method, float time, float repeatRate)
    {
        behaviour.CancelInvoke(method);
        behaviour.InvokeRepeating(method.Method.Name, time, repeatRate);
    }

    public static Coroutine StartCoroutine(this MonoBehaviour behaviour, Func<IEnumerator> routine)
    {
        return Schedule(behaviour, routine, entry => RunToEnd(entry, routine()));
    }

    /// <summary>
    /// Stops the coroutines started from this method.
    /// </summary>
    public static void StopCoroutine(this MonoBehaviour behaviour, Func<IEnumerator> routine)
    {
        Stop(behaviour, routine);
    }

    public static Coroutine RestartCoroutine(this MonoBehaviour behaviour, Func<IEnumerator> routine)
    {
        Stop(behaviour, routine);
        return behaviour.StartCoroutine(routine);
    }

    private static Coroutine Schedule(MonoBehaviour behaviour, Delegate method, Func<Scheduled, IEnumerator> routine)
    {
        Scheduled entry = new Scheduled { method = method, entries = scheduled.GetOrCreateValue(behaviour) };
        entry.entries.Add(entry);
        entry.coroutine = behaviour.StartCoroutine(routine(entry));
        return entry.coroutine;
    }

    private static void Stop(MonoBehaviour behaviour, Delegate method)
    {
        List<Scheduled> entries;
        if (!scheduled.TryGetValue(behaviour, out entries))
        {
            return;
        }
        foreach (Scheduled entry in entries.FindAll(e => e.method.Equals(method)))
        {
            entries.Remove(entry);
            behaviour.StopCoroutine(entry.coroutine);
        }
    }

    private static IEnumerator RunToEnd(Scheduled entry, IEnumerator routine)
    {
        yield return routine;
        entry.entries.Remove(entry);
    }
}
