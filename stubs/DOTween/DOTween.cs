// Replacement for the DOTween tween library (DG.Tweening): tweens move their target each frame on
// scaled time, driven by a hidden kept MonoBehaviour. Only what the scripts call.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InCubic, InOutBack }

    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool active = true, paused, startedUp;

        protected Tween(object target, float duration)
        {
            this.target = target;
            this.duration = duration;
            DOTween.Add(this);
        }

        public void Pause() { paused = true; }
        public void Kill(bool complete = false)
        {
            if (!active) return;
            active = false;
            if (complete) { Apply(1, 1); onComplete?.Invoke(); }
        }

        protected abstract void Startup();
        protected abstract void Apply(float eased, float raw);

        internal void Update(float deltaTime)
        {
            if (!active || paused) return;
            if (target is UnityEngine.Object o && o == null) { active = false; return; }
            if (!startedUp) { startedUp = true; Startup(); }
            elapsed += deltaTime;
            float t = duration <= 0 ? 1 : Math.Min(1, elapsed / duration);
            Apply(Evaluate(ease, t), t);
            if (t >= 1)
            {
                active = false;
                onComplete?.Invoke();
            }
        }

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2 - t);
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                case Ease.InCubic: return t * t * t;
                case Ease.InOutBack:
                    const float s = 1.70158f * 1.525f;
                    return t < 0.5f
                        ? (2 * t) * (2 * t) * ((s + 1) * 2 * t - s) / 2
                        : ((2 * t - 2) * (2 * t - 2) * ((s + 1) * (2 * t - 2) + s) + 2) / 2;
                default: return t;
            }
        }
    }

    /// <summary>A tween of one value from what it is at the first update to an end value.</summary>
    public class Tweener : Tween
    {
        readonly Func<Action<float>> setup;
        Action<float> apply;

        internal Tweener(object target, float duration, Func<Action<float>> setup) : base(target, duration) { this.setup = setup; }
        protected override void Startup() { apply = setup(); }
        protected override void Apply(float eased, float raw) { if (apply == null) Startup(); apply(eased); }
    }

    /// <summary>DOJump's arc: straight towards the end, lifted by jumpPower over each of numJumps.</summary>
    public class Sequence : Tween
    {
        readonly Transform transform;
        readonly Vector3 end;
        readonly float power;
        readonly int jumps;
        Vector3 start;

        /// <summary>
        /// In DOTween a Sequence is a container that chains other tweens. Here it can only play
        /// DOJump's arc, with no Append, Join or Insert.
        /// </summary>
        internal Sequence(Transform transform, Vector3 end, float power, int jumps, float duration) : base(transform, duration)
        {
            this.transform = transform;
            this.end = end;
            this.power = power;
            this.jumps = Math.Max(1, jumps);
        }

        protected override void Startup() { start = transform.position; }

        protected override void Apply(float eased, float raw)
        {
            if (!startedUp) { startedUp = true; Startup(); }
            var position = Vector3.Lerp(start, end, eased);
            if (raw < 1) position.y += power * Mathf.Sin(Mathf.PI * (raw * jumps % 1));
            transform.position = position;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DG.Tweening.Core.DOTweenComponent driver;

        public static void Init()
        {
            if (driver != null) return;
            var holder = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(holder);
            driver = holder.AddComponent<DG.Tweening.Core.DOTweenComponent>();
        }

        internal static void Add(Tween tween) { Init(); tweens.Add(tween); }

        internal static void Update(float deltaTime)
        {
            foreach (var tween in tweens.ToArray()) tween.Update(deltaTime);
            tweens.RemoveAll(t => !t.active);
        }

        /// <summary>Stops, without completing, the tween given or the tweens of the target given.</summary>
        public static int Kill(object targetOrTween, bool complete = false)
        {
            int count = 0;
            foreach (var tween in tweens.ToArray())
                if (tween.active && (tween == targetOrTween || Equals(tween.target, targetOrTween))) { tween.Kill(complete); count++; }
            return count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static Tweener To(object target, float duration, Func<Action<float>> setup) { return new Tweener(target, duration, setup); }

        public static Tweener DOMove(this Transform t, Vector3 to, float duration) { return To(t, duration, () => { var s = t.position; return e => t.position = Vector3.Lerp(s, to, e); }); }
        public static Tweener DOMoveX(this Transform t, float to, float duration) { return To(t, duration, () => { var s = t.position.x; return e => { var p = t.position; p.x = s + (to - s) * e; t.position = p; }; }); }
        public static Tweener DOMoveY(this Transform t, float to, float duration) { return To(t, duration, () => { var s = t.position.y; return e => { var p = t.position; p.y = s + (to - s) * e; t.position = p; }; }); }
        public static Tweener DOMoveZ(this Transform t, float to, float duration) { return To(t, duration, () => { var s = t.position.z; return e => { var p = t.position; p.z = s + (to - s) * e; t.position = p; }; }); }
        public static Tweener DOScale(this Transform t, Vector3 to, float duration) { return To(t, duration, () => { var s = t.localScale; return e => t.localScale = Vector3.Lerp(s, to, e); }); }
        /// <summary>
        /// The mode is ignored and the Euler angles are lerped component by component, so turning
        /// from 350 to 10 degrees goes the long way round, through 180. DOTween's Fast mode takes
        /// the 20-degree shortest way.
        /// </summary>
        public static Tweener DORotate(this Transform t, Vector3 to, float duration, RotateMode mode = RotateMode.Fast) { return To(t, duration, () => { var s = t.eulerAngles; return e => t.eulerAngles = Vector3.Lerp(s, to, e); }); }
        public static Sequence DOJump(this Transform t, Vector3 to, float jumpPower, int numJumps, float duration) { return new Sequence(t, to, jumpPower, numJumps, duration); }
        public static Tweener DOFillAmount(this Image image, float to, float duration) { return To(image, duration, () => { var s = image.fillAmount; return e => image.fillAmount = s + (to - s) * e; }); }
        public static Tweener DOColor(this Image image, Color to, float duration) { return To(image, duration, () => { var s = image.color; return e => image.color = Color.Lerp(s, to, e); }); }
        public static Tweener DOFade(this Image image, float to, float duration) { return To(image, duration, () => { var s = image.color; return e => { var c = image.color; c.a = s.a + (to - s.a) * e; image.color = c; }; }); }
        public static Tweener DOFade(this TextMeshProUGUI text, float to, float duration) { return To(text, duration, () => { var s = text.color; return e => { var c = text.color; c.a = s.a + (to - s.a) * e; text.color = c; }; }); }

        /// <summary>
        /// vibrato and randomness are ignored here: each frame picks a fresh uniform offset within
        /// strength, fading linearly. DOTween uses vibrato to set how often the shake changes and
        /// randomness to set how far its direction may vary.
        /// </summary>
        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90) { return Shake(t, duration, strength, () => t.localPosition, v => t.localPosition = v); }
        public static Tweener DOShakeRotation(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90) { return Shake(t, duration, strength, () => t.eulerAngles, v => t.eulerAngles = v); }
        public static Tweener DOShakeScale(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90) { return Shake(t, duration, strength, () => t.localScale, v => t.localScale = v); }

        /// <summary>Random offsets within strength, fading out, ending where it started.</summary>
        static Tweener Shake(Transform t, float duration, Vector3 strength, Func<Vector3> get, Action<Vector3> set)
        {
            return To(t, duration, () =>
            {
                var s = get();
                return e =>
                {
                    if (e >= 1) { set(s); return; }
                    float fade = 1 - e;
                    set(s + new Vector3(strength.x * UnityEngine.Random.Range(-1f, 1f), strength.y * UnityEngine.Random.Range(-1f, 1f), strength.z * UnityEngine.Random.Range(-1f, 1f)) * fade);
                };
            });
        }

        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>The hidden kept object that updates every tween once a frame.</summary>
    public class DOTweenComponent : MonoBehaviour
    {
        void Update() { DOTween.Update(Time.deltaTime); }
    }
}
