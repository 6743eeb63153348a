/*
 * Declares an internal contract that sets and gets one text value.
 */
namespace Jp.Ne.Donuts
{
    internal interface IBoard
    {
        void SetText(string str);
        string GetText();
    }
}
