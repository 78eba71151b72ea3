// Replacement of DOTween (DG.Tweening): tweens and sequences driven by a hidden runner on scaled time, only the members the game calls.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only these nine eases exist here, with Linear as value 0, while DOTween's Ease enum is
    /// longer and begins with Unset.
    /// </summary>
    public enum Ease { Linear, OutSine, InOutSine, OutQuad, InOutQuad, InCubic, OutCubic, InBack, OutBack }
    /// <summary>
    /// DOTween also has an Incremental loop type, which this stub lacks.
    /// </summary>
    public enum LoopType { Restart = 0, Yoyo = 1 }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, elapsed;
        internal int loops = 1, loop = -1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool started, complete, killed;

        internal Tween(object target, float duration)
        {
            this.target = target;
            this.duration = duration;
            DOTweenComponent.Add(this);
        }

        internal float Full => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        internal abstract void Startup();
        internal abstract void Apply(float f);
        internal virtual void NewLoop() { }

        internal void Goto(float time)
        {
            if (!started) { started = true; Startup(); }
            int l = duration > 0 ? (int)(time / duration) : 0;
            float f = duration > 0 ? time / duration - l : 1f;
            if (loops >= 0 && l >= loops) { l = loops - 1; f = 1f; }
            if (l != loop) { if (loop >= 0) NewLoop(); loop = l; }
            if (loopType == LoopType.Yoyo && l % 2 == 1) f = 1f - f;
            Apply(f);
        }

        internal void Step(float dt)
        {
            if (TargetGone) { Kill(); return; }
            if (delay > 0) { delay -= dt; if (delay > 0) return; dt = -delay; delay = 0; }
            elapsed += dt;
            Goto(Math.Min(elapsed, Full));
            if (!killed && !complete && elapsed >= Full) Complete();
        }

        internal void Complete()
        {
            complete = true;
            DOTweenComponent.tweens.Remove(this);
            onComplete?.Invoke();
        }

        internal virtual void Kill()
        {
            killed = true;
            DOTweenComponent.tweens.Remove(this);
        }

        internal float Eval(float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return (float)(-0.5 * (Math.Cos(Math.PI * t) - 1));
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : -0.5f * ((2 * t - 1) * (2 * t - 3) - 1);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: t -= 1; return t * t * t + 1;
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                default: return -t * (t - 2);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener(object target, float duration) : base(target, duration) { }
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> get;
        readonly Action<T> set;
        readonly Func<T, T, float, T> lerp;
        readonly T end;
        T start;

        internal ValueTweener(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp) : base(target, duration)
        {
            this.get = get; this.set = set; this.end = end; this.lerp = lerp;
        }

        internal override void Startup() => start = get();
        internal override void Apply(float f) => set(lerp(start, end, Eval(f)));
    }

    public sealed class Sequence : Tween
    {
        sealed class Item { internal float at; internal Tween tween; internal TweenCallback callback; internal bool done; }
        readonly List<Item> items = new List<Item>();

        internal Sequence() : base(null, 0) { ease = Ease.Linear; }

        internal Sequence Add(Tween t, TweenCallback callback, float interval)
        {
            if (t != null)
            {
                DOTweenComponent.tweens.Remove(t);
                if (t.loops < 0) t.loops = 1;
                items.Add(new Item { at = duration + t.delay, tween = t });
                duration += t.delay + t.Full;
                t.delay = 0;
            }
            else if (callback != null) items.Add(new Item { at = duration, callback = callback });
            duration += interval;
            return this;
        }

        internal override void Startup() { }

        internal override void NewLoop()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var it = items[i];
                it.done = false;
                if (it.tween == null) continue;
                it.tween.complete = false;
                if (loopType == LoopType.Restart && it.tween.started && !it.tween.TargetGone) it.tween.Goto(0);
            }
        }

        internal override void Apply(float f)
        {
            float time = Eval(f) * duration;
            for (int i = 0; i < items.Count && !killed; i++)
            {
                var it = items[i];
                if (it.done || time < it.at) continue;
                if (it.callback != null) { it.done = true; it.callback(); continue; }
                var t = it.tween;
                if (t.killed || t.TargetGone) { it.done = true; continue; }
                float local = Math.Min(time - it.at, t.Full);
                t.Goto(local);
                if (local >= t.Full) { it.done = true; t.complete = true; t.onComplete?.Invoke(); }
            }
        }

        internal override void Kill()
        {
            base.Kill();
            foreach (var it in items) if (it.tween != null) it.tween.killed = true;
        }
    }

    public class DOTween
    {
        public static Sequence Sequence() => new Sequence();
    }

    internal sealed class TweenWait : CustomYieldInstruction
    {
        readonly Tween tween;
        internal TweenWait(Tween tween) { this.tween = tween; }
        public override bool keepWaiting => !tween.complete && !tween.killed;
    }

    public static class ShortcutExtensions
    {
        internal static Vector3 LerpV(Vector3 a, Vector3 b, float e) => a + (b - a) * e;
        internal static float LerpF(float a, float b, float e) => a + (b - a) * e;
        static float Angle(float d) { d %= 360f; return d > 180f ? d - 360f : d < -180f ? d + 360f : d; }
        internal static Tweener VectorTween(UnityEngine.Object t, Func<Vector3> g, Action<Vector3> s, Vector3 e, float d) => new ValueTweener<Vector3>(t, g, s, e, d, LerpV);
        internal static Tweener FloatTween(UnityEngine.Object t, Func<float> g, Action<float> s, float e, float d) => new ValueTweener<float>(t, g, s, e, d, LerpF);
        static Vector3 WithX(Vector3 v, float x) { v.x = x; return v; }
        static Vector3 WithY(Vector3 v, float y) { v.y = y; return v; }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            VectorTween(target, () => target.position, v => target.position = v, endValue, duration);
        public static Tweener DOMoveX(this Transform target, float endValue, float duration) =>
            FloatTween(target, () => target.position.x, x => target.position = WithX(target.position, x), endValue, duration);
        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            FloatTween(target, () => target.position.y, y => target.position = WithY(target.position, y), endValue, duration);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            VectorTween(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
            FloatTween(target, () => target.localPosition.x, x => target.localPosition = WithX(target.localPosition, x), endValue, duration);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            FloatTween(target, () => target.localPosition.y, y => target.localPosition = WithY(target.localPosition, y), endValue, duration);
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            new ValueTweener<Vector3>(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration,
                (a, b, e) => a + new Vector3(Angle(b.x - a.x), Angle(b.y - a.y), Angle(b.z - a.z)) * e);
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            VectorTween(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            FloatTween(target, () => target.localScale.y, y => target.localScale = WithY(target.localScale, y), endValue, duration);

        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            int halves = Math.Max(1, numJumps) * 2;
            var s = new Sequence { target = target };
            s.Add(new ValueTweener<Vector3>(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, (a, b, u) =>
            {
                float p = u * halves, h = p - (int)p;
                if ((int)p % 2 == 1) h = 1f - h;
                var v = LerpV(a, b, u);
                v.y += jumpPower * h * (2f - h);
                return v;
            }).SetEase(Ease.Linear), null, 0);
            return s;
        }

        public static int DOKill(this Component target, bool complete = false) => DOTweenComponent.Kill(target, complete);
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            ShortcutExtensions.FloatTween(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);
        public static Tweener DOFillAmount(this Image target, float endValue, float duration) =>
            ShortcutExtensions.FloatTween(target, () => target.fillAmount, a => target.fillAmount = a, Mathf.Clamp01(endValue), duration);
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            ShortcutExtensions.FloatTween(target, () => target.anchoredPosition.x, x => { var p = target.anchoredPosition; p.x = x; target.anchoredPosition = p; }, endValue, duration);
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            ShortcutExtensions.FloatTween(target, () => target.anchoredPosition.y, y => { var p = target.anchoredPosition; p.y = snapping ? Mathf.Round(y) : y; target.anchoredPosition = p; }, endValue, duration);
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            ShortcutExtensions.FloatTween(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops < 0 ? -1 : Math.Max(1, loops);
            t.loopType = loopType;
            return t;
        }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static Sequence Append(this Sequence s, Tween t) => s.Add(t, null, 0);
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.Add(null, callback, 0);
        public static Sequence AppendInterval(this Sequence s, float interval) => s.Add(null, null, interval);
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// Returns the tween untouched, because tweens here run from creation and cannot be paused,
        /// whereas DOTween's Play starts or resumes a paused tween.
        /// </summary>
        public static T Play<T>(this T t) where T : Tween => t;
        public static void Kill(this Tween t) => t.Kill();
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new TweenWait(t);
    }
}

namespace DG.Tweening.Core
{
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        static DOTweenComponent runner;
        internal static readonly List<Tween> tweens = new List<Tween>();

        internal static void Add(Tween t)
        {
            if (runner == null)
            {
                foreach (var old in tweens.ToArray()) old.Kill();
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(t);
        }

        internal static int Kill(object target, bool complete)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!ReferenceEquals(t.target, target) || t.killed || t.complete) continue;
                n++;
                if (complete && t.loops >= 0) { t.elapsed = t.Full; t.delay = 0; t.Goto(t.Full); t.Complete(); }
                else t.Kill();
            }
            return n;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in tweens.ToArray()) if (!t.killed && !t.complete) t.Step(dt);
        }
    }
}
