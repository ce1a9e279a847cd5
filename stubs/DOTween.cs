// Stand-in for DOTween (DG.Tweening): the fade of a CanvasGroup over the engine's time, and the
// yield instruction that waits for it.
using UnityEngine;

namespace DG.Tweening
{
    public class Tween
    {
        internal CanvasGroup target;
        internal float from, to, start, duration;
        internal bool complete;

        internal void Tick()
        {
            if (!target) { complete = true; return; }
            float t = duration > 0f ? Mathf.Clamp01((Time.time - start) / duration) : 1f;
            target.alpha = Mathf.Lerp(from, to, t);
            complete = t >= 1f;
        }

        public YieldInstruction WaitForCompletion() => new YieldInstruction { keepWaiting = () => !complete };
    }

    public static class ShortcutExtensions
    {
        public static Tween DOFade(this CanvasGroup target, float endValue, float duration)
        {
            var tween = new Tween { target = target, from = target.alpha, to = endValue, start = Time.time, duration = duration };
            Host.tweens.Add(tween);
            return tween;
        }
    }
}
