// Stands in for DOTween (DG.Tweening): the settings, control and shortcut extensions that the
// scripts call. Shortcut tweens read their start value when they start, after any delay.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static T SetDelay<T>(this T tween, float delay) where T : Tween
        {
            tween.delay = delay;
            return tween;
        }

        /// <summary>
        /// Returns the tween untouched, dropping the ease argument, whereas DOTween stores the ease
        /// and uses it to shape the progress of each step.
        /// </summary>
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        public static T Play<T>(this T tween) where T : Tween
        {
            return tween;
        }

        public static bool IsActive(this Tween tween)
        {
            return tween != null && tween.active;
        }

        /// <summary>
        /// Gives the same answer as IsActive because this stub has no pausing; DOTween's IsPlaying
        /// is false for a tween that is paused or already complete but not yet killed.
        /// </summary>
        public static bool IsPlaying(this Tween tween)
        {
            return tween.IsActive();
        }

        /// <summary>Stops the tween; with complete it first jumps to its end and calls back.</summary>
        public static void Kill(this Tween tween, bool complete = false)
        {
            if (!tween.IsActive())
            {
                return;
            }
            if (complete)
            {
                tween.Complete(true);
            }
            DOTween.Kill(tween);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform transform, Vector3 endValue, float duration)
        {
            return DOTween.Run(new Tweener(transform, duration, () =>
            {
                Vector3 from = transform.localScale;
                return p => transform.localScale = Vector3.Lerp(from, endValue, p);
            }));
        }

        public static Tweener DOScale(this Transform transform, float endValue, float duration)
        {
            return transform.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOLocalMoveX(this Transform transform, float endValue, float duration)
        {
            return DOTween.Run(new Tweener(transform, duration, () =>
            {
                float from = transform.localPosition.x;
                return p =>
                {
                    Vector3 position = transform.localPosition;
                    position.x = Mathf.Lerp(from, endValue, p);
                    transform.localPosition = position;
                };
            }));
        }

        public static Tweener DOLocalMoveY(this Transform transform, float endValue, float duration)
        {
            return DOTween.Run(new Tweener(transform, duration, () =>
            {
                float from = transform.localPosition.y;
                return p =>
                {
                    Vector3 position = transform.localPosition;
                    position.y = Mathf.Lerp(from, endValue, p);
                    transform.localPosition = position;
                };
            }));
        }

        public static Tweener DOColor(this SpriteRenderer renderer, Color endValue, float duration)
        {
            return DOTween.Run(new Tweener(renderer, duration, () =>
            {
                Color from = renderer.color;
                return p => renderer.color = Color.Lerp(from, endValue, p);
            }));
        }
    }
}
