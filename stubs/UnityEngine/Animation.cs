// Stand-in for the Unity engine's animation types (Animator and its parameters and state, RuntimeAnimatorController,
// AnimationClip, legacy Animation, StateMachineBehaviour): they hold the state the code sets and reads. Nothing is
// played: a state entered with Play counts as finished. Not the engine: a plain host that lets the game's code run
// headless.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    [Serializable]
    public class AnimatorControllerParameter
    {
        public string name = "";
        public AnimatorControllerParameterType type;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;

        public int nameHash { get { return Animator.StringToHash(name); } }
    }

    public struct AnimatorStateInfo
    {
        internal string m_name;

        public int fullPathHash { get { return Animator.StringToHash(m_name ?? ""); } }
        public int shortNameHash { get { return Animator.StringToHash(ShortName); } }
        /// <summary>
        /// Always 1 in this stub, so every state reads as finished. The engine gives the state's
        /// actual progress.
        /// </summary>
        public float normalizedTime { get { return 1f; } }

        string ShortName { get { var n = m_name ?? ""; int dot = n.LastIndexOf('.'); return dot < 0 ? n : n.Substring(dot + 1); } }

        /// <summary>The state's name, or its "Layer.State" path.</summary>
        public bool IsName(string name) { return name == m_name || name == ShortName; }
    }

    /// <summary>An animator controller asset: here only the parameters it declares (from its serialized fields).</summary>
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] internal AnimatorControllerParameter[] m_parameters = new AnimatorControllerParameter[0];
    }

    public class AnimationClip : Object
    {
        [SerializeField] float m_length;
        public float length { get { return m_length; } }
    }

    public class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
        readonly Dictionary<int, string> m_states = new Dictionary<int, string>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; m_values.Clear(); }
        }

        public AnimatorControllerParameter[] parameters
        {
            get { return m_Controller != null ? m_Controller.m_parameters : new AnimatorControllerParameter[0]; }
        }

        public float speed { get; set; } = 1f;

        /// <summary>The engine's hash of a name: CRC-32 of its UTF-8 bytes.</summary>
        public static int StringToHash(string name) { return (int)ScreenCapture.Crc32(System.Text.Encoding.UTF8.GetBytes(name ?? "")); }

        T Get<T>(int id, T fallback)
        {
            if (m_values.TryGetValue(id, out var v) && v is T t) return t;
            var p = parameters.FirstOrDefault(x => x != null && x.nameHash == id);
            if (p == null) return fallback;
            object d = p.type == AnimatorControllerParameterType.Float ? p.defaultFloat
                : p.type == AnimatorControllerParameterType.Int ? (object)p.defaultInt : p.defaultBool;
            return d is T dt ? dt : fallback;
        }

        public void SetBool(string name, bool value) { m_values[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_values[id] = value; }
        public bool GetBool(string name) { return Get(StringToHash(name), false); }
        public bool GetBool(int id) { return Get(id, false); }
        public void SetInteger(string name, int value) { m_values[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { m_values[id] = value; }
        public int GetInteger(string name) { return Get(StringToHash(name), 0); }
        public int GetInteger(int id) { return Get(id, 0); }
        public void SetFloat(string name, float value) { m_values[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_values[id] = value; }
        public float GetFloat(string name) { return Get(StringToHash(name), 0f); }
        public float GetFloat(int id) { return Get(id, 0f); }
        /// <summary>
        /// The trigger stays set until ResetTrigger in this stub. The engine clears it once a
        /// transition consumes it.
        /// </summary>
        public void SetTrigger(string name) { m_values[StringToHash(name)] = true; }
        public void SetTrigger(int id) { m_values[id] = true; }
        public void ResetTrigger(string name) { m_values[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { m_values[id] = false; }

        public void Play(string stateName) { Play(stateName, -1); }

        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }

        public void Play(string stateName, int layer, float normalizedTime) { m_states[Math.Max(0, layer)] = stateName; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            m_states.TryGetValue(layerIndex, out var name);
            return new AnimatorStateInfo { m_name = name };
        }

        /// <summary>
        /// Always false in this stub. The engine answers true while a transition is blending.
        /// </summary>
        public bool IsInTransition(int layerIndex) { return false; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>The legacy Animation component: its clips; nothing runs.</summary>
    public sealed class Animation : Behaviour
    {
        [SerializeField] AnimationClip m_Animation;
        [SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];

        public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }

        IEnumerable<AnimationClip> Clips { get { return new[] { m_Animation }.Concat(m_Animations).Where(c => c != null).Distinct(); } }

        public bool Play() { return Play(m_Animation != null ? m_Animation.name : null, PlayMode.StopSameLayer); }

        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

        public bool Play(string animation, PlayMode mode)
        {
            return animation != null && Clips.Any(c => c.name == animation);
        }

        public void Rewind() { }

    }
}
