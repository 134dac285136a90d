// Part of the stand-in for the Unity engine: key-framed curves (linear between keys, constant outside).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        public Keyframe(float time, float value) { this.time = time; this.value = value; }

        public float time { get; set; }
        public float value { get; set; }
    }

    [Serializable]
    public sealed class AnimationCurve
    {
        private List<Keyframe> keyList = new List<Keyframe>();

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return keyList.ToArray(); }
            set
            {
                keyList = new List<Keyframe>(value);
                keyList.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length { get { return keyList.Count; } }

        public Keyframe this[int index] { get { return keyList[index]; } }

        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }

        // Returns the new key's index, or -1 when a key already sits at that time.
        public int AddKey(Keyframe key)
        {
            int index = 0;
            while (index < keyList.Count && keyList[index].time < key.time) index++;
            if (index < keyList.Count && keyList[index].time == key.time) return -1;
            keyList.Insert(index, key);
            return index;
        }

        public void RemoveKey(int index) { keyList.RemoveAt(index); }

        /// <summary>
        /// Values between keys lie on straight lines in this stub, whereas Unity interpolates with
        /// each key's tangents, so only the values at the keys themselves and outside the first and
        /// last key match Unity.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keyList.Count == 0) return 0f;
            if (time <= keyList[0].time) return keyList[0].value;
            Keyframe last = keyList[keyList.Count - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (keyList[i].time < time) i++;
            Keyframe a = keyList[i - 1], b = keyList[i];
            float span = b.time - a.time;
            return span > 0f ? a.value + (b.value - a.value) * (time - a.time) / span : b.value;
        }
    }
}
