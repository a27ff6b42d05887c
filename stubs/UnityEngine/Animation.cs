// Stand-in for the Unity engine's Animator and animation assets: parameters read back what was set (by name or hash), and the current state's normalizedTime advances with game time; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float frameRate { get; set; } = 60f;
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int fullPathHash, shortNameHash;
        public float normalizedTime { get; internal set; }

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == fullPathHash || h == shortNameHash;
        }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public class Animator : Behaviour
    {
        // Parameters by hash, with the names they were set under.
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly Dictionary<int, string> names = new Dictionary<int, string>();
        string stateName = "";
        float stateTime, lastTime = Time.time;
        float m_Speed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed
        {
            get => m_Speed;
            set { Advance(); m_Speed = value; }
        }

        public static int StringToHash(string name) => name == null ? 0 : StableHash(name);

        static int StableHash(string s)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in s) h = (h ^ c) * 16777619;
                return h;
            }
        }

        // The parameters that have been set so far (the controller asset itself isn't loaded).
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                foreach (string n in names.Values) list.Add(new AnimatorControllerParameter { name = n });
                return list.ToArray();
            }
        }

        // The state's time in seconds at the current speed; a state lasts one second.
        void Advance()
        {
            stateTime += (Time.time - lastTime) * m_Speed;
            lastTime = Time.time;
        }

        // A parameter that changes value makes the state machine move on: the new state starts from 0.
        void Set(int id, object value)
        {
            values.TryGetValue(id, out object old);
            values[id] = value;
            if (!Equals(old, value)) { Advance(); stateTime = 0f; }
        }

        void Name(string name) { names[StringToHash(name)] = name; }

        T Get<T>(int id) => values.TryGetValue(id, out object v) && v is T t ? t : default;

        public void SetBool(string name, bool value) { Name(name); SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) => Set(id, value);
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetInteger(int id, int value) => Set(id, value);
        public void SetFloat(string name, float value) { Name(name); values[StringToHash(name)] = value; }

        // A trigger starts the next state at once and is used up by it.
        public void SetTrigger(string name) { Name(name); SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { Advance(); stateTime = 0f; values.Remove(id); }

        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);

        public void Play(string stateName, int layer, float normalizedTime)
        {
            this.stateName = stateName;
            Advance();
            stateTime = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            return new AnimatorStateInfo
            {
                normalizedTime = stateTime,
                fullPathHash = StringToHash(stateName.Contains('.') ? stateName : "Base Layer." + stateName),
                shortNameHash = StringToHash(stateName),
            };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
    }
}
