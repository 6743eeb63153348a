/*
 * Provides a level-editor brush that places DoubleColorBubble instances. On each left or right
 * click it copies the editor's first active paint into the left-half settings and the second into
 * the right-half settings, then updates two preview animators. OnClick removes whatever occupies
 * the grid cell, copies those settings into a new bubble, normalizes it and stores it in the cell.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using QuameVio.Lannodex.Bubbles;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.Lannodex.LevelEditor
{
  public class DoubleColorPaintable : BubblePaintable
  {
    /// <summary>
    /// These fields mirror the bubble's per-half settings. The randomizers stay null until a random
    /// paint is picked for that half.
    /// </summary>
    BubbleColorMask m_rightColor;
    bool isRightRandomizable;
    ColorRandomizer rightColorRandomizer = null;
    bool isRightRandomComplement;
    RandomComplementMethod rightRandomComplementMethod;
        
    BubbleColorMask m_leftColor;
    bool isLeftRandomizable;
    ColorRandomizer leftColorRandomizer = null;
    bool isLeftRandomComplement;
    RandomComplementMethod leftRandomComplementMethod;

    [SerializeField]
    private Transform m_leftArtParent;

    [SerializeField]
    private Transform m_rightArtParent;

    [SerializeField]
    private Animator m_artPrefab;

    private Animator m_leftAnimator;
    private Animator m_rightAnimator;

    /// <summary>
    /// Two copies of the same art prefab are made, and every object in each copy is moved to the
    /// brush's own layer.
    /// </summary>
    private void Awake()
    {
      m_leftAnimator = Instantiate(m_artPrefab,
        m_leftArtParent.position,
        m_leftArtParent.rotation,
        m_leftArtParent);

      foreach(Transform child in m_leftAnimator.GetComponentsInChildren<Transform>())
      {
        child.gameObject.layer = this.gameObject.layer;
      }

      m_rightAnimator = Instantiate(m_artPrefab, 
        m_rightArtParent.position,
        m_rightArtParent.rotation,
        m_rightArtParent);

      foreach(Transform child in m_rightAnimator.GetComponentsInChildren<Transform>())
      {
        child.gameObject.layer = this.gameObject.layer;
      }

      // The preview starts blue on the left and red on the right. The animator bool is named by
      // the enum's ToString, so these color names must match the animator's parameters.
      m_leftColor = BubbleColorMask.blue;
      m_rightColor = BubbleColorMask.red;

      m_leftAnimator.SetBool(m_leftColor.ToString(), true);
      m_rightAnimator.SetBool(m_rightColor.ToString(), true);
    }
    
    protected override void OnLeftClick(PointerEventData eventData)
    {
      // Colors are refreshed before the base click handling runs.
      UpdateColors();
      base.OnLeftClick(eventData);
    }

    protected override void OnRightClick(PointerEventData eventData)
    {
      UpdateColors();
      base.OnRightClick(eventData);
    }

    /// <summary>
    /// The LevelEditor is looked up on every click. If a paint is none of the three handled types,
    /// that half keeps its previous settings.
    /// </summary>
    private void UpdateColors()
    {
      QuameVio.BubbleShooter.LevelEditor.LevelEditor levelEditor =
        GameObject.FindObjectOfType<QuameVio.BubbleShooter.LevelEditor.LevelEditor>();
      if (levelEditor == null)
      {
        LogIt.Error(this, "null levelEditor");
        return;
      }
      if (levelEditor.activePaint1 is ColoredBubblePaintable)
      {
        m_leftColor = (levelEditor.activePaint1 as ColoredBubblePaintable).color;
        isLeftRandomizable = false;

        leftColorRandomizer = null;
        isLeftRandomComplement = false;
        leftRandomComplementMethod = RandomComplementMethod.undefined;
      }
      else if (levelEditor.activePaint1 is RandomBubblePaintable)
      {
        // A random paint makes the half colorless and takes the paint's randomizer; the color is
        // chosen later when the bubble is randomized.
        m_leftColor = BubbleColorMask.colorless;
        isLeftRandomizable = true;

        leftColorRandomizer = (levelEditor.activePaint1 as RandomBubblePaintable).colorRandomizer;
        isLeftRandomComplement = false;
        leftRandomComplementMethod = RandomComplementMethod.undefined;
      }
      else if (levelEditor.activePaint1 is RandomComplementBubblePaintable)
      {
        m_leftColor = BubbleColorMask.colorless;
        isLeftRandomizable = true;

        leftColorRandomizer = 
          (levelEditor.activePaint1 as RandomComplementBubblePaintable).colorRandomizer;
        isLeftRandomComplement = true;
        leftRandomComplementMethod = 
          (levelEditor.activePaint1 as RandomComplementBubblePaintable).randomComplementMethod;
      }

      if (levelEditor.activePaint2 is ColoredBubblePaintable)
      {
        m_rightColor = (levelEditor.activePaint2 as ColoredBubblePaintable).color;
        isRightRandomizable = false;

        rightColorRandomizer = null;
        isRightRandomComplement = false;
        rightRandomComplementMethod = RandomComplementMethod.undefined;
      }
      else if (levelEditor.activePaint2 is RandomBubblePaintable)
      {
        m_rightColor = BubbleColorMask.colorless;
        isRightRandomizable = true;

        rightColorRandomizer = (levelEditor.activePaint2 as RandomBubblePaintable).colorRandomizer;
        isRightRandomComplement = false;
        rightRandomComplementMethod = RandomComplementMethod.undefined;
      }
      else if (levelEditor.activePaint2 is RandomComplementBubblePaintable)
      {
        m_rightColor = BubbleColorMask.colorless;
        isRightRandomizable = true;
        rightColorRandomizer = 
          (levelEditor.activePaint2 as RandomComplementBubblePaintable).colorRandomizer;
        isRightRandomComplement = true;
        rightRandomComplementMethod = 
          (levelEditor.activePaint2 as RandomComplementBubblePaintable).randomComplementMethod;
      }

      UpdateAnimators();
    }

    private void UpdateAnimators()
    {
      SetColorOnAnimator(m_leftAnimator, m_leftColor);
      SetColorOnAnimator(m_rightAnimator, m_rightColor);
    }

    /// <summary>
    /// Uses the same one-bool-per-color mapping as DoubleColorBubble, but a null animator is
    /// skipped silently.
    /// </summary>
    private void SetColorOnAnimator(Animator anim, BubbleColorMask color)
    {
      if (anim != null)
      {
        bool colorless = (color == BubbleColorMask.colorless);
        bool red = (color == BubbleColorMask.red);
        bool blue = (color == BubbleColorMask.blue);
        bool green = (color == BubbleColorMask.green);
        bool yellow = (color == BubbleColorMask.yellow);
        bool teal = (color == BubbleColorMask.teal);
        bool purple = (color == BubbleColorMask.purple);

        anim.SetBool("colorless", colorless);
        anim.SetBool("red", red);
        anim.SetBool("blue", blue);
        anim.SetBool("green", green);
        anim.SetBool("yellow", yellow);
        anim.SetBool("teal", teal);
        anim.SetBool("purple", purple);
      }
    }

    public override void OnClick(QuameVio.BubbleShooter.LevelEditor.LevelEditor levelEditor, VectorHex gridPosition)
    {
      // If GetBubble does not return a DoubleColorBubble, the cell is still cleared and then set
      // with null.
      DoubleColorBubble bubble = GetBubble(levelEditor) as DoubleColorBubble;

      RemoveBubbles(levelEditor.board, gridPosition);
      
      if (bubble != null)
      {
        // The bubble's isRandomizable setter writes only the base flag; its getter reads the
        // per-half flags copied below.
        bubble.isRandomizable = (isLeftRandomizable || isRightRandomizable);
        bubble.LeftColor = m_leftColor;
        bubble.isLeftRandomizable = this.isLeftRandomizable;
        if (this.isLeftRandomizable)
        {
          // UpdateColors sets isLeftRandomizable true only together with a randomizer taken from
          // the paint, so the randomizer is present here. The shared base randomizer and
          // randomType are overwritten by the right half when both halves are random.
          bubble.colorRandomizer = this.leftColorRandomizer;
          bubble.randomType = this.leftColorRandomizer.randomType;
          bubble.leftColorRandomizer = this.leftColorRandomizer;
          bubble.leftRandomType = this.leftColorRandomizer.randomType;
          bubble.isLeftRandomComplement = this.isLeftRandomComplement;
          bubble.leftRandomComplementMethod = this.leftRandomComplementMethod;
        }

        bubble.RightColor = m_rightColor;
        bubble.isRightRandomizable = this.isRightRandomizable;
        if (this.isRightRandomizable)
        {
          bubble.colorRandomizer = this.rightColorRandomizer;
          bubble.randomType = this.rightColorRandomizer.randomType;
          bubble.rightColorRandomizer = this.rightColorRandomizer;
          bubble.rightRandomType = this.rightColorRandomizer.randomType;
          bubble.isRightRandomComplement = this.isRightRandomComplement;
          bubble.rightRandomComplementMethod = this.rightRandomComplementMethod;
        }

        // Normalize runs after both halves are set, so each colorless random half gets its label.
        bubble.Normalize();
      }
      
      SetCell(levelEditor.board, gridPosition, bubble);
    }
  }
}
