/*
 * Deactivates this object every frame once the age is set and marks a minor.
 */
using UnityEngine;

public class AgeGatedElement : MonoBehaviour
{
    void Update()
    {
        if (CoppaCompliance.AgeSet && CoppaCompliance.IsMinor)
            gameObject.SetActive(false);
    }
}
