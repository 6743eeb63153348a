/*
 * Lets a bubble expose the bubbles it is linked to, as an enumerable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
  public interface IConnectedBubble
  {
    IEnumerable<IBubble> GetConnectedBubbles();
  }
}
