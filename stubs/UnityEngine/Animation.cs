// Part of the stand-in for the Unity engine: legacy animation (clips, states, the Animation component).
// A clip binds curves to component fields (relative path, component type, "field" or "field.sub");
// playing advances each state's time in PlayerLoop.Step and writes the curves' values by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public sealed class AnimationClip : Object
    {
        internal sealed class Binding
        {
            public string path;
            public Type type;
            public string property;
            public AnimationCurve curve;
        }

        internal List<Binding> bindings = new List<Binding>();

        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }

        // The time of the last key over all curves.
        public float length
        {
            get
            {
                float end = 0f;
                foreach (Binding b in bindings)
                    if (b.curve.length > 0) end = Math.Max(end, b.curve[b.curve.length - 1].time);
                return end;
            }
        }

        // The curve is copied; a null curve removes the binding.
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            relativePath = relativePath ?? "";
            bindings.RemoveAll(b => b.path == relativePath && b.type == type && b.property == propertyName);
            if (curve != null)
                bindings.Add(new Binding { path = relativePath, type = type, property = propertyName, curve = new AnimationCurve(curve.keys) });
        }

        internal override Object CloneAsset()
        {
            AnimationClip copy = (AnimationClip)base.CloneAsset();
            copy.bindings = new List<Binding>();
            foreach (Binding b in bindings)
                copy.bindings.Add(new Binding { path = b.path, type = b.type, property = b.property, curve = new AnimationCurve(b.curve.keys) });
            return copy;
        }
    }

    public sealed class AnimationState
    {
        internal AnimationState(string name, AnimationClip clip, WrapMode wrapMode)
        {
            this.name = name;
            this.clip = clip;
            this.wrapMode = wrapMode;
        }

        public string name { get; set; }
        public AnimationClip clip { get; internal set; }
        public bool enabled { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip.length; } }
    }

    public sealed class Animation : Behaviour
    {
        private readonly List<AnimationState> states = new List<AnimationState>();
        private AnimationClip defaultClip;
        private WrapMode wrap = WrapMode.Default;
        private bool everPlayed;
        private bool firstFrameDone;

        public bool playAutomatically { get; set; } = true;

        public AnimationClip clip
        {
            get { return defaultClip; }
            set
            {
                defaultClip = value;
                if (value != null && StateOf(value) == null) AddClip(value, value.name);
            }
        }

        // Setting it sets every state's wrap mode.
        public WrapMode wrapMode
        {
            set
            {
                wrap = value;
                foreach (AnimationState s in states) s.wrapMode = value;
            }
        }

        public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

        public bool isPlaying { get { return states.Exists(s => s.enabled); } }

        private AnimationState StateOf(AnimationClip c) { return states.Find(s => s.clip == c); }

        public void AddClip(AnimationClip newClip, string newName)
        {
            AnimationState existing = this[newName];
            if (existing != null) existing.clip = newClip;
            else states.Add(new AnimationState(newName, newClip, InitialWrapMode(newClip)));
        }

        // A new state takes the Animation's wrap mode when set, else the clip's.
        private WrapMode InitialWrapMode(AnimationClip c) { return wrap != WrapMode.Default ? wrap : c.wrapMode; }

        public void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = this[name];
            return s != null ? s.clip : null;
        }

        public bool Play()
        {
            if (defaultClip == null) return false;
            if (StateOf(defaultClip) == null) AddClip(defaultClip, defaultClip.name);
            return Play(StateOf(defaultClip).name);
        }

        // Stops the other states; an already playing state goes on without rewinding.
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState s in states)
                if (s != state && s.enabled) { s.enabled = false; s.time = 0f; }
            state.enabled = true;
            everPlayed = true;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in states) { s.enabled = false; s.time = 0f; }
        }

        // Writes the playing states' curves at their current times.
        public void Sample()
        {
            foreach (AnimationState s in states.ToArray())
                if (s.enabled) Apply(s, SampleTime(s));
        }

        private static WrapMode EffectiveWrapMode(AnimationState s)
        {
            if (s.wrapMode != WrapMode.Default) return s.wrapMode;
            return s.clip.wrapMode != WrapMode.Default ? s.clip.wrapMode : WrapMode.Once;
        }

        private static float SampleTime(AnimationState s)
        {
            float length = s.length;
            switch (EffectiveWrapMode(s))
            {
                case WrapMode.Loop: return length > 0f ? Mathf.Repeat(s.time, length) : 0f;
                case WrapMode.PingPong: return length > 0f ? Mathf.PingPong(s.time, length) : 0f;
                default: return Mathf.Clamp(s.time, 0f, length);
            }
        }

        // Once: at the end the last frame is written, the state stops and its time goes back to 0.
        // ClampForever holds the last frame and keeps playing.
        internal override void EngineUpdate(float deltaTime)
        {
            foreach (AnimationState s in states.ToArray())
            {
                if (!s.enabled) continue;
                s.time += deltaTime * s.speed;
                if (EffectiveWrapMode(s) == WrapMode.Once && (s.time >= s.length || s.time < 0f))
                {
                    Apply(s, Mathf.Clamp(s.time, 0f, s.length));
                    s.enabled = false;
                    s.time = 0f;
                }
                else Apply(s, SampleTime(s));
            }
        }

        // playAutomatically: the default clip starts when the GameObject becomes active …
        internal override void OnActivated()
        {
            if (playAutomatically && defaultClip != null) Play();
        }

        // … or on its first frame, when it had no clip before then.
        internal void FirstFrame()
        {
            if (firstFrameDone) return;
            firstFrameDone = true;
            if (playAutomatically && defaultClip != null && !everPlayed && enabled) Play();
        }

        // Each copy gets its own clips, so that changing one copy's curves leaves the original alone.
        internal override void CopyFrom(Component original, Cloner cloner)
        {
            Animation a = (Animation)original;
            Dictionary<AnimationClip, AnimationClip> copies = new Dictionary<AnimationClip, AnimationClip>();
            Func<AnimationClip, AnimationClip> copyOf = c =>
            {
                if (c == null) return null;
                if (!copies.TryGetValue(c, out AnimationClip copy)) copies[c] = copy = (AnimationClip)c.CloneAsset();
                return copy;
            };
            playAutomatically = a.playAutomatically;
            wrap = a.wrap;
            foreach (AnimationState s in a.states)
                states.Add(new AnimationState(s.name, copyOf(s.clip), InitialWrapMode(s.clip)));
            defaultClip = copyOf(a.defaultClip);
        }

        private void Apply(AnimationState state, float time)
        {
            foreach (AnimationClip.Binding b in state.clip.bindings)
            {
                Transform target = b.path.Length == 0 ? transform : transform.Find(b.path);
                Component component = target != null && b.type != null ? target.GetComponent(b.type) : null;
                if (component != null) CurveWriter.Write(component, b.property, b.curve.Evaluate(time));
            }
        }
    }

    // Writes a float into "field" or "field.sub…" of an object by reflection (fields first, then
    // properties; public or not; base classes included). Structs are copied, changed and written back.
    // A float becomes an int or enum by truncation, and a bool when above 0.5.
    internal static class CurveWriter
    {
        private static readonly Dictionary<(Type, string), MemberInfo> members = new Dictionary<(Type, string), MemberInfo>();

        public static void Write(object target, string property, float value)
        {
            Set(target, property.Split('.'), 0, value);
        }

        private static void Set(object target, string[] parts, int index, float value)
        {
            MemberInfo member = Find(target.GetType(), parts[index]);
            if (member == null) return;
            if (index == parts.Length - 1)
            {
                SetValue(member, target, Convert(value, MemberType(member)));
                return;
            }
            object inner = GetValue(member, target);
            if (inner == null) return;
            Set(inner, parts, index + 1, value); // a boxed struct is changed in its box
            SetValue(member, target, inner);
        }

        private static object Convert(float value, Type type)
        {
            if (type == typeof(float)) return value;
            if (type == typeof(bool)) return value > 0.5f;
            if (type.IsEnum) return Enum.ToObject(type, (int)value);
            if (type == typeof(int)) return (int)value;
            return System.Convert.ChangeType(value, type);
        }

        private static MemberInfo Find(Type type, string name)
        {
            if (members.TryGetValue((type, name), out MemberInfo found)) return found;
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = (MemberInfo)t.GetField(name, flags) ?? t.GetProperty(name, flags);
            members[(type, name)] = found;
            return found;
        }

        private static Type MemberType(MemberInfo m) { return m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType; }

        private static object GetValue(MemberInfo m, object target)
        {
            return m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);
        }

        private static void SetValue(MemberInfo m, object target, object value)
        {
            if (m is FieldInfo f) f.SetValue(target, value);
            else if (((PropertyInfo)m).CanWrite) ((PropertyInfo)m).SetValue(target, value);
        }
    }
}
