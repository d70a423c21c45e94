// Stand-in for the Unity engine: Animator (parameters and current state kept by hash), AnimationCurve (evaluated over its keys), clips and the legacy Animation; nothing is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public class AnimationClip : Object
    {
        /// <summary>Seconds.</summary>
        public float length { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name;
        public int shortNameHash { get { return m_Name; } }
    }

    /// <summary>Keeps its parameters by name hash and the state last played on each layer.</summary>
    public class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        Dictionary<int, object> parameters = new Dictionary<int, object>();
        Dictionary<int, int> states = new Dictionary<int, int>();

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }

        /// <summary>The CRC-32 of the name, as the engine computes it.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            return (int)~crc;
        }

        public bool GetBool(string name) { return parameters.TryGetValue(StringToHash(name), out var v) && v is bool b && b; }
        public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { parameters[id] = value; }
        public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { parameters[id] = value; }
        /// <summary>A trigger is a bool that stays set until reset.</summary>
        public void SetTrigger(string name) { parameters[StringToHash(name)] = true; }
        public void ResetTrigger(string name) { parameters[StringToHash(name)] = false; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { states[Math.Max(layer, 0)] = stateNameHash; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            states.TryGetValue(layerIndex, out var state);
            return new AnimatorStateInfo { m_Name = state };
        }
    }

    public struct Keyframe
    {
        float m_Time, m_Value, m_InTangent, m_OutTangent;
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
        }
        public float time { get { return m_Time; } }
        public float value { get { return m_Value; } }
        public float inTangent { get { return m_InTangent; } }
        public float outTangent { get { return m_OutTangent; } }
    }

    /// <summary>
    /// A curve through its keys: cubic Hermite between two keys (the first key's out-tangent and the second's in-tangent;
    /// an infinite tangent holds the first value), and clamped to the end keys outside them.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve = new Keyframe[0];

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Curve = (Keyframe[])keys.Clone();
            Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time));
        }

        public float Evaluate(float time)
        {
            var k = m_Curve;
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 1;
            while (k[i].time < time) i++;
            Keyframe a = k[i - 1], b = k[i];
            float dt = b.time - a.time;
            if (dt <= 0f || float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                 + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    /// <summary>The legacy animation component: it plays nothing, and is playing from Play until Stop.</summary>
    public class Animation : Behaviour
    {
        bool m_Playing;

        public bool isPlaying { get { return m_Playing; } }
        public bool Play() { m_Playing = true; return true; }
        public bool Play(string animation) { m_Playing = true; return true; }
        public void PlayQueued(string animation) { m_Playing = true; }
        public void Rewind() { }
        public void Stop() { m_Playing = false; }
    }
}
