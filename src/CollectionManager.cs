/*
 * Runs one collection pass for a location. It finds the grabber objects that hold a chest, gives
 * that same list to each collector in a fixed order, and can log what was added. The collectors
 * share the grabber chests, so items stored by an earlier collector leave less room for later
 * ones. When yield reporting is on, the summed chest contents are captured before the collectors
 * run and again afterwards, and the positive differences are logged. AutoGrabberInfo wraps one
 * grabber tile and is how collectors store items and test distance.
 */
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewValley;
using System.Text;

namespace VelviTia;

public class CollectionManager
{
    private readonly ModEntry mod;
    private readonly ModConfig config;
    private readonly List<ICollector> collectors;

    public CollectionManager(ModEntry mod, ModConfig config)
    {
        this.mod = mod;
        this.config = config;
        // This list order is the order in which collectors fill the chests, so crops get the first
        // claim on space and animal products the last.
        this.collectors = new List<ICollector>
        {
            new CropCollector(mod, config),
            new FruitTreeCollector(mod, config),
            new SlimeCollector(mod, config),
            new MushroomBoxCollector(mod, config),
            new TapperCollector(mod, config),
            new AnimalProductCollector(mod, config)
        };
    }

    public void CollectInLocation(GameLocation location)
    {
        var autoGrabbers = FindAutoGrabbersInLocation(location);
        if (!autoGrabbers.Any())
            return;

        // A null snapshot means reporting is off. A report also needs at least one collector to
        // return true.
        var previousInventory = config.ReportYield ? GetTotalInventory(autoGrabbers) : null;

        bool anyCollected = false;

        foreach (var collector in collectors)
        {
            if (collector.CollectItems(location, autoGrabbers))
            {
                anyCollected = true;
            }
        }

        if (config.ReportYield && previousInventory != null && anyCollected)
        {
            ReportYield(location, previousInventory, GetTotalInventory(autoGrabbers));
        }
    }

    public List<AutoGrabberInfo> FindAutoGrabbersInLocation(GameLocation location)
    {
        var autoGrabbers = new List<AutoGrabberInfo>();
        
        foreach (var kvp in location.Objects.Pairs)
        {
            var obj = kvp.Value;
            var tilePosition = kvp.Key;
            
            if (IsValidAutoGrabber(obj))
            {
                autoGrabbers.Add(new AutoGrabberInfo(tilePosition, obj));
            }
        }

        return autoGrabbers;
    }

    private bool IsValidAutoGrabber(StardewValley.Object obj)
    {
        // AutoGrabberInfo.Chest casts heldObject without a check, so a grabber is kept only when
        // heldObject holds a Chest at scan time.
        return obj.QualifiedItemId == "(BC)165" && 
               obj.heldObject.Value is StardewValley.Objects.Chest;
    }

    private Dictionary<string, int> GetTotalInventory(List<AutoGrabberInfo> autoGrabbers)
    {
        var inventory = new Dictionary<string, int>();
        
        foreach (var grabber in autoGrabbers)
        {
            var chest = grabber.Object.heldObject.Value as StardewValley.Objects.Chest;
            if (chest is null)
                continue;

            foreach (var item in chest.Items.Where(i => i is not null))
            {
                // Items are keyed by name plus quality label, and stacks are summed over all
                // grabbers. For example, 3 and 2 of the same normal-quality item in two chests
                // give 5 under "Name (Normal)".
                var qualityName = item!.Quality switch
                {
                    StardewValley.Object.lowQuality => "Normal",
                    StardewValley.Object.medQuality => "Silver",
                    StardewValley.Object.highQuality => "Gold",
                    StardewValley.Object.bestQuality => "Iridium",
                    _ => "Unknown"
                };
                var itemName = $"{item.Name} ({qualityName})";
                
                inventory[itemName] = inventory.GetValueOrDefault(itemName, 0) + item!.Stack;
            }
        }

        return inventory;
    }

    private void ReportYield(GameLocation location, Dictionary<string, int> previousInventory, Dictionary<string, int> currentInventory)
    {
        var report = new StringBuilder($"Auto-Grabber yield in {location.Name}:\n");
        bool hasNewItems = false;

        foreach (var item in currentInventory)
        {
            var previousCount = previousInventory.GetValueOrDefault(item.Key, 0);
            // Only keys with a higher count are reported: 5 before and 8 after appends "x3", while
            // keys whose count fell or vanished are ignored.
            var newCount = item.Value - previousCount;
            
            if (newCount > 0)
            {
                report.AppendLine($"  {item.Key} x{newCount}");
                hasNewItems = true;
            }
        }

        if (hasNewItems)
        {
            mod.LogInfo(report.ToString());
        }
    }
}

public class AutoGrabberInfo
{
    public Vector2 Position { get; }
    public StardewValley.Object Object { get; }
    public StardewValley.Objects.Chest Chest => (StardewValley.Objects.Chest)Object.heldObject.Value;

    public AutoGrabberInfo(Vector2 position, StardewValley.Object obj)
    {
        Position = position;
        Object = obj;
    }

    /// <summary>
    /// Returns true only when the chest took the whole stack. A partial store returns false, and
    /// callers that need to know about it compare the item's Stack before and after. The grabber's
    /// next sprite index is shown whenever its chest holds anything afterwards.
    /// </summary>
    public bool TryAddItem(Item? item)
    {
        if (item is null || item.Stack <= 0) return false;

        var leftover = Chest.addItem(item);
        
        if (Chest.Items.Any(i => i is not null))
        {
            Object.showNextIndex.Value = true;
        }

        return leftover is null;
    }

    public bool IsInRange(Vector2 targetPosition, int range, string rangeMode)
    {
        // A negative range means unlimited, which is how the animal and tree collectors reach
        // every grabber.
        if (range < 0)
            return true;

        // Walk measures tile steps as |dx|+|dy| and Square takes the larger of the two, so a
        // target 2 right and 3 down is 5 by Walk and 3 by Square. Any other mode gives distance 0,
        // so the target is always in range.
        var distance = rangeMode switch
        {
            "Walk" => (int)(Math.Abs(Position.X - targetPosition.X) + Math.Abs(Position.Y - targetPosition.Y)),
            "Square" => (int)Math.Max(Math.Abs(Position.X - targetPosition.X), Math.Abs(Position.Y - targetPosition.Y)),
            _ => 0
        };

        return distance <= range;
    }
}
