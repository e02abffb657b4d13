// Stand-in for Godot 3.5's engine API: the Tween node and SceneTreeTween with its tweeners (linear, on the fixed frame).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public class Tween : Node
    {
        public enum TransitionType { Linear, Sine, Quint, Quart, Quad, Expo, Elastic, Cubic, Circ, Bounce, Back }
        public enum EaseType { In, Out, InOut, OutIn }

        class Item
        {
            public Object Target;
            public string Property, Method;
            public object From, To;
            public object[] Args;
            public float Delay, Duration, Time;
        }

        readonly List<Item> _items = new List<Item>();
        bool _active;

        public bool InterpolateProperty(Object @object, string property, object initialVal, object finalVal, float duration,
            TransitionType transType = TransitionType.Linear, EaseType easeType = EaseType.InOut, float delay = 0)
        {
            // transType and easeType are ignored, so every interpolation here is linear, unlike
            // Godot's eased curves.
            _items.Add(new Item { Target = @object, Property = property, From = initialVal, To = finalVal, Duration = duration, Delay = delay });
            return true;
        }

        public bool InterpolateCallback(Object @object, float duration, string callback, params object[] args)
        {
            _items.Add(new Item { Target = @object, Method = callback, Args = args, Delay = duration });
            return true;
        }

        public bool Start() => _active = true;

        internal override void Tick(float delta)
        {
            if (!_active) return;
            foreach (var it in _items.ToList())
            {
                it.Time += delta;
                bool done = it.Time >= it.Delay + it.Duration - 1e-4f;
                if (!Object.IsInstanceValid(it.Target)) done = true;
                else if (it.Method != null) { if (done) it.Target.Call(it.Method, it.Args); }
                else if (it.Time >= it.Delay) it.Target.SetProp(it.Property, done ? it.To : Lerp(it.From, it.To, (it.Time - it.Delay) / it.Duration));
                if (done) _items.Remove(it);
            }
            if (_items.Count > 0) return;
            _active = false;
            EmitSignal("tween_all_completed");
        }

        // Floats and Vector2 are interpolated; other values are set when the interpolation ends.
        internal static object Lerp(object from, object to, float weight)
        {
            if (from is Vector2 a && to is Vector2 b) return a + (b - a) * weight;
            if (from is IConvertible && to is IConvertible && !(from is bool) && !(from is string))
            {
                double x = Convert.ToDouble(from), y = Convert.ToDouble(to);
                return x + (y - x) * weight;
            }
            // Colors and any other value that is neither a number nor a Vector2 jump to the final
            // value at the end instead of blending as Godot does.
            return weight >= 1 ? to : from;
        }
    }

    public abstract class Tweener : Object
    {
        protected float Delay;
        internal abstract float Length { get; }
        internal abstract void Run(float time);
    }

    public class PropertyTweener : Tweener
    {
        readonly Object _target;
        readonly string _property;
        readonly object _final;
        readonly float _duration;
        object _initial;

        internal PropertyTweener(Object target, string property, object finalVal, float duration)
        {
            _target = target; _property = property; _final = finalVal; _duration = duration;
        }

        internal override float Length => Delay + _duration;

        internal override void Run(float time)
        {
            if (time < Delay || !IsInstanceValid(_target)) return;
            if (_initial == null) _initial = _target.GetProp(_property);
            _target.SetProp(_property, time >= Length - 1e-4f ? _final : Tween.Lerp(_initial, _final, (time - Delay) / _duration));
        }

        /// <summary>
        /// Transition and ease are ignored here; the tweener always stays linear.
        /// </summary>
        public PropertyTweener SetTrans(Tween.TransitionType trans) => this;
        public PropertyTweener SetEase(Tween.EaseType ease) => this;
        public PropertyTweener SetDelay(float delay) { Delay = delay; return this; }
    }

    public class CallbackTweener : Tweener
    {
        readonly Object _target;
        readonly string _method;
        readonly object[] _binds;
        bool _called;

        internal CallbackTweener(Object target, string method, Collections.Array binds)
        {
            _target = target; _method = method; _binds = binds?.ToArray() ?? new object[0];
        }

        internal override float Length => Delay;

        internal override void Run(float time)
        {
            if (_called || time < Delay - 1e-4f) return;
            _called = true;
            if (IsInstanceValid(_target)) _target.Call(_method, _binds);
        }

        public CallbackTweener SetDelay(float delay) { Delay = delay; return this; }
    }

    public class IntervalTweener : Tweener
    {
        readonly float _time;
        internal IntervalTweener(float time) => _time = time;
        internal override float Length => _time;
        internal override void Run(float time) { }
    }

    // Steps run one after another; tweeners added while parallel share the last step.
    public class SceneTreeTween : Object
    {
        readonly Node _bound;
        readonly List<List<Tweener>> _steps = new List<List<Tweener>>();
        bool _parallel, _newStep = true;
        int _step;
        float _time;

        internal SceneTreeTween(Node bound) => _bound = bound;

        T Add<T>(T tweener) where T : Tweener
        {
            if (_newStep || _steps.Count == 0) _steps.Add(new List<Tweener>());
            _steps[_steps.Count - 1].Add(tweener);
            _newStep = !_parallel;
            return tweener;
        }

        public PropertyTweener TweenProperty(Object @object, string property, object finalVal, float duration) =>
            Add(new PropertyTweener(@object, property, finalVal, duration));
        public CallbackTweener TweenCallback(Object @object, string method, Collections.Array binds = null) =>
            Add(new CallbackTweener(@object, method, binds));
        public IntervalTweener TweenInterval(float time) => Add(new IntervalTweener(time));

        public SceneTreeTween SetParallel(bool parallel = true)
        {
            _parallel = parallel;
            _newStep = !parallel;
            return this;
        }

        public SceneTreeTween Chain()
        {
            _newStep = true;
            return this;
        }

        // Advances the tween by one frame; false once it has finished or its node is gone.
        internal bool Step(float delta)
        {
            if (_bound != null && !IsInstanceValid(_bound)) return false;
            while (_step < _steps.Count)
            {
                _time += delta;
                var step = _steps[_step];
                foreach (var t in step.ToList()) t.Run(_time);
                float length = step.Max(t => t.Length);
                if (_time < length - 1e-4f) return true;
                delta = Math.Max(0, _time - length);
                _time = 0;
                _step++;
            }
            // No finished signal is emitted when the steps run out, unlike Godot's SceneTreeTween.
            return false;
        }
    }
}
