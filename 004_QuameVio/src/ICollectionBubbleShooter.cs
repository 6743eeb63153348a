/// <summary>
/// Exposes whether a level collects items, its item goals, and an event for ItemProgress updates.
/// </summary>
public interface ICollectionBubbleShooter
{
    bool isCollectionLevel { get; }
    
    ItemGoal[] collectionGoals { get; }

    event System.Action<ItemProgress> CollectionCountUpdated;
}
