/*
 * A popup that stores an id, then when its intro starts looks that id up in the smurf database to
 * show the entry's bubble icon, falling back to a fixed icon name when the lookup fails.
 * PopuplateData must run before the intro starts, because the lookup reads the stored id at that
 * point. Once the intro ends, the popup waits two seconds and closes itself through the base close
 * handler.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
   public class CollectSmurfWinPopup : ClosePopup
   {
      [SerializeField] private Image m_bubbleImage;
      [SerializeField] private IconDatabase m_iconDatabase;
      [SerializeField] private SmurfDatabase m_smurfDatabase;

      private string npcId;
      
      public void PopuplateData(string smurfId)
      {
         if(string.IsNullOrEmpty(smurfId))
         {
            LogIt.Error(this, "Received a null or empty smurId");
         }
         
         // The id is stored even after the error is logged, and the intro lookup then uses it as
         // it is.
         npcId = smurfId;
      }

      protected override void OnIntroStart()
      {
         base.OnIntroStart();
         
         if(m_iconDatabase == null || m_bubbleImage == null)
         {
            LogIt.Error(this, "m_iconDatabase or m_bubbleImage are not assigned");
            return;
         }

         SmurfData smurfData;
         if (m_smurfDatabase.TryGetSmurfData(npcId, out smurfData))
         {
            var iconSprite = m_iconDatabase.GetIcon(smurfData.bubbleIconName);
            // A missing icon leaves the image's current sprite unchanged rather than clearing it.
            if (iconSprite)
            {
               m_bubbleImage.sprite = iconSprite;
            }
         }
         else
         {
            m_bubbleImage.sprite = m_iconDatabase.GetIcon("smurfBubble");
         }
      }

      protected override void OnIntroEnd()
      {
         base.OnIntroEnd();
         StartCoroutine(InitiateCloseSequence());
      }

      private IEnumerator InitiateCloseSequence()
      {
         //wait for some time and call on close
         yield return new WaitForSeconds(2.0f);
         OnCloseClicked();
      }
   }
}
