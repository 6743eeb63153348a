namespace QuameVio.ServerService
{
    /// <summary>
    /// Marks the game's services.
    /// </summary>
    public interface IService
    {
    }
}
