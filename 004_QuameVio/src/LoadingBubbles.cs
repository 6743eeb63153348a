/*
 * Exposes an Animator bool parameter, named by a serialized field, as a property so callers can
 * turn a loading animation on or off and read its state. Each get or set first resolves the
 * Animator on the same object. If the Animator or the parameter name is missing, it logs an error
 * and does nothing; a read then returns false.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class LoadingBubbles : MonoBehaviour
{
    private Animator m_animator;
    [SerializeField] private string m_displayLoadingAnimBool = "isOn";

    public bool IsOn
    {
        get
        {
            Init();
            if (m_animator == null || string.IsNullOrEmpty(m_displayLoadingAnimBool))
            {
                LogIt.Error(this, "Unable to get m_animator or m_displayLoadingAnimBool");
                return false;
            }
            return m_animator.GetBool(m_displayLoadingAnimBool);
        }
        set
        {
            Init();
            if (m_animator == null || string.IsNullOrEmpty(m_displayLoadingAnimBool))
            {
                LogIt.Error(this, "Unable to set m_animator or m_displayLoadingAnimBool");
                return;
            }
            m_animator.SetBool(m_displayLoadingAnimBool, value);
        }
    }

    private void Init()
    {
        // The Animator is fetched once and cached; a failed lookup is retried on the next access.
        if (m_animator == null)
        {
            m_animator = GetComponent<Animator>();
            if (m_animator == null)
            {
                LogIt.Error(this, "null m_animator");
            }
        }
        if (string.IsNullOrEmpty(m_displayLoadingAnimBool))
        {
            LogIt.Error(this, "null m_displayLoadingAnimBool");
        }
    }
}
