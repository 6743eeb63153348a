/*
 * Level editor tool callbacks for a click and for hover enter, stay and exit over grid positions;
 * clickOnly and isHovering report its state.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
    public interface IPaintable
    {
        bool isHovering { get; }
        bool clickOnly { get; }
        string iconKey { get; }
        void OnClick(LevelEditor levelEditor, VectorHex gridPosition);
        void OnHoverEnter(LevelEditor levelEditor, VectorHex gridPosition);
        void OnHoverStay(LevelEditor levelEditor, VectorHex gridPosition);
        /// <summary>
        /// Unlike the other hover calls, exit takes no grid position.
        /// </summary>
        void OnHoverExit(LevelEditor levelEditor);
    }
}
