using StardewValley;

namespace VelviTia;

/// <summary>
/// One kind of harvesting that CollectionManager runs over a location; returns true when it stored
/// anything in a grabber.
/// </summary>
public interface ICollector
{
    bool CollectItems(GameLocation location, List<AutoGrabberInfo> autoGrabbers);
}
