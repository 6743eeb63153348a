/*
 * Serializable set of colors that pairs a reward sequence type with background, bottom and three
 * particle systems' start and end colors.
 */
using System;
using UnityEngine;

[Serializable]
public struct BackgroundColor
{
    public RewardSequenceType rewardSequenceType;
    public Color backgroundColor;
    public Color bottomColor;

    public Color particleSystem1StartColor;
    public Color particleSystem1EndColor;

    public Color particleSystem2StartColor;
    public Color particleSystem2EndColor;

    public Color particleSystem3StartColor;
    public Color particleSystem3EndColor;
}
