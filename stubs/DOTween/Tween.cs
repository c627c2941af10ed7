// Stands in for DOTween (DG.Tweening): tweens and sequences that run on the engine stand-in's
// frame loop. Every ease runs as linear.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only two eases are listed; DOTween's Ease has many more, such as InOutQuad and OutBounce.
    /// </summary>
    public enum Ease
    {
        Linear,
        OutBack
    }

    /// <summary>
    /// DOTween also has Verbose and ErrorsOnly; only Default is listed here.
    /// </summary>
    public enum LogBehaviour
    {
        Default
    }

    /// <summary>
    /// Carries only a target, a delay, an end callback and forward playback; DOTween's tweens also
    /// support loops, pausing, rewinding and time scale, and none of these exist here.
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal TweenCallback onComplete;
        internal bool active = true;
        private bool completed;
        private float position;

        internal abstract float Duration { get; }

        internal float Span
        {
            get { return delay + Duration; }
        }

        /// <summary>Moves to a point of the timeline (delay included), only forward.</summary>
        internal void Goto(float pos)
        {
            if (pos < delay || completed)
            {
                return;
            }
            Apply(Math.Min(pos - delay, Duration));
            if (pos >= Span)
            {
                completed = true;
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        internal abstract void Apply(float time);

        /// <summary>Advances a top-level tween; true once it is done.</summary>
        internal bool Advance(float deltaTime)
        {
            position += deltaTime;
            Goto(Math.Min(position, Span));
            return completed;
        }

        internal void Complete(bool withCallbacks)
        {
            if (!withCallbacks)
            {
                onComplete = null;
            }
            Goto(Span);
        }
    }

    public sealed class Tweener : Tween
    {
        private readonly float duration;
        private readonly Func<Action<float>> start;
        private Action<float> setProgress;

        internal Tweener(object target, float duration, Func<Action<float>> start)
        {
            this.target = target;
            this.duration = duration;
            this.start = start;
        }

        internal override float Duration
        {
            get { return duration; }
        }

        internal override void Apply(float time)
        {
            if (setProgress == null)
            {
                setProgress = start();
            }
            setProgress(duration > 0 ? time / duration : 1f);
        }
    }

    /// <summary>
    /// Offers only Append, Join, AppendInterval and AppendCallback; DOTween's Sequence also has
    /// Prepend, Insert and InsertCallback.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private readonly List<float> starts = new List<float>();
        private readonly List<Tween> tweens = new List<Tween>();
        private readonly List<TweenCallback> callbacks = new List<TweenCallback>();
        private readonly List<bool> called = new List<bool>();
        private float end;
        private float lastStart;

        internal override float Duration
        {
            get { return end; }
        }

        internal Sequence Add(float at, Tween tween, TweenCallback callback)
        {
            if (tween != null)
            {
                DOTween.running.Remove(tween);
                end = Math.Max(end, at + tween.Span);
            }
            starts.Add(at);
            tweens.Add(tween);
            callbacks.Add(callback);
            called.Add(false);
            lastStart = at;
            return this;
        }

        public Sequence Append(Tween tween)
        {
            return Add(end, tween, null);
        }

        public Sequence Join(Tween tween)
        {
            return Add(lastStart, tween, null);
        }

        public Sequence AppendInterval(float interval)
        {
            end += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return Add(end, null, callback);
        }

        internal override void Apply(float time)
        {
            for (int i = 0; i < starts.Count && active; i++)
            {
                if (time < starts[i])
                {
                    continue;
                }
                if (tweens[i] != null)
                {
                    tweens[i].Goto(time - starts[i]);
                }
                else if (!called[i])
                {
                    called[i] = true;
                    callbacks[i]();
                }
            }
        }
    }
}
