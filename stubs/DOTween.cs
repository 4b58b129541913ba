// Stand-in for DOTween (DG.Tweening): the tweens the game starts, driven by the engine's frames through a
// hidden "[DOTween]" object. A tween moves its value linearly (or along the AnimationCurve given to SetEase)
// from the value read when it starts to the given one; punch tweens swing and end where they began.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutBack, InBack, InOutQuart, OutCirc }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast }

    public class Tweener
    {
        internal Component target;
        internal Action<float> apply;
        internal Action from;
        internal TweenCallback onComplete;
        TweenCallback onUpdate;
        float duration, delay, elapsed;
        int loops = 1;
        LoopType loopType;
        AnimationCurve curve;

        internal Tweener(Component target, float duration)
        {
            this.target = target;
            this.duration = duration;
        }

        /// <summary>
        /// The ease is ignored here, so a tween without a curve moves linearly. DOTween applies the
        /// chosen ease, and its default ease is OutQuad, not linear.
        /// </summary>
        public Tweener SetEase(Ease ease) { return this; }
        public Tweener SetEase(AnimationCurve animationCurve) { curve = animationCurve; return this; }
        public Tweener SetDelay(float seconds) { delay = seconds; return this; }
        /// <summary>
        /// Ignored here. In DOTween, true makes the tween run on unscaled time, independent of
        /// Time.timeScale.
        /// </summary>
        public Tweener SetUpdate(bool isIndependentUpdate) { return this; }
        public Tweener OnUpdate(TweenCallback action) { onUpdate = action; return this; }
        public Tweener OnComplete(TweenCallback action) { onComplete = action; return this; }
        public Tweener From() { from(); return this; }

        public Tweener SetLoops(int count, LoopType type = LoopType.Restart)
        {
            loops = count;
            loopType = type;
            return this;
        }

        /// <summary>Advances the tween; true when its last loop has ended.</summary>
        internal bool Step(float dt)
        {
            elapsed += dt;
            float time = elapsed - delay;
            if (time < -0.0001f)
            {
                return false;
            }
            int loop = (int)Math.Floor(time / duration + 0.0001f);
            bool done = loops >= 0 && loop >= loops;
            float p = done ? 1 : Math.Max(0, time / duration - loop);
            if (done)
            {
                loop = loops - 1;
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
            {
                p = 1 - p;
            }
            if (curve != null)
            {
                p = curve.Evaluate(p);
            }
            apply(loopType == LoopType.Incremental ? loop + p : p);
            onUpdate?.Invoke();
            return done;
        }
    }

    /// <summary>The hidden object's component: advances every running tween each frame.</summary>
    class TweenRunner : MonoBehaviour
    {
        static TweenRunner runner;
        readonly List<Tweener> tweens = new List<Tweener>();

        internal static List<Tweener> Tweens
        {
            get
            {
                if (runner == null)
                {
                    runner = new GameObject("[DOTween]").AddComponent<TweenRunner>();
                }
                return runner.tweens;
            }
        }

        void Update()
        {
            foreach (Tweener t in tweens.ToList())
            {
                if (!tweens.Contains(t))
                {
                    continue;
                }
                if (t.target == null)
                {
                    tweens.Remove(t);
                }
                else if (t.Step(Time.deltaTime) && tweens.Remove(t))
                {
                    t.onComplete?.Invoke();
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>A tween of one value of the target; the start is read when it starts unless From() set it.
        /// lerp(start, end, t) gives the value at progress t (t goes past 1 for Incremental loops).</summary>
        static Tweener To<T>(Component target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            T start = default;
            bool begun = false;
            var tween = new Tweener(target, duration);
            tween.apply = t =>
            {
                if (!begun)
                {
                    begun = true;
                    start = get();
                }
                set(lerp(start, end, t));
            };
            tween.from = () =>
            {
                begun = true;
                start = end;
                end = get();
                set(start);
            };
            TweenRunner.Tweens.Add(tween);
            return tween;
        }

        static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
        static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return a + (b - a) * t; }
        static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }

        static Color Lerp(Color a, Color b, float t)
        {
            return new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));
        }

        /// <summary>Euler angles, each axis the shortest way round.</summary>
        static Vector3 Turn(Vector3 a, Vector3 b, float t)
        {
            Func<float, float> shortest = d => d - 360f * (float)Math.Round(d / 360f);
            return a + new Vector3(shortest(b.x - a.x), shortest(b.y - a.y), shortest(b.z - a.z)) * t;
        }

        /// <summary>A punch: swings about the start with a shrinking wave and ends at it.</summary>
        static Tweener Punch(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            return To(target, get, set, punch, duration, (a, b, t) =>
            {
                float wave = (float)Math.Sin(Math.PI * vibrato * t) * (1 - t);
                return a + b * (wave < 0 ? wave * elasticity : wave);
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerp);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, () => target.position, v => target.position = v, endValue, duration, Lerp);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Lerp);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return To(target, () => target.localPosition.y, v => target.localPosition.y = v, endValue, duration, Lerp);
        }

        /// <summary>Moves by a delta, adding only its own change each step, so that moves at once add up.</summary>
        public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration)
        {
            Vector3 moved = Vector3.zero;
            return To(target, () => moved, v =>
            {
                target.position += v - moved;
                moved = v;
            }, byValue, duration, Lerp);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, () => target.rotation.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration, Turn);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return To(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, Turn);
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return Punch(target, () => target.localEulerAngles, v => target.localEulerAngles = v, punch, duration, vibrato, elasticity);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return Punch(target, () => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return To(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, Lerp);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return To(target, () => target.color.a, v => target.color.a = v, endValue, duration, Lerp);
        }

        public static Tweener DOFade(this Outline target, float endValue, float duration)
        {
            return To(target, () => target.effectColor.a, v => target.effectColor.a = v, endValue, duration, Lerp);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return To(target, () => target.color, v => target.color = v, endValue, duration, Lerp);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return To(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration, Lerp);
        }

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration)
        {
            return To(target, () => target.horizontalNormalizedPosition, v => target.horizontalNormalizedPosition = v, endValue, duration, Lerp);
        }

        /// <summary>Stops the tweens of this very component without completing them.</summary>
        public static void DOKill(this Component target)
        {
            TweenRunner.Tweens.RemoveAll(t => ReferenceEquals(t.target, target));
        }

        public static void DOPause(this Component target)
        {
            // Pausing kills the tweens here, so they never resume or complete. DOTween's DOPause
            // keeps them so they can be resumed with DOPlay.
            target.DOKill();
        }
    }
}
