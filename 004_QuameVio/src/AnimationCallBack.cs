/*
 * Raises the UnityEvent set on this component each time InvokeCallback is called.
 */
using UnityEngine;
using UnityEngine.Events;
public class AnimationCallBack : MonoBehaviour
{
   public UnityEvent Callback;
   public void InvokeCallback()
   {
      Callback.Invoke();
   }
}
