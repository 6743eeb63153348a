/*
 * Tints a pooled particle effect to match a bubble's color. SetParticleColor reads a
 * BubbleColorMask and writes one of seven start/end color pairs, set in the Inspector, into the
 * particle system's main module as its start color. The mask is tested color by color in a fixed
 * order and the first match wins. Only particles emitted after the call take the new start color.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

public class PopEffectNegativeBubbleArt : BubbleArtPoolable
{
    /// <summary>
    /// The effect whose main module is recolored; SetParticleColor reads it without a null check,
    /// so it has to be assigned.
    /// </summary>
    [SerializeField] private ParticleSystem m_particleSystem;
    /// <summary>
    /// Each color has a start and an end value, and the pair becomes a two-color MinMaxGradient, so
    /// each particle's start color is picked between the two.
    /// </summary>
    [SerializeField] private Color m_greenStart;
    [SerializeField] private Color m_greenEnd;
    [SerializeField] private Color m_purpleStart;
    [SerializeField] private Color m_purpleEnd;
    [SerializeField] private Color m_redStart;
    [SerializeField] private Color m_redEnd;
    [SerializeField] private Color m_tealStart;
    [SerializeField] private Color m_tealEnd;
    [SerializeField] private Color m_yellowStart;
    [SerializeField] private Color m_yellowEnd;
    [SerializeField] private Color m_blueStart;
    [SerializeField] private Color m_blueEnd;
    [SerializeField] private Color m_neutralStart;
    [SerializeField] private Color m_neutralEnd;

    /// <summary>
    /// The order of the tests sets the priority: green, purple, red, teal, yellow, blue. A mask
    /// with red and blue bits fails the green and purple tests, matches red and gets the red pair,
    /// and blue is never reached. A mask with none of the six bits falls through to the neutral
    /// pair.
    /// </summary>
    public void SetParticleColor(BubbleColorMask colorMask)
    {
        // MainModule is a struct view onto the particle system, so writing startColor through this
        // local copy still changes the system itself.
        ParticleSystem.MainModule mainModule = m_particleSystem.main;
        if ((colorMask & BubbleColorMask.green) == BubbleColorMask.green)
        {
            mainModule.startColor = new ParticleSystem.MinMaxGradient(m_greenStart, m_greenEnd);
        }
        else if ((colorMask & BubbleColorMask.purple) == BubbleColorMask.purple)
        {
            mainModule.startColor = new ParticleSystem.MinMaxGradient(m_purpleStart, m_purpleEnd);
        }
        else if ((colorMask & BubbleColorMask.red) == BubbleColorMask.red)
        {
            mainModule.startColor = new ParticleSystem.MinMaxGradient(m_redStart, m_redEnd);
        }
        else if ((colorMask & BubbleColorMask.teal) == BubbleColorMask.teal)
        {
            mainModule.startColor = new ParticleSystem.MinMaxGradient(m_tealStart, m_tealEnd);
        }
        else if ((colorMask & BubbleColorMask.yellow) == BubbleColorMask.yellow)
        {
            mainModule.startColor = new ParticleSystem.MinMaxGradient(m_yellowStart, m_yellowEnd);
        }
        else if ((colorMask & BubbleColorMask.blue) == BubbleColorMask.blue)
        {
            mainModule.startColor = new ParticleSystem.MinMaxGradient(m_blueStart, m_blueEnd);
        }
        else
        {
            mainModule.startColor = new ParticleSystem.MinMaxGradient(m_neutralStart, m_neutralEnd);
        }
    }
}
