// Stand-in for DOTween (DG.Tweening): a tween moves its transform to the end value over its duration as frames
// run, with its ease, then calls its completion callback.
using System;
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        OutSine
    }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        /// <summary>
        /// A tween whose ease is never set runs linearly here, since Ease defaults to its first
        /// member, Linear, while DOTween's default ease is OutQuad; only OutSine gets a curve, and
        /// any other ease would run linearly.
        /// </summary>
        internal Ease Ease;
        internal TweenCallback Completed;
    }

    public abstract class Tweener : Tween
    {
    }

    internal sealed class FloatTweener : Tweener
    {
        internal FloatTweener(float p_duration, Action<float> p_apply) =>
            PlayerLoop.StartCoroutine(Run(p_duration, p_apply));

        private IEnumerator Run(float p_duration, Action<float> p_apply)
        {
            float elapsed = 0;
            while (elapsed < p_duration)
            {
                yield return null;
                elapsed += Time.deltaTime;
                var t = Mathf.Clamp01(elapsed / p_duration);
                p_apply(Ease == Ease.OutSine ? (float)Math.Sin(t * Mathf.PI / 2) : t);
            }

            Completed?.Invoke();
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalRotate(this Transform p_target, Vector3 p_endValue, float p_duration)
        {
            var start = p_target.localEulerAngles;
            var delta = new Vector3(Shortest(p_endValue.x - start.x), Shortest(p_endValue.y - start.y), Shortest(p_endValue.z - start.z));
            return new FloatTweener(p_duration, p_t => p_target.localEulerAngles = start + delta * p_t);
        }

        public static Tweener DOLocalMoveY(this Transform p_target, float p_endValue, float p_duration)
        {
            var start = p_target.localPosition.y;
            return new FloatTweener(p_duration, p_t =>
            {
                var position = p_target.localPosition;
                position.y = Mathf.Lerp(start, p_endValue, p_t);
                p_target.localPosition = position;
            });
        }

        private static float Shortest(float p_degrees) => ((p_degrees % 360 + 540) % 360) - 180;
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T p_tween, Ease p_ease) where T : Tween
        {
            p_tween.Ease = p_ease;
            return p_tween;
        }

        public static T OnComplete<T>(this T p_tween, TweenCallback p_action) where T : Tween
        {
            p_tween.Completed = p_action;
            return p_tween;
        }
    }
}
