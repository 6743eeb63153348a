// Stand-in for PlayMaker (HutongGames.PlayMaker): the FSM component, its variables, events and the state action
// base. The state graphs are engine assets and are not part of the source: a host enters a state by naming its
// actions (Fsm.EnterState); the FSM runs their Awake/OnEnter/OnUpdate/OnExit, holds its variables (made when
// first looked up) and forwards each event to the actions of its current state.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(string category) { }
    }

    public class FsmEvent
    {
        public string Name { get; }
        public FsmEvent(string name) { Name = name; }
    }

    public class FsmBool
    {
        public string Name { get; set; }
        public bool Value { get; set; }
    }

    public class FsmString
    {
        public string Name { get; set; }
        public string Value { get; set; } = string.Empty;
    }

    public class FsmVariables
    {
        readonly Dictionary<string, object> m_variables = new Dictionary<string, object>();

        public FsmBool FindFsmBool(string name) { return Find(name, () => new FsmBool { Name = name }); }
        public FsmString FindFsmString(string name) { return Find(name, () => new FsmString { Name = name }); }

        T Find<T>(string name, Func<T> make) where T : class
        {
            if (!m_variables.TryGetValue(name, out var v)) m_variables[name] = v = make();
            return v as T;
        }
    }

    public class Fsm
    {
        readonly List<FsmStateAction> m_actions = new List<FsmStateAction>();

        public MonoBehaviour Owner { get; internal set; }
        public GameObject GameObject { get { return Owner ? Owner.gameObject : null; } }
        public string Name { get; set; } = "FSM";
        public FsmVariables Variables { get; } = new FsmVariables();
        public FsmEvent LastEvent { get; private set; }

        public FsmBool GetFsmBool(string name) { return Variables.FindFsmBool(name); }

        public void Event(string eventName) { Event(new FsmEvent(eventName)); }

        /// <summary>Records the event and hands it to the actions of the current state.</summary>
        public void Event(FsmEvent fsmEvent)
        {
            LastEvent = fsmEvent;
            foreach (var a in m_actions.ToArray()) a.Event(fsmEvent);
        }

        /// <summary>Leaves the current state (OnExit) and enters one made of these actions (Awake once, then OnEnter).</summary>
        public void EnterState(params FsmStateAction[] actions)
        {
            var old = m_actions.ToArray();
            m_actions.Clear();
            foreach (var a in old) a.OnExit();
            m_actions.AddRange(actions);
            foreach (var a in actions)
            {
                a.Fsm = this;
                a.Finished = false;
                if (!a.m_awake) { a.m_awake = true; a.Awake(); }
            }
            foreach (var a in actions) if (m_actions.Contains(a)) a.OnEnter();
        }

        internal void Update()
        {
            foreach (var a in m_actions.ToArray()) if (!a.Finished && m_actions.Contains(a)) a.OnUpdate();
        }

        /// <summary>Once every action of the state has finished, the FSM sends FINISHED.</summary>
        internal void ActionFinished()
        {
            if (m_actions.TrueForAll(a => a.Finished)) Event("FINISHED");
        }
    }

    public abstract class FsmStateAction
    {
        internal bool m_awake;

        public Fsm Fsm { get; set; }
        public GameObject Owner { get { return Fsm != null ? Fsm.GameObject : null; } }
        public bool Finished { get; set; }

        public virtual void Awake() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public virtual void OnExit() { }

        /// <summary>Called with each event the FSM receives while this action's state is current.</summary>
        public virtual bool Event(FsmEvent fsmEvent) { return false; }

        public void Finish()
        {
            Finished = true;
            Fsm?.ActionFinished();
        }

        public Coroutine StartCoroutine(IEnumerator routine) { return Fsm.Owner.StartCoroutine(routine); }
    }
}

public class PlayMakerFSM : MonoBehaviour
{
    static readonly List<PlayMakerFSM> s_fsmList = new List<PlayMakerFSM>();

    [SerializeField] HutongGames.PlayMaker.Fsm fsm = new HutongGames.PlayMaker.Fsm();

    public static List<PlayMakerFSM> FsmList { get { return s_fsmList; } }

    public HutongGames.PlayMaker.Fsm Fsm { get { fsm.Owner = this; return fsm; } }
    public string FsmName { get { return fsm.Name; } set { fsm.Name = value; } }
    public HutongGames.PlayMaker.FsmVariables FsmVariables { get { return fsm.Variables; } }

    public void SendEvent(string eventName) { Fsm.Event(eventName); }

    void Awake()
    {
        fsm.Owner = this;
        s_fsmList.Add(this);
    }

    void OnDestroy() { s_fsmList.Remove(this); }

    void Update() { fsm.Update(); }
}
