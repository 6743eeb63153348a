/*
 * Requests each configured event id in turn. Before the next id, it waits until the IAM status is
 * back to IDLE and LowItemPurchaseFlow.BlockEvent has cleared, and it finishes after the last id;
 * a null or empty list finishes at once.
 */
using HutongGames.PlayMaker;
using System.Collections;

[ActionCategory("Collection")]
public class ProcessLowItemEventAction : QuameVio.Lannodex.CollectionAction
{
    public string[] eventIds;

    public override void OnEnter()
    {
        base.OnEnter();

        if (eventIds == null || eventIds.Length == 0)
        {
            Finish();
            return;
        }

        StartCoroutine(ProcessAllEventIds());
    }

    IEnumerator ProcessAllEventIds()
    {
        for (int i = 0; i < eventIds.Length; i++)
        {
            Sony.IAM.Request(eventIds[i]);
            while (Sony.IAM.InAppMessageStatus != Sony.IAMState.IDLE)
            {
                yield return null;
            }

            // A purchase flow still holding this flag keeps the next id from being requested.
            while (LowItemPurchaseFlow.BlockEvent)
            {
                yield return null;
            }
        }

        Finish();
    }
}
