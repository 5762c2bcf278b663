// Small replacement for DOTween (DG.Tweening), outside code: tweens and sequences advanced by the stand-in's frames (UnityEngine.EngineLoop.FrameUpdate), with their eases, loops and callbacks.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public abstract class ABSSequentiable { }

    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only these eases exist here; DOTween has more, such as InSine, InQuad, the Elastic, Bounce
    /// and Back families and custom curves.
    /// </summary>
    public enum Ease { Linear, OutSine, InOutSine, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart, OutExpo, OutCirc }

    public enum LoopType { Restart, Yoyo }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) { if (t != null) t.KillTween(complete); }
    }

    public abstract class Tween : ABSSequentiable
    {
        /// <summary>Slack for times summed frame by frame in floats.</summary>
        internal const float EPSILON = 1e-5f;

        public float timeScale = 1f;
        internal float duration, delay, elapsed;
        internal int loops = 1, completed_loops;
        internal LoopType loop_type;
        internal Ease ease;
        internal bool active = true, playing = true, complete, started, auto_kill = true, independent_update;
        internal object target, id;
        internal Sequence parent;
        internal TweenCallback on_start, on_update, on_step_complete, on_complete, on_kill;

        /// <summary>Delay plus every loop (infinite for endless loops).</summary>
        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : delay + duration * loops; } }

        internal abstract void Startup();
        internal abstract void Apply(int loop, float local, bool callbacks);
        /// <summary>Back to the start values, as before the first loop.</summary>
        internal abstract void Rewind();

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogError(e.ToString()); }
        }

        internal static bool IsDead(object target)
        {
            var obj = target as UnityEngine.Object;
            return !ReferenceEquals(obj, null) && obj == null;
        }

        /// <summary>Moves forward to the given time (delay included), firing the callbacks passed on the way.</summary>
        internal void GoTo(float to, bool callbacks)
        {
            if (!active || complete) return;
            elapsed = to;
            if (to + EPSILON < delay) return;
            if (!started)
            {
                started = true;
                Startup();
                Fire(on_start);
                if (!active) return;
            }
            float t = Math.Max(0f, to - delay);
            bool finished = duration <= 0 || (loops >= 0 && t + EPSILON >= duration * loops);
            int loop = finished ? Math.Max(loops, 1) - 1 : (int)(t / duration);
            float local = finished ? duration : t - loop * duration;
            while (completed_loops < loop)
            {
                Apply(completed_loops, duration, callbacks);
                completed_loops++;
                Fire(on_step_complete);
                if (!active) return;
                if (this is Sequence) ((Sequence)this).RestartChildren();
            }
            Apply(loop, local, callbacks);
            if (!active) return;
            Fire(on_update);
            if (finished && active && !complete)
            {
                complete = true;
                Fire(on_step_complete);
                Fire(on_complete);
                if (auto_kill && parent == null) KillTween(false);
            }
        }

        /// <summary>Kill is an extension method, as in DOTween: killing a null tween does nothing.</summary>
        internal void KillTween(bool complete)
        {
            if (!active) return;
            if (complete) Complete();
            if (!active) return;
            active = false;
            playing = false;
            if (this is Sequence) ((Sequence)this).KillChildren();
            Fire(on_kill);
        }

        public void Complete() { Complete(false); }

        /// <summary>Jumps to the end; a sequence's inserted callbacks fire only with <paramref name="withCallbacks"/>.</summary>
        public void Complete(bool withCallbacks)
        {
            if (!active || complete || loops < 0) return;
            GoTo(FullDuration, withCallbacks);
        }

        /// <summary>Jumps to a time (delay excluded) without firing a sequence's inserted callbacks, then pauses unless <paramref name="andPlay"/>.</summary>
        public void Goto(float to, bool andPlay = false)
        {
            if (!active) return;
            float target_time = Math.Min(delay + Math.Max(0f, to), FullDuration);
            if (target_time < elapsed || complete) ResetState();
            GoTo(target_time, false);
            playing = andPlay;
        }

        public void Restart(bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (!active) return;
            if (changeDelayTo >= 0) delay = changeDelayTo;
            ResetState();
            elapsed = includeDelay ? 0f : delay;
            playing = true;
        }

        internal void ResetState()
        {
            if (started) Rewind();
            complete = false;
            completed_loops = 0;
            elapsed = 0f;
        }

        public void Play() { if (active) playing = true; }
        public void Pause() { playing = false; }
        public bool IsActive() { return active; }
        public bool IsPlaying() { return active && playing && !complete; }
        public bool IsComplete() { return complete; }
    }

    /// <summary>A tween that moves one value.</summary>
    public abstract class Tweener : Tween
    {
        public abstract Tweener ChangeStartValue(object newStartValue, float newDuration = -1f);
        internal abstract void DoFrom();
    }

    internal class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> _getter;
        readonly DOSetter<T> _setter;
        readonly Func<T, T, float, T> _lerp;
        T _start, _end;
        bool _has_start;

        public TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            _getter = getter; _setter = setter; _end = end; _lerp = lerp;
            this.duration = Math.Max(0f, duration);
            ease = Ease.OutQuad;
        }

        internal override void Startup() { if (!_has_start) _start = _getter(); _has_start = true; }

        internal override void Apply(int loop, float local, bool callbacks)
        {
            float t = duration > 0 ? local / duration : 1f;
            if (loop_type == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
            Set(EaseFunctions.Evaluate(ease, t));
        }

        internal override void Rewind() { Set(0f); }

        void Set(float eased)
        {
            if (IsDead(target)) return;
            try { _setter(_lerp(_start, _end, eased)); }
            catch (Exception e)
            {
                Debug.LogWarning("Tween killed: its target could not be set (" + e.Message + ")");
                KillTween(false);
            }
        }

        public override Tweener ChangeStartValue(object newStartValue, float newDuration = -1f)
        {
            _start = (T)newStartValue;
            _has_start = true;
            if (newDuration > 0) duration = newDuration;
            return this;
        }

        internal override void DoFrom()
        {
            T current = _getter();
            _start = _end;
            _end = current;
            _has_start = true;
            Set(0f);
        }
    }

    public sealed class Sequence : Tween
    {
        class Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Item> _items = new List<Item>();
        float _last_insert_time;

        internal Sequence() { ease = Ease.Linear; }

        void Add(float time, Tween tween, TweenCallback callback)
        {
            var item = new Item { time = time, tween = tween, callback = callback };
            int i = _items.Count;
            while (i > 0 && _items[i - 1].time > time) i--;
            _items.Insert(i, item);
            float end = time;
            if (tween != null)
            {
                tween.parent = this;
                if (tween.loops < 0) tween.loops = 1;
                end += tween.FullDuration;
            }
            duration = Math.Max(duration, end);
        }

        public Sequence Append(Tween t) { return Insert(duration, t); }
        public Sequence Join(Tween t) { return Insert(_last_insert_time, t); }

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || !t.active || t.parent != null) return this;
            _last_insert_time = atPosition;
            Add(atPosition, t, null);
            return this;
        }

        public Sequence Prepend(Tween t)
        {
            if (t == null || !t.active || t.parent != null) return this;
            Shift(t.loops < 0 ? t.delay + t.duration : t.FullDuration);
            _last_insert_time = 0f;
            Add(0f, t, null);
            return this;
        }

        /// <summary>A later Join starts where the interval starts.</summary>
        public Sequence AppendInterval(float interval) { _last_insert_time = duration; duration += interval; return this; }
        public Sequence PrependInterval(float interval) { Shift(interval); _last_insert_time = 0f; return this; }
        public Sequence AppendCallback(TweenCallback callback) { return InsertCallback(duration, callback); }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            if (callback == null) return this;
            _last_insert_time = atPosition;
            Add(atPosition, null, callback);
            return this;
        }

        void Shift(float by)
        {
            foreach (var item in _items) item.time += by;
            duration += by;
        }

        internal override void Startup() { }

        internal override void Apply(int loop, float local, bool callbacks)
        {
            // Neither loop nor loop_type is read here, so a sequence set to LoopType.Yoyo replays
            // forward on each loop, like Restart, unlike DOTween, which plays the odd loops of a
            // yoyo sequence backwards.
            float p = duration > 0 ? EaseFunctions.Evaluate(ease, local / duration) * duration : 0f;
            float fired_at = float.NaN;
            foreach (var item in _items.ToArray())
            {
                // A callback that kills its own sequence does not stop the callbacks placed at the same moment.
                if (!active && !(item.callback != null && Math.Abs(item.time - fired_at) <= EPSILON)) return;
                if (item.callback != null)
                {
                    if (item.fired || p + EPSILON < item.time) continue;
                    item.fired = true;
                    fired_at = item.time;
                    if (callbacks) Fire(item.callback);
                }
                else if (p + EPSILON >= item.time)
                {
                    item.tween.GoTo(Math.Max(0f, Math.Min(p - item.time, item.tween.FullDuration)), callbacks);
                }
            }
        }

        internal void RestartChildren()
        {
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                _items[i].fired = false;
                if (_items[i].tween != null) _items[i].tween.ResetState();
            }
        }

        internal override void Rewind() { RestartChildren(); }

        internal void KillChildren()
        {
            foreach (var item in _items)
                if (item.tween != null) item.tween.Kill();
        }
    }

    internal static class TweenManager
    {
        static readonly List<Tween> _tweens = new List<Tween>();

        static TweenManager()
        {
            EngineLoop.FrameUpdate += Update;
            EngineLoop.OnReset += () => _tweens.Clear();
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            _tweens.Add(tween);
            return tween;
        }

        /// <summary>The tweens not nested in a sequence.</summary>
        internal static IEnumerable<Tween> Roots()
        {
            foreach (var t in _tweens.ToArray())
                if (t.active && t.parent == null) yield return t;
        }

        static void Update(float deltaTime)
        {
            foreach (var t in Roots())
            {
                if (!t.active || t.parent != null) continue;
                if (Tween.IsDead(t.target)) { t.Kill(); continue; }
                if (!t.playing) continue;
                float dt = t.independent_update ? Time.unscaledDeltaTime : deltaTime;
                t.GoTo(t.elapsed + dt * t.timeScale * DOTween.timeScale, true);
            }
            _tweens.RemoveAll(t => !t.active || t.parent != null);
        }
    }

    internal static class EaseFunctions
    {
        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float u = 1f - t;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return (float)(-(Math.Cos(Math.PI * t) - 1) / 2);
                case Ease.OutQuad: return 1f - u * u;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (float)Math.Pow(2 * u, 2) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - u * u * u;
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(2 * u, 3) / 2f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return 1f - u * u * u * u;
                case Ease.InOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - (float)Math.Pow(2 * u, 4) / 2f;
                case Ease.OutExpo: return 1f - (float)Math.Pow(2, -10 * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - u * u);
                default: return t;
            }
        }
    }

    public static class DOTween
    {
        public static float timeScale = 1f;

        public static DG.Tweening.Sequence Sequence() { return TweenManager.Add(new DG.Tweening.Sequence()); }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<int>(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * (double)t)));
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<Vector2>(getter, setter, endValue, duration, Lerp));
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<Vector3>(getter, setter, endValue, duration, Lerp));
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<Color>(getter, setter, endValue, duration, Lerp));
        }

        public static Tweener To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Quaternion endValue, float duration)
        {
            return TweenManager.Add(new TweenerCore<Quaternion>(getter, setter, endValue, duration, Slerp));
        }

        /// <summary>A tween of the given shape, for the shortcuts.</summary>
        internal static Tweener To<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, object target)
        {
            var tween = new TweenerCore<T>(getter, setter, endValue, duration, lerp);
            tween.target = target;
            return TweenManager.Add(tween);
        }

        internal static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t); }
        internal static Color Lerp(Color a, Color b, float t) { return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t); }

        internal static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            double dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            float sign = dot < 0 ? -1f : 1f;
            dot = Math.Abs(dot);
            double wa = 1 - t, wb = t;
            if (dot < 0.9995)
            {
                double angle = Math.Acos(dot), sin = Math.Sin(angle);
                wa = Math.Sin((1 - t) * angle) / sin;
                wb = Math.Sin(t * angle) / sin;
            }
            wb *= sign;
            double x = wa * a.x + wb * b.x, y = wa * a.y + wb * b.y, z = wa * a.z + wb * b.z, w = wa * a.w + wb * b.w;
            double n = Math.Sqrt(x * x + y * y + z * z + w * w);
            return new Quaternion((float)(x / n), (float)(y / n), (float)(z / n), (float)(w / n));
        }

        /// <summary>Kills the tweens whose target or id is <paramref name="targetOrId"/>; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (var t in TweenManager.Roots())
            {
                if (!ReferenceEquals(t.target, targetOrId) && !Equals(t.id, targetOrId)) continue;
                t.Kill(complete);
                count++;
            }
            return count;
        }

        public static int KillAll(bool complete = false)
        {
            int count = 0;
            foreach (var t in TweenManager.Roots()) { t.Kill(complete); count++; }
            return count;
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls <paramref name="callback"/> once after <paramref name="delay"/> seconds.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return DOTween.Sequence().AppendInterval(delay).OnComplete(callback).SetUpdate(ignoreTimeScale);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.started && t.parent == null) t.delay = Math.Max(0f, delay);
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }

        /// <summary>-1 loops forever; 0 counts as 1.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t != null && t.parent == null) { t.loops = loops == 0 ? 1 : (loops < 0 ? -1 : loops); t.loop_type = loopType; }
            return t;
        }

        /// <summary>An independent tween moves with unscaled time.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.independent_update = isIndependentUpdate; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKill) where T : Tween { if (t != null) t.auto_kill = autoKill; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { if (t != null) t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.on_start = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.on_update = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.on_step_complete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.on_complete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.on_kill = action; return t; }

        /// <summary>The given end value becomes the start: the target jumps there now and tweens back to where it was.</summary>
        public static T From<T>(this T t) where T : Tweener
        {
            if (t != null && !t.started) t.DoFrom();
            return t;
        }
    }
}
