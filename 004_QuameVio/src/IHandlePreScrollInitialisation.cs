/// <summary>
/// Declares one hook, OnPreScroll, for implementers to run before scrolling.
/// </summary>
public interface IHandlePreScrollInitialisation
{
    void OnPreScroll();
}
