/*
 * Map button for one level: its index, lock state and star count, plus a click event that passes
 * the button itself.
 */
using System;

namespace QuameVio.BubbleShooter
{
    public interface IMapLevelButton
    {
        event Action<IMapLevelButton> ClickEvent;

        int levelIndex { get; set; }

        bool locked { get; set; }

        int starCount { get; set; }

        void Init();
    }
}
