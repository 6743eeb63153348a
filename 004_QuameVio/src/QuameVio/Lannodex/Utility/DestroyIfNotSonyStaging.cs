/*
 * Destroys its GameObject in Awake every time, with no condition.
 */
using UnityEngine;

namespace QuameVio.Lannodex.Utility
{
    public class DestroyIfNotSonyStaging : MonoBehaviour
    {

        void Awake()
        {
            Destroy(this.gameObject);
        }
    }
}
