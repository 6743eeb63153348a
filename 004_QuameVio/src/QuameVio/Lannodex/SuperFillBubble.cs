/*
 * Layer-1 bubble with a signed fill amount that picks positive or negative art and pop effect, and
 * that takes its colour from the layer-0 bubble in its cell. At each turn start it reads that
 * bubble again, records its colour, and subscribes to its pop if it is a ColoredBubble not of the
 * super colour, so the two pop together. The fill amount is saved under "fillAmount" and defaults
 * to 2 when the key is missing.
 */
namespace QuameVio.Lannodex
{
	using System.Collections.Generic;
	using UnityEngine;
	using BubbleShooter;
	using System;

	public class SuperFillBubble : BaseBubble, IHandleTurnStart
	{
        private const int DEFAULT_FILL_AMOUNT = 2;

        public const string saveDataFillAmountKey = "fillAmount";
        
        public const int SuperFillLayer = 1;

        [SerializeField]
        [Header("Super Fill Bubble")]
        private int m_FillAmount;

        //Art
        [SerializeField]
		private GameObject m_ArtPrefabPositive;
		[SerializeField]
		private GameObject m_PopEffectPositive;
		[SerializeField]
		private GameObject m_ArtPrefabNegative;
		[SerializeField]
		private GameObject m_PopEffectNegative;
		[SerializeField]
		private GameObject m_PopEffectDropped;

		/// <summary>
		/// Colour reported when there is no affected bubble; the setter keeps it current.
		/// </summary>
		private BubbleColorMask m_SavedColorMask;

		private IBubble m_AffectedBubble;
        private bool m_effectApplied = false;
        
        public bool effectApplied
        {
            set { m_effectApplied = value; }
            get { return m_effectApplied; }
        }

        public virtual int fillAmount
        {
            get
            {
                return m_FillAmount;
            }
            set
            {
                // Setting 0 logs a warning and stores 1, which selects the positive art; any other
                // value is kept. Art is swapped on every set.
                m_FillAmount = value;

                if (m_FillAmount == 0)
                {
					LogIt.Warn(this, "m_FillAmount is zero. Defaulting to 1. (You might want to change this)");
                    m_FillAmount = 1;
                }
                                
                //Update the art asset
                UpdateArt();
            }
        }

		public override GameObject popEffectPrefab
		{
			get
			{
				// The dropped effect is used when this bubble dropped or when superManager says
				// the last shot makes no super; otherwise the fill sign decides. The getter
				// ignores whatever the setter passes to base.
				if (isDropped || !superManager.LastBubbleShotGeneratesSuper()) {
					return m_PopEffectDropped;
				} else {
					return superFillPopEffect;
				}
			}

			set
			{
				base.popEffectPrefab = value;
			}
		}

		public GameObject superFillPopEffect
		{
			get
			{
				if (fillAmount < 0) {
					return m_PopEffectNegative;
				}
				else {
					return m_PopEffectPositive;
				}

			}
		}

		public override BubbleColorMask bubbleColorMask
		{
			get
			{
				if (m_AffectedBubble == null ) {
					return m_SavedColorMask;
				}
				else {
					return m_AffectedBubble.bubbleColorMask;
				}
			}

			set 
			{
				// Writes reach the affected bubble and are always kept locally, so the colour
				// survives after the bubble is lost.
				if (m_AffectedBubble != null) {
					m_AffectedBubble.bubbleColorMask = value;
				}
				m_SavedColorMask = value;
			}
		}
        #region IBubble implementation

		public override int layer { get { return SuperFillLayer; } }

		public override void OnSpawn ()
		{
            // Base spawn runs first; UpdateArt then picks art by the current fill amount.
            base.OnSpawn ();

			UpdateArt();

		}
        #endregion
            
		public override void Drop()
		{
			base.Drop ();
			
		}

		public void OnTurnStart ()
		{
			m_AffectedBubble = board.GetCell (Position, 0);
			if (m_AffectedBubble != null)
			{
				ColoredBubble coloredBubble = m_AffectedBubble as ColoredBubble;
                // Removing before adding stops repeated turn starts from stacking the handler.
                // Bubbles already of the super colour are not linked.
                if (coloredBubble != null && coloredBubble.bubbleColorMask != superManager.superColor) {
				    coloredBubble.PopEvent -= AffectedBubble_PopEvent;
				    coloredBubble.PopEvent += AffectedBubble_PopEvent;
                }
                m_SavedColorMask = m_AffectedBubble.bubbleColorMask;
				if (fillAmount < 0)
				{
					// Negative art is expected to carry a PopEffectNegativeBubbleArt, whose
					// particles are tinted with the current colour.
					PopEffectNegativeBubbleArt artComponent = bubbleArt.GetComponent<PopEffectNegativeBubbleArt>();
					artComponent.SetParticleColor (this.bubbleColorMask);

				}
			}
		}

		private void AffectedBubble_PopEvent(IBubble obj)
		{
			Pop ();
		}

		#region save data

		public override void Load(Dictionary<string, object> saveData)
		{
			base.Load(saveData);

			object fillAmountOut = null;
			if (saveData.TryGetValue(saveDataFillAmountKey, out fillAmountOut))
			{
				// Going through the setter means a saved 0 loads as 1 and the art is updated;
				// Convert.ToInt32 accepts any boxed numeric type.
				this.fillAmount = System.Convert.ToInt32(fillAmountOut);
			}
			else
			{
				LogIt.Warn( this, "SuperFillBubble has invalid amount. Defaulting to " + DEFAULT_FILL_AMOUNT + "." );
				this.fillAmount = DEFAULT_FILL_AMOUNT;
			}

			UpdateArt();
		}

		public override Dictionary<string, object> GetSaveData()
		{
			Dictionary<string, object> saveData = base.GetSaveData();
			
			saveData[saveDataFillAmountKey] = this.fillAmount;

			return saveData;
		}

		#endregion

        private void UpdateArt()
        {
            // With fillAmount 0, which the serialized field can still hold at spawn, neither
            // branch runs and the art is left as it is.
            if (fillAmount > 0)
            {
				SetArt(m_ArtPrefabPositive, artPlacement);
            }
            else if (fillAmount < 0)
            {
				SetArt(m_ArtPrefabNegative, artPlacement);
            }
        }

		protected override void SetArt(GameObject artPrefab, Transform artPlacement)
		{
			base.SetArt (artPrefab, artPlacement);
			UpdateArtColor (); // Needed because bubbleColorMask can be set before SetArt, and art is nuked during SetArt
		}

		private void UpdateArtColor() 
		{
			// Without a board nothing is tinted. Otherwise the layer-0 occupant is read again, and
			// only negative art gets its particle colour.
			if (board == null) {
				return;
			}

			m_AffectedBubble = board.GetCell (Position, 0);
			if (m_AffectedBubble != null)
			{
				if (fillAmount < 0)
				{
					PopEffectNegativeBubbleArt artComponent = bubbleArt.GetComponent<PopEffectNegativeBubbleArt>();
					artComponent.SetParticleColor (m_AffectedBubble.bubbleColorMask); // For some reason, this only works if it's called after SetArt
				}
			}
		}
	}
}
