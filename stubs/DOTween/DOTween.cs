// Stands in for DOTween (DG.Tweening): the static entry and the tween runner, driven by the
// engine stand-in's frame loop (Engine.FrameUpdate).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal static readonly List<Tween> running = new List<Tween>();
        private static bool hooked;
        private static bool useSafeMode = true;

        public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour)
        {
            // recycleAllByDefault and logBehaviour are ignored here and only the safe-mode flag is
            // kept, whereas DOTween applies both settings.
            DOTween.useSafeMode = useSafeMode;
            Hook();
        }

        public static Sequence Sequence()
        {
            return Run(new Sequence());
        }

        public static Tweener To(Action<float> setter, float startValue, float endValue, float duration)
        {
            return Run(new Tweener(null, duration, () => p => setter(startValue + (endValue - startValue) * p)));
        }

        /// <summary>Sends every running tween of this target to its end; returns how many.</summary>
        public static int Complete(object target, bool withCallbacks = false)
        {
            int count = 0;
            foreach (Tween tween in running.ToArray())
            {
                if (tween.active && tween.target == target)
                {
                    tween.Complete(withCallbacks);
                    Kill(tween);
                    count++;
                }
            }
            return count;
        }

        internal static T Run<T>(T tween) where T : Tween
        {
            Hook();
            running.Add(tween);
            return tween;
        }

        internal static void Kill(Tween tween)
        {
            tween.active = false;
            running.Remove(tween);
        }

        private static void Hook()
        {
            if (!hooked)
            {
                hooked = true;
                Engine.FrameUpdate += Update;
            }
        }

        private static void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (Tween tween in running.ToArray())
            {
                if (!tween.active)
                {
                    continue;
                }
                if (useSafeMode && tween.target is UnityEngine.Object unityTarget && unityTarget == null)
                {
                    Kill(tween);
                    continue;
                }
                try
                {
                    if (tween.Advance(deltaTime))
                    {
                        Kill(tween);
                    }
                }
                catch (Exception e) when (useSafeMode)
                {
                    Debug.LogWarning("DOTween: a tween was killed after an error: " + e.Message);
                    Kill(tween);
                }
            }
        }
    }
}
