/*
 * Shows an animated popup for a newly unlocked decoration. Init builds the localized unlock
 * message and sets the decoration's thumbnail sprite, and PlayUnlockSFX plays the unlock sound
 * through the shared audio manager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Frameworks.QuameVioSound;

namespace QuameVio.Lannodex
{
		public class DecorationUnlockedPopup : AnimatorOneShotAnimation
		{
				[SerializeField]
				private SmurfDatabase m_npcDatabase;
				[SerializeField]
				private Text m_unlockedText;
				[SerializeField]
				private SpriteRenderer m_decorationSpriteRenderer;
				[SerializeField]
				private AudioClip m_sfxDecorationUnlock;

				private DecorationData m_unlockedDecorationData;

				public DecorationUnlockedPopup()
				{
				}

				public void Init(DecorationData decorationData)
				{
						m_unlockedDecorationData = decorationData;

						// The localized template serves as the format string, and the decoration's
						// localized name is its only argument.
						m_unlockedText.text = String.Format(Localization.GetText ("You_Unlocked_Item", null), Localization.GetText(m_unlockedDecorationData.nameLocalizationId, null));

						// The thumbnail is looked up by decoration id through a static loader
						// method.
						m_decorationSpriteRenderer.sprite = CollectionNpcGraphicLoader.GetDecorationThumbnailSprite (decorationData.id);
				}

				public void PlayUnlockSFX()
				{
						AudioManager.instance.PlaySoundEffect (m_sfxDecorationUnlock);
				}
		}
}
