// Stand-in for iTween: MoveBy and ScaleBy add a component to the target that moves it by the amount (or
// multiplies its scale by it) over "time" seconds on the engine stand-in's frame loop, with the ease and loop
// type given in the argument table (keys in any case, as iTween.Hash builds them).
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeInBack }

    public enum LoopType { none, pingPong }

    bool m_scale;
    Vector3 m_amount, m_startScale, m_moved;
    Space m_space = Space.Self;
    float m_time = 1f, m_elapsed;
    EaseType m_easeType;
    LoopType m_loopType;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, false); }

    public static void ScaleBy(GameObject target, Hashtable args) { Launch(target, args, true); }

    static void Launch(GameObject target, Hashtable args, bool scale)
    {
        var a = new Hashtable();
        foreach (DictionaryEntry e in args) a[e.Key.ToString().ToLowerInvariant()] = e.Value;
        var tween = target.AddComponent<iTween>();
        tween.m_scale = scale;
        tween.m_startScale = target.transform.localScale;
        tween.m_amount = (Vector3)a["amount"];
        if (a["space"] is Space space) tween.m_space = space;
        if (a["time"] != null) tween.m_time = Convert.ToSingle(a["time"]);
        if (a["easetype"] is EaseType ease) tween.m_easeType = ease;
        if (a["looptype"] is LoopType loop) tween.m_loopType = loop;
    }

    void Update()
    {
        m_elapsed += Time.deltaTime;
        float f = m_elapsed / m_time;
        if (m_loopType == LoopType.pingPong) f = Mathf.PingPong(f, 1f);
        else f = Math.Min(f, 1f);
        float k = m_easeType == EaseType.easeInBack ? f * f * (2.70158f * f - 1.70158f) : f;
        if (m_scale)
        {
            transform.localScale = m_startScale + (Vector3.Scale(m_startScale, m_amount) - m_startScale) * k;
        }
        else
        {
            transform.Translate(m_amount * k - m_moved, m_space);
            m_moved = m_amount * k;
        }
        if (m_loopType == LoopType.none && f >= 1f) Destroy(this);
    }
}
