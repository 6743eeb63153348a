/*
 * Shows a mission's blurb, a progress meter and up to three item goals, and animates the panel
 * between a source transform and the popup service's attach point. PopulateMissionData must run
 * first, since it stores that source transform and fills the texts and icons. Update then watches
 * the base isOn flag: it starts the grow-and-fly intro when the popup is shown and not yet in, or
 * the shrink-and-return outro when it is hidden while in. Tween completion callbacks set isIn,
 * clear the transition flags and dispatch the intro or outro end events.
 */
namespace QuameVio.Lannodex
{
	using UnityEngine;
	using UnityEngine.UI;

	using DG.Tweening;

	using QuameVio.UI;
	using QuameVio.BubbleShooter;
	using QuameVio.Popups;

	public class MissionProgressPopup : MissionPopup
	{
		[SerializeField]
		protected Text m_missionBlurbText;

		[SerializeField]
		private GameObject m_firstItemParent;
		[SerializeField]
		private Image m_firstItemImage;
		[SerializeField]
		private Text m_firstItemProgressText;

		[SerializeField]
		private GameObject m_secondItemParent;
		[SerializeField]
		private Image m_secondItemImage;
		[SerializeField]
		private Text m_secondItemProgressText;

		[SerializeField]
		private GameObject m_thirdItemParent;
		[SerializeField]
		private Image m_thirdtemImage;
		[SerializeField]
		private Text m_thirdItemProgressText;

		[SerializeField]
		protected MissionDatabase m_missionDatabase = null;
		[SerializeField]
		private IconDatabase m_iconDatabase = null;
		[SerializeField]
		protected SmurfDatabase m_smurfDatabase = null;

		[SerializeField]
		private ImageFillMeter m_missionGoalMeter;

		[SerializeField]
		private RectTransform movementTarget;
		/// <summary>
		/// Comes from the popup data. The intro starts at its position and the outro returns there.
		/// It stays null until PopulateMissionData succeeds.
		/// </summary>
		private Transform m_scaleTransform;

		[SerializeField]
		private AudioClip m_meterFillingSFX;

        public Ease m_easeOpen = Ease.Linear;

        /// <summary>
        /// True once the intro scale tween completes and false again after the outro, so Update can
        /// tell which transition is due.
        /// </summary>
        private bool isIn;
        /// <summary>
        /// Base duration in seconds. Scale tweens take twice this (0.4 s), and each half of the hop
        /// takes 0.2 s.
        /// </summary>
        private float popupSpeed = 0.2f;

		private void Awake ()
		{
			// A near-zero scale rather than zero keeps the panel hidden until the intro grows it
			// to full size.
			movementTarget.localScale = new Vector3(0.00001f, 0.00001f, 0.00001f);
		}

		protected override void OnOutroEnd ()
		{
			base.OnOutroEnd ();

			// Resets the meter to zero after the base outro handling. The meter is optional, hence
			// the check.
			if (m_missionGoalMeter)
			{
				m_missionGoalMeter.SetInitialValue (0.0f);
			}
		}

		void TransitionOut ()
		{
            DispatchOutroStartEvent ();
            var scale = new Vector3(0.00001f, 0.00001f, 0.00001f);
            // Shrinking finishes at 0.4 s and its completion ends the outro. The two local moves
            // cancel out: down 3 units over 0.2 s, then up 3 units from 0.2 s, giving a dip.
            movementTarget.DOScale(scale, popupSpeed*2).OnComplete(TransitionOutComplete);
            movementTarget.DOBlendableLocalMoveBy(-Vector3.up*3, popupSpeed).SetEase(Ease.OutCirc);
            movementTarget.DOBlendableLocalMoveBy(Vector3.up*3, popupSpeed).SetEase(Ease.InCirc).SetDelay(popupSpeed);
            
            // Moving by source minus attach point returns the panel to the source. As a Vector2,
            // the offset carries only the x and y difference.
            Vector2 vector = m_scaleTransform.position -NewPopupService.Instance.attachPoint.position ;
            movementTarget.DOBlendableMoveBy(vector, popupSpeed*2);
        }

		void TransitionOutComplete()
		{
            isIn = false;
            isTransitioningOut = false;
            DispatchOutroEndEvent ();
        }

        protected override void RequestPlayEvent ()
		{
			base.RequestPlayEvent ();

			// Playing from this popup also closes it.
			OnCloseClicked ();
		}

		public void PopulateMissionData (MissionPopupData data)
		{
			// With an empty id nothing is filled and m_scaleTransform keeps its old value, which
			// may be null on first use.
			if (string.IsNullOrEmpty (data.missionId))
			{
				LogIt.Error ("MissionProgressPopup", "null or empty missionId");
				return;
			}

			m_scaleTransform = data.scaleFrom;
			DisplayBlurb (data);
			DisplayItemGoals (data);
		}

		public void StartAnimationForMissionPopup()
		{
            DispatchIntroStartEvent();

            // Dereferences m_scaleTransform, so PopulateMissionData must have run first.
            movementTarget.position = m_scaleTransform.position;
            movementTarget.localScale = new Vector3(0.00001f, 0.00001f, 0.00001f);
            // The scale tween ends at 0.4 s and triggers the intro end. The hop (up 0.1–0.3 s,
            // down 0.3–0.5 s) and the world move (0.1–0.5 s) run 0.1 s longer. Blendable tweens
            // add their offsets, so all three combine on one transform.
            movementTarget.DOScale(Vector3.one, popupSpeed*2).OnComplete(OnTranstioningInComplete);
            movementTarget.DOBlendableLocalMoveBy(Vector3.up*3, popupSpeed).SetEase(Ease.OutCirc).SetDelay(popupSpeed*0.5f);
            movementTarget.DOBlendableLocalMoveBy(-Vector3.up*3, popupSpeed).SetEase(Ease.InCirc).SetDelay(popupSpeed*1.5f);

            // Adding attach point minus source to the source position lands the panel on the
            // attach point.
            Vector3 vector = NewPopupService.Instance.attachPoint.position - m_scaleTransform.position;
            movementTarget.DOBlendableMoveBy(vector, popupSpeed*2).SetDelay(popupSpeed*0.5f);
		}

		protected override void OnIntroEnd ()
		{
			// Does not call the base. It only reports an overlapping outro, marks the popup as in,
			// and forces interactability when a canvas group exists.
			if (isTransitioningOut)
			{
				LogIt.Error (this, "Unexpected intro ending while outro is already running");
			}
			isTransitioningIn = false;
            isIn = true;

			if (canvasGroup && !interactable)
			{
				LogIt.Garth (this, "HACK: Popup " + name + " is making itself interactable!");
				interactable = true;
				canvasGroup.interactable = true;
			}
		}

        private void OnTranstioningInComplete ()
        { 
            isIn = true;
            isTransitioningIn = false;
            DispatchIntroEndEvent ();
        }

		void DisplayItemGoals (MissionPopupData data)
		{
			// Slots are shown by goal count; for example, two goals show the first and second
			// slots and hide the third. The third slot may be unassigned in the inspector.
			m_firstItemParent.SetActive (data.itemGoals.Length > 0);
			m_secondItemParent.SetActive (data.itemGoals.Length > 1);
			if (m_thirdItemParent)
			{
				m_thirdItemParent.SetActive (data.itemGoals.Length > 2);
			}

			if (m_missionGoalMeter)
			{
				if (m_meterFillingSFX)
				{
					AudioManager.instance.PlaySoundEffect (m_meterFillingSFX);
				}

				m_missionGoalMeter.fillAmount = data.missionProgressRatio;
			}

			if (data.itemGoals.Length > 0)
			{
				Debug.Log (Time.frameCount + " MissionProgressPopup first item: " + data.itemGoals [0].itemName + ", current: " + data.itemGoals [0].currentQuantity + ", total: " + data.itemGoals [0].totalQuantity );
				bool isSmurfType = m_smurfDatabase.NpcExists( data.itemGoals[0].itemName);
				// For example, 3 of 10 collected reads "3/10".
				m_firstItemProgressText.text = data.itemGoals[0].currentQuantity + "/" + data.itemGoals[0].totalQuantity;
				var  name = data.itemGoals[0].itemName;

				SmurfData smurf;
				// NPC goals show "RainbowBox" when coins are suppressed, else the NPC's bubble
				// icon; other goals use their item name as the icon key. Here only a local copy
				// changes, leaving the data untouched.
				if (isSmurfType && m_smurfDatabase.TryGetSmurfData(name,out smurf))
				{
					if (smurf.supressCoins)
					{
						name = "RainbowBox";
					}
					else
					{
						name = smurf.bubbleIconName;
					}
				}

				var newSprite = m_iconDatabase.GetIcon(name);


				if (newSprite == null)
				{
					// A missing icon is logged but still assigned, which clears the image.
					LogIt.Error ("MissionProgressPopup", "Received a null sprite for " + data.itemGoals [0].itemName);
				}

				m_firstItemImage.sprite = newSprite;
			}

			if (data.itemGoals.Length > 1)
			{
				Debug.Log (Time.frameCount + " MissionProgressPopup second item: " + data.itemGoals [1].itemName + ", current: " + data.itemGoals [1].currentQuantity + ", total: " + data.itemGoals[1].totalQuantity + ", proportion: ");
				m_secondItemProgressText.text = data.itemGoals[1].currentQuantity + "/" + data.itemGoals[1].totalQuantity;

				bool isSmurfType = m_smurfDatabase.NpcExists( data.itemGoals[1].itemName);

				SmurfData smurf;
				// Unlike the first slot, this writes the resolved icon name back into the shared
				// itemGoals array. Anyone holding that array sees the changed name, and the error
				// below reports the icon name.
				if (isSmurfType && m_smurfDatabase.TryGetSmurfData(data.itemGoals[1].itemName,out smurf))
				{
					if (smurf.supressCoins)
					{
						data.itemGoals[1].itemName = "RainbowBox";
					}
					else
					{
						data.itemGoals[1].itemName = smurf.bubbleIconName;
					}
				}


				var newSprite = m_iconDatabase.GetIcon(data.itemGoals[1].itemName);

				if (newSprite == null)
				{
					LogIt.Error ("MissionProgressPopup", "Received a null sprite for " + data.itemGoals [1].itemName);
				}

				m_secondItemImage.sprite = newSprite;
			}

			if (data.itemGoals.Length > 2 && m_thirdItemParent)
			{
				Debug.Log (Time.frameCount + " MissionProgressPopup second item: " + data.itemGoals [2].itemName + ", current: " + data.itemGoals [2].currentQuantity + ", total: " + data.itemGoals[2].totalQuantity + ", proportion: ");
				m_thirdItemProgressText.text = data.itemGoals[2].currentQuantity + "/" + data.itemGoals[2].totalQuantity;

				bool isSmurfType = m_smurfDatabase.NpcExists (data.itemGoals[2].itemName);
				SmurfData smurf;
				// Same icon-name resolution as the second slot, also writing back into the array.
				if (isSmurfType && m_smurfDatabase.TryGetSmurfData(data.itemGoals[2].itemName, out smurf))
				{
					if (smurf.supressCoins)
					{
						data.itemGoals[2].itemName = "RainbowBox";
					}
					else
					{
						data.itemGoals[2].itemName = smurf.bubbleIconName;
					}
				}

				var newSprite = m_iconDatabase.GetIcon (data.itemGoals[2].itemName);

				if (newSprite == null)
				{
					LogIt.Error ("MissionProgressPopup", "Received a null sprite for " + data.itemGoals [2].itemName);
				}

				m_thirdtemImage.sprite = newSprite;
			}

			// Goals beyond the third are never displayed; only an error is logged.
			if (data.itemGoals.Length > 3)
			{
				LogIt.Error ("MissionProgressPopup", "More than two item goals!");
			}
		}

		protected virtual void DisplayBlurb (MissionPopupData data) {
            Debug.Log( "DISPLAY BLURB MISSION PROGRESS POPUP data.localizedBlurb: "+ data.localizedBlurb );

			m_missionBlurbText.text = data.localizedBlurb;
		}

		protected override void Update ()
		{
            base.Update ();
            
            // Runs every frame after the base update. The two branches are exclusive, and isIn
            // keeps either transition from restarting once it has completed.
            if( isOn && !isTransitioningIn && !isIn )
            {
                StartAnimationForMissionPopup();
            }
            else if( !isOn && !isTransitioningOut && isIn )
            {
                TransitionOut();
            }
        }

        public void SetMovementTargetLocalScale (Vector3 newLocalScale)
        {
            // Allows outside callers to resize the animated panel. It logs and ignores the call
            // when the target is unassigned.
            if (movementTarget == null)
            {
                LogIt.Error (this, "null movementTarget");
                return;
            }
            movementTarget.localScale = newLocalScale;
        }
	}
}
