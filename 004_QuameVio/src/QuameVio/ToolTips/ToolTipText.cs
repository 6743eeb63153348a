/*
 * A base fade-and-rise tooltip plus a localized text field that callers fill in.
 */
using QuameVio.Frameworks.Localization;
using UnityEngine;

namespace QuameVio.ToolTips
{
    [AddComponentMenu("QuameVio/UI/Text Tool Tip")]
    public class ToolTipText : ToolTipBase
    {
        public TextWithFieldLocalizer toolTipText;
    }
}
