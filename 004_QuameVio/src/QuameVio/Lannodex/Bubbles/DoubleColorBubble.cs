/*
 * Models a bubble with two halves, left and right, each with its own color, its own Animator built
 * from a prefab, and its own random-color settings. The combined color mask is the bitwise OR of
 * the halves, and setting the mask sets both halves to the same value. Normalize clears random
 * halves to colorless and shows a label for them, and Randomize rolls their colors. OnBubbleThrown
 * records the thrown bubble's color, and PopAnimationSequence later uses it to pick the pop
 * effect. Awake must create the animators before color changes reach them; Start then reapplies
 * the stored colors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex.Bubbles
{
  public class DoubleColorBubble : ColoredBubbleBase, IHandleBubbleThrown
  {

    #region FIELDS

    [SerializeField]
    private Animator m_leftArtPrefab;

    [SerializeField]
    private Animator m_rightArtPrefab;

    [SerializeField]
    private Transform m_leftArtParent;

    [SerializeField]
    private Transform m_rightArtParent;

    [SerializeField]
    private GameObject m_rainbowBubblePopVfx;

    [SerializeField]
    private ColorGameObjectPair[] popEffectPrefabPairs;

    private Animator m_leftAnimator;
    private Animator m_rightAnimator;

    private BubbleColorMask m_rightColor;

    [SerializeField]
    private TextMesh rightRandomText;

    private BubbleColorMask m_leftColor;

    [SerializeField]
    private TextMesh leftRandomText;

    /// <summary>
    /// Color of the most recently thrown bubble, as reported through OnBubbleThrown. It keys the
    /// pop effect lookup and keeps the enum default until a throw is reported.
    /// </summary>
    private BubbleColorMask m_lastThrownColor;

    #endregion // FIELDS

    #region PROPERTIES

    /// <summary>
    /// Built once, on first access, from popEffectPrefabPairs. Dictionary.Add throws if two pairs
    /// share a color.
    /// </summary>
    private Dictionary<BubbleColorMask, GameObject> m_popEffectPrefabs;

    private Dictionary<BubbleColorMask, GameObject> popEffectPrefabs
    {
      get
      {
        if (m_popEffectPrefabs == null)
        {
          m_popEffectPrefabs = new Dictionary<BubbleColorMask, GameObject>();
          foreach (var pair in popEffectPrefabPairs)
          {
            m_popEffectPrefabs.Add(pair.color, pair.gameObject);
          }
        }

        return m_popEffectPrefabs;
      }
    }

    public override BubbleColorMask bubbleColorMask
    {
      get
      {
        // The halves are combined with a bitwise OR, so the result matches a single color only
        // when both halves agree.
        return LeftColor | RightColor;
      }
      set
      {
        LeftColor = value;
        RightColor = value;
      }
    }

    public override bool isRandomizable
    {
      get
      {
        // The getter ignores the base flag and reports only the two per-half flags, so a value
        // written through the setter is not what is read back.
        return this.isLeftRandomizable || this.isRightRandomizable;
      }
      set
      {
        base.isRandomizable = value;
      }
    }

    public BubbleColorMask RightColor
    {
      get
      {
        return this.m_rightColor;
      }
      set
      {
        // Work happens only on a real change. Before Awake, m_rightAnimator is null, so
        // SetColorOnAnimator logs an error and returns; Start reapplies the color afterwards.
        if (this.m_rightColor != value)
        {
          this.m_rightColor = value;

          if (rightRandomText)
          {
            rightRandomText.text = string.Empty;
          }

          SetColorOnAnimator(m_rightAnimator, m_rightColor);
        }
      }
    }

    public bool isRightRandomizable { get; set; }

    public ColorRandomizer rightColorRandomizer { get; set; }

    public RandomType rightRandomType { get; set; }

    public bool isRightRandomComplement { get; set; }

    public RandomComplementMethod rightRandomComplementMethod { get; set; }

    public BubbleColorMask LeftColor
    {
      get
      {
        return this.m_leftColor;
      }
      set
      {
        if (this.m_leftColor != value)
        {
          this.m_leftColor = value;

          if (leftRandomText)
          {
            leftRandomText.text = string.Empty;
          }

          // Clearing the label here is why Normalize sets the color before writing the label.
          SetColorOnAnimator(m_leftAnimator, m_leftColor);
        }
      }
    }

    public bool isLeftRandomizable { get; set; }

    public ColorRandomizer leftColorRandomizer { get; set; }

    public RandomType leftRandomType { get; set; }

    public bool isLeftRandomComplement { get; set; }

    public RandomComplementMethod leftRandomComplementMethod { get; set; }

    #endregion // PROPERTIES

    /// <summary>
    /// Each art prefab is instantiated as a child of its parent transform, at that parent's
    /// position and rotation.
    /// </summary>
    private void Awake()
    {
      m_leftAnimator = Instantiate(m_leftArtPrefab,
        m_leftArtParent.position,
        m_leftArtParent.rotation,
        m_leftArtParent);

      m_rightAnimator = Instantiate(m_rightArtPrefab,
        m_rightArtParent.position,
        m_rightArtParent.rotation,
        m_rightArtParent);
    }
    private void Start()
    {
      // Reapplies any color stored before Awake, when the animators did not yet exist.
      SetColorOnAnimator(m_leftAnimator, m_leftColor);
      SetColorOnAnimator(m_rightAnimator, m_rightColor);
    }

    public void OnBubbleThrown(IBubble bubble)
    {
      m_lastThrownColor = bubble.bubbleColorMask;
    }

    /// <summary>
    /// Both halves are hidden at once. The pop effect plays only for a popped bubble; a dropped
    /// bubble gets no effect from this sequence.
    /// </summary>
    protected override IEnumerator PopAnimationSequence()
    {
      m_rightAnimator.gameObject.SetActive(false);
      m_leftAnimator.gameObject.SetActive(false);

      if (!isDropped)
      {
        yield return StartCoroutine(PlayVFXBasedOnBubble(m_lastThrownColor));
      }
    }

    /// <summary>
    /// Reactivates the animator's object, which undoes the hiding in PopAnimationSequence, then
    /// sets one bool per color. Each bool is an exact equality test, so at most one is true; a mask
    /// with several color bits sets all seven to false.
    /// </summary>
    private void SetColorOnAnimator(Animator anim, BubbleColorMask color)
    {
      if (anim == null)
      {
        LogIt.Error(this, "null anim");
        return;
      }

      if (anim.gameObject != null)
      {
        anim.gameObject.SetActive(true);
      }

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

    /// <summary>
    /// Starts from the base mapping and adds ten per-half keys. Each property name is taken from a
    /// lambda expression, so it follows the property declaration. Dictionary.Add throws if the base
    /// mapping already holds any of these keys.
    /// </summary>
    protected override Dictionary<string, string> KeyAndPropertyNameMapping()
    {
      Dictionary<string, string> props = base.KeyAndPropertyNameMapping();

      MemberInfo member = null;
      member = PropertyHelper<DoubleColorBubble>.GetProperty<BubbleColorMask>(
        x => x.LeftColor);
      props.Add("LeftColor", member.Name);
      member = PropertyHelper<DoubleColorBubble>.GetProperty<bool>(
        x => x.isLeftRandomizable);
      props.Add("isLeftRandomizable", member.Name);
      member = PropertyHelper<DoubleColorBubble>.GetProperty<RandomType>(
        x => x.leftRandomType);
      props.Add("leftRandomType", member.Name);
      member = PropertyHelper<DoubleColorBubble>.GetProperty<bool>(
        x => x.isLeftRandomComplement);
      props.Add("isLeftRandomComplement", member.Name);
      member = PropertyHelper<DoubleColorBubble>.GetProperty<RandomComplementMethod>(
        x => x.leftRandomComplementMethod);
      props.Add("leftRandomComplementMethod", member.Name);
      member = PropertyHelper<DoubleColorBubble>.GetProperty<BubbleColorMask>(
        x => x.RightColor);
      props.Add("RightColor", member.Name);
      member = PropertyHelper<DoubleColorBubble>.GetProperty<bool>(
        x => x.isRightRandomizable);
      props.Add("isRightRandomizable", member.Name);
      member = PropertyHelper<DoubleColorBubble>.GetProperty<RandomType>(
        x => x.rightRandomType);
      props.Add("rightRandomType", member.Name);
      member = PropertyHelper<DoubleColorBubble>.GetProperty<bool>(
        x => x.isRightRandomComplement);
      props.Add("isRightRandomComplement", member.Name);
      member = PropertyHelper<DoubleColorBubble>.GetProperty<RandomComplementMethod>(
        x => x.rightRandomComplementMethod);
      props.Add("rightRandomComplementMethod", member.Name);
      // Removes the base single-color keys, so only the per-half keys stay in the mapping.
      if (props.ContainsKey("colorMask"))
      {
        props.Remove("colorMask");
      }
      if (props.ContainsKey("isRandomizable"))
      {
        props.Remove("isRandomizable");
      }

      if (props.ContainsKey("randomType"))
      {
        props.Remove("randomType");
      }

      if (props.ContainsKey("randomComplement"))
      {
        props.Remove("randomComplement");
      }

      if (props.ContainsKey("randomComplementMethod"))
      {
        props.Remove("randomComplementMethod");
      }

      return props;
    }

    /// <summary>
    /// OverridePopEffectPrefab takes priority over the per-color table. If neither yields an
    /// instance, the coroutine ends at once, and the collider and art are left as they are.
    /// </summary>
    private IEnumerator PlayVFXBasedOnBubble(BubbleColorMask thrownColor)
    {
      GameObject popEffect = null;
      if (OverridePopEffectPrefab != null)
      {
        popEffect = PoolManager.GetInstance(OverridePopEffectPrefab);
      }
      else if (popEffectPrefabs.ContainsKey(thrownColor))
      {
        popEffect = PoolManager.GetInstance(popEffectPrefabs[thrownColor]);
      }

      if (popEffect == null)
      {
        yield break;
      }

      // The effect is attached at the bubble's origin with unit scale and no rotation.
      popEffect.transform.SetParent(this.gameObject.transform);
      popEffect.transform.localPosition = Vector3.zero;
      popEffect.transform.localScale = Vector3.one;
      popEffect.transform.localRotation = Quaternion.identity;
      ParticleSystem childParticleSystem = popEffect.GetComponentInChildren<ParticleSystem>();
      if (childParticleSystem != null)
      {
        childParticleSystem.Play();
      }

      // The collider is disabled and the art hidden only once an effect instance exists.
      if (collider2d != null)
      {
        collider2d.enabled = false;
      }

      if (bubbleArt != null)
      {
        bubbleArt.SetActive(false);
      }

      IPopEffectPoolable effectPoolable = popEffect.GetComponent<IPopEffectPoolable>();
      if (effectPoolable != null)
      {
        // If the bubble is neither dropped nor popped, the enum default is passed to
        // CanFillSuperMeter.
        SuperManager.PopOrDrop popOrDrop = default(SuperManager.PopOrDrop);
        if (isDropped)
        {
          popOrDrop = SuperManager.PopOrDrop.Drop;
        }
        else if (isPopped) 
        {
          popOrDrop = SuperManager.PopOrDrop.Pop;
        }

        // The effect is aimed at the super meter orb only when the super manager allows filling
        // and a HUD exists; otherwise InitTarget gets null.
        bool canFill = superManager.CanFillSuperMeter(this, popOrDrop);

        if (canFill && superMeterHud != null)
        {
          effectPoolable.InitTarget(superMeterHud.MeterOrbLocationTransform);
        }
        else
        {
          effectPoolable.InitTarget(null);
        }
      }

      // Waits one frame at a time while the child particle system plays. Without a particle
      // system, the effect is pooled again straight away.
      while (childParticleSystem != null && childParticleSystem.isPlaying)
      {
        yield return null;
      }

      PoolManager.PoolObject(popEffect);
    }

    /// <summary>
    /// For each randomizable half, the color is set to colorless first and the label written
    /// second. The color setter clears the label, so the reverse order would erase it. A fixed half
    /// only has its label cleared.
    /// </summary>
    public override void Normalize()
    {
      if (this.isLeftRandomizable)
      {
        LeftColor = BubbleColorMask.colorless;
        RollRandomName(
          leftColorRandomizer, 
          isLeftRandomComplement, 
          leftRandomComplementMethod,
          leftRandomText
        );
      }
      else
      {
        leftRandomText.text = string.Empty;
      }

      if (this.isRightRandomizable)
      {
        RightColor = BubbleColorMask.colorless;
        RollRandomName(
          rightColorRandomizer, 
          isRightRandomComplement, 
          rightRandomComplementMethod,
          rightRandomText
        );
      }
      else
      {
        rightRandomText.text = string.Empty;
      }
    }

    /// <summary>
    /// Builds the label from the randomizer's randomType name in upper case. For a complement, the
    /// first letter is replaced with 'O' for notOnce and 'E' otherwise. For example, a name "ABCD"
    /// becomes "OBCD" or "EBCD".
    /// </summary>
    private void RollRandomName(
      ColorRandomizer colorRandomizer, 
      bool isRandomComplement, 
      RandomComplementMethod randomComplementMethod,
      TextMesh randomBubbleText)
    {
      string name = colorRandomizer.randomType.ToString().ToUpper();
      if (isRandomComplement)
      {
        char leadChar = 'E';
        if (randomComplementMethod == RandomComplementMethod.notOnce)
        {
          leadChar = 'O';
        }
        name = leadChar + name.Substring(1, name.Length - 1);
      }

      if (randomBubbleText == null)
      {
        Debug.LogError("Cannot find randomBubbleText on " + name);
      }
      else
      {
        randomBubbleText.text = name;
      }
    }

    /// <summary>
    /// Does nothing unless at least one half is randomizable. A forced call first resets the shared
    /// base colorRandomizer. DoubleColorPaintable.OnClick sets that randomizer from the last
    /// randomizable half.
    /// </summary>
    public override void Randomize(bool forced)
    {
      if (!isRandomizable)
      {
        return;
      }
      if (forced)
      {
        colorRandomizer.ResetActiveRandomBubble();
        Randomize();
      }
      else
      {
        Randomize();
      }
    }

    [ContextMenu("My Color")]
    public void ShowColor()
    {
      LogIt.Tom(
        "Color L-"+LeftColor +" R-"+RightColor +" W-"+bubbleColorMask
      );
    }

    /// <summary>
    /// Only the randomizable halves are rolled. The setters push a color only when it changes, so
    /// both animators are updated explicitly afterwards, which also covers an unchanged roll.
    /// </summary>
    [ContextMenu("Randomize Me")]
    public override void Randomize() 
    {
      if (this.isLeftRandomizable)
      {
        LeftColor = RollRandom(
          leftColorRandomizer, 
          isLeftRandomComplement, 
          leftRandomComplementMethod,
          leftRandomText
        );
      }
      
      if (this.isRightRandomizable)
      {
        RightColor = RollRandom(
          rightColorRandomizer, 
          isRightRandomComplement, 
          rightRandomComplementMethod,
          rightRandomText
        );
      }

      SetColorOnAnimator(m_leftAnimator, m_leftColor);
      SetColorOnAnimator(m_rightAnimator, m_rightColor);
    }

    /// <summary>
    /// A plain random half uses GetRandomColor. A complement half uses GetRandomComplementOnce when
    /// the method is notOnce, and GetRandomComplementEach for any other method. The label is
    /// cleared because a real color replaces it.
    /// </summary>
    private BubbleColorMask RollRandom(
      ColorRandomizer colorRandomizer, 
      bool isRandomComplement, 
      RandomComplementMethod randomComplementMethod,
      TextMesh randomBubbleText)
    {
      BubbleColorMask color = BubbleColorMask.colorless;
      if (!isRandomComplement)
      {
        color = colorRandomizer.GetRandomColor();
      }
      else if (randomComplementMethod == RandomComplementMethod.notOnce)
      {
        color = colorRandomizer.GetRandomComplementOnce();
      }
      else
      {
        color = colorRandomizer.GetRandomComplementEach();
      }

      if (randomBubbleText != null)
      {
        randomBubbleText.text = string.Empty;
      }

      return color;
    }
  }
}
