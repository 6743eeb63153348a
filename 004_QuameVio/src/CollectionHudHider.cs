/*
 * Slides HUD panels off screen and fades canvas groups while the player drags the collection
 * screen, drags an NPC or holds a pointer down, then brings them back after a quiet period. Start
 * records each panel's authored anchored position as its shown position and derives a hidden
 * position offset outward by m_moveBy. Each Update reads the drag flags and pointer timestamps set
 * by the public input methods and decides visibility. AnimationUpdate then eases every panel and
 * alpha toward its target.
 */
using UnityEngine;

public class CollectionHudHider : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance; while true the HUD is shown regardless of input.
    /// </summary>
    public static bool IsForceActive = false;
    
    private bool m_isCollectionScreenBeingDragged = false;
    
    [SerializeField] RectTransform[] m_topHud;
    private Vector2[] m_topHudInPosition;
    private Vector2[] m_topHudOutPosition;
    
    [SerializeField] RectTransform[] m_bottomHud;
    private Vector2[] m_bottomHudInPosition;
    private Vector2[] m_bottomHudOutPosition;

    [SerializeField] RectTransform[] m_leftHud;
    private Vector2[] m_leftHudInPosition;
    private Vector2[] m_leftHudOutPosition;
    
    [SerializeField] RectTransform[] m_rightHud;
    private Vector2[] m_rightHudInPosition;
    private Vector2[] m_rightHudOutPosition;
    
    [SerializeField] CanvasGroup[] m_canvasGroups;

    [SerializeField] private float m_noInputDurationThreshold = 1.0f;
    /// <summary>
    /// A pointer held this long (0.25 s) counts as input even without a drag flag.
    /// </summary>
    private float m_holdTreshold = 0.25f;

    private bool m_noInput = true;
    /// <summary>
    /// The very negative start value makes Time.time minus it huge, so the HUD is visible from the
    /// first frame.
    /// </summary>
    private float m_lastTimeWithNoInput = -float.MaxValue;
    /// <summary>
    /// float.MaxValue means no pointer is down; Time.time minus it is negative and never reaches
    /// the hold threshold.
    /// </summary>
    private float m_pointerDownTime = float.MaxValue;

    [SerializeField] private float m_moveBy = 235;
    [SerializeField] private float m_lerpFactor = 10.0f;

    void Update()
    {
        var wasNoInput = m_noInput; 
        
        // hold just reacts on a puzzle dragging
        var isBlockByHoldState = (Time.time - m_pointerDownTime >= m_holdTreshold);
        // Drag was started, immediately ui hud hidden
        // pointer down and in the hold state ui hud hidden
        m_noInput = !m_isCollectionScreenBeingDragged && !QuameVio.Lannodex.PlacematNpcView.isAnyNpcBeingDragged && !isBlockByHoldState;

        // The quiet-period clock is stamped only on the frame input stops, not on every quiet
        // frame, so the delay counts from release. Example: pointer down at 5.0 s hides the HUD
        // from 5.25 s; release at 6.0 s stamps 6.0, and with a 1.0 s threshold the HUD returns at
        // 7.0 s.
        if (m_noInput && (wasNoInput != m_noInput))
        {
            m_lastTimeWithNoInput = Time.time;
        }

        if (!m_noInput)
        {
            // While input lasts this pushes the difference below zero, so the HUD stays hidden.
            m_lastTimeWithNoInput = float.MaxValue;
        }

        // the hud is shown again once there has been no input for the threshold duration
        bool isOn = (Time.time - m_lastTimeWithNoInput >= m_noInputDurationThreshold);
        var isHudVisible = isOn || IsForceActive;
        // On / Off on the update method, Show / Hide the ui hud
        AnimationUpdate(isHudVisible);
    }

    public void BeginDragOfCollectionScreen()
    {
        m_isCollectionScreenBeingDragged = true;
    }
    
    public void EndDragOfCollectionScreen()
    {
        m_isCollectionScreenBeingDragged = false;
    }

    public void OnPointerDown()
    {
        m_pointerDownTime = Time.time;
    }

    public void OnPointerUp()
    {
        m_pointerDownTime = float.MaxValue;
    }

    /// <summary>
    /// Shown positions are whatever the panels hold here, so they must be laid out in their visible
    /// spots before Start runs.
    /// </summary>
    void Start()
    {
        m_topHudInPosition = new Vector2[m_topHud.Length];
        m_topHudOutPosition = new Vector2[m_topHud.Length];
        for (int i = 0; i < m_topHud.Length; i++)
        {
            m_topHudInPosition[i] = m_topHud[i].anchoredPosition;
            // Each group is pushed away from the screen centre: top up, bottom down, left left,
            // right right, each by m_moveBy units (235 by default).
            m_topHudOutPosition[i] = m_topHud[i].anchoredPosition + Vector2.up*m_moveBy;
        }

        m_bottomHudInPosition = new Vector2[m_bottomHud.Length];
        m_bottomHudOutPosition = new Vector2[m_bottomHud.Length];
        for (int i = 0; i < m_bottomHud.Length; i++)
        {
            m_bottomHudInPosition[i] = m_bottomHud[i].anchoredPosition;
            m_bottomHudOutPosition[i] = m_bottomHud[i].anchoredPosition + Vector2.down * m_moveBy;
        }

        m_leftHudInPosition = new Vector2[m_leftHud.Length];
        m_leftHudOutPosition = new Vector2[m_leftHud.Length];
        for (int i = 0; i < m_leftHud.Length; i++)
        {
            m_leftHudInPosition[i] = m_leftHud[i].anchoredPosition;
            m_leftHudOutPosition[i] = m_leftHud[i].anchoredPosition + Vector2.left * m_moveBy;
        }

        m_rightHudInPosition = new Vector2[m_rightHud.Length];
        m_rightHudOutPosition = new Vector2[m_rightHud.Length];
        for (int i = 0; i < m_rightHud.Length; i++)
        {
            m_rightHudInPosition[i] = m_rightHud[i].anchoredPosition;
            m_rightHudOutPosition[i] = m_rightHud[i].anchoredPosition + Vector2.right * m_moveBy;
        }
    }

    /// <summary>
    /// Each call covers a fraction of the remaining distance given by deltaTime × m_lerpFactor, so
    /// motion eases out and only approaches the target. At 60 fps with a factor of 10 that is about
    /// one sixth per frame. Lerp clamps the fraction at 1, so a long frame snaps to the target.
    /// </summary>
    void AnimationUpdate(bool isOn)
    {
        for (int i = 0; i < m_topHud.Length; i++)
        {
            // Uses arrays built in Start, so Start must have run first; Unity calls it before the
            // first Update.
            Vector2 destination = !isOn ? m_topHudOutPosition[i] : m_topHudInPosition[i];
            m_topHud[i].anchoredPosition = Vector2.Lerp(m_topHud[i].anchoredPosition, destination, Time.deltaTime * m_lerpFactor);
        }
        
        for (int i = 0; i < m_bottomHud.Length; i++)
        {
            Vector2 destination = !isOn ? m_bottomHudOutPosition[i] : m_bottomHudInPosition[i];
            m_bottomHud[i].anchoredPosition = Vector2.Lerp(m_bottomHud[i].anchoredPosition, destination, Time.deltaTime * m_lerpFactor);
        }

        for (int i = 0; i < m_leftHud.Length; i++)
        {
            Vector2 destination = !isOn ? m_leftHudOutPosition[i] : m_leftHudInPosition[i];
            m_leftHud[i].anchoredPosition = Vector2.Lerp(m_leftHud[i].anchoredPosition, destination, Time.deltaTime * m_lerpFactor);
        }

        for (int i = 0; i < m_rightHud.Length; i++)
        {
            Vector2 destination = !isOn ? m_rightHudOutPosition[i] : m_rightHudInPosition[i];
            m_rightHud[i].anchoredPosition = Vector2.Lerp(m_rightHud[i].anchoredPosition, destination, Time.deltaTime * m_lerpFactor);
        }
        
        for (int i = 0; i < m_canvasGroups.Length; i++)
        {
            float destination = !isOn ? 0.0f : 1.0f;
            // The fade uses the same easing factor as the slides, so alpha and position change
            // together.
            m_canvasGroups[i].alpha = Mathf.Lerp(m_canvasGroups[i].alpha, destination, Time.deltaTime * m_lerpFactor);
        }
    }
}
