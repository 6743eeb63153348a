/*
 * Attribute that records a type for a property it marks.
 */
using UnityEngine;

public class BitMaskAttribute : PropertyAttribute
{
    public System.Type propType;

    public BitMaskAttribute(System.Type aType)
    {
        propType = aType;
    }
}
