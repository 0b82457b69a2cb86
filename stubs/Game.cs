// Stand-in for Stardew Valley 1.6, which is not on these machines: only the members the mod calls,
// written from its calls and not from the game's code, so that a host (the example, the tests) can
// build a small world in it and run the mod on that world.
using Microsoft.Xna.Framework;
using Netcode;
using StardewValley.Buildings;
using StardewValley.GameData;
using StardewValley.GameData.Crops;
using StardewValley.GameData.FruitTrees;
using StardewValley.GameData.WildTrees;
using StardewValley.TerrainFeatures;

namespace StardewValley
{
    public static class Game1
    {
        public const int tileSize = 64;

        public static Farmer player = new();
        public static List<GameLocation> locations = new();
        public static xTile.Dimensions.Rectangle viewport;

        /// <summary>The save and the day that Utility.CreateDaySaveRandom draws from.</summary>
        public static ulong uniqueIDForThisGame;
        public static uint daysPlayed;

        /// <summary>Game data, filled by the host: item names and categories by qualified item ID; crops, fruit trees and wild trees by their ID.</summary>
        public static Dictionary<string, ObjectData> objectData = new();
        public static Dictionary<string, CropData> cropData = new();
        public static Dictionary<string, FruitTreeData> fruitTreeData = new();
        public static Dictionary<string, WildTreeData> wildTreeData = new();

        public static Farm getFarm() => (Farm)getLocationFromName("Farm")!;

        public static GameLocation? getLocationFromName(string name) => locations.FirstOrDefault(location => location.Name == name);

        public static Farmer? GetPlayer(long id) => player.UniqueMultiplayerID == id ? player : null;
    }

    public static class Utility
    {
        /// <summary>The same values on the same day of the same save give the same numbers.</summary>
        public static Random CreateDaySaveRandom(double seedA, double seedB, double seedC)
        {
            long seed = (long)(Game1.uniqueIDForThisGame / 2) + Game1.daysPlayed;
            foreach (var value in new[] { seedA, seedB, seedC })
                seed = unchecked(seed * 31 + BitConverter.DoubleToInt64Bits(value));
            return new Random((int)(seed ^ (seed >> 32)));
        }
    }

    public static class ItemRegistry
    {
        /// <summary>An unqualified ID is an object's: "24" is "(O)24".</summary>
        public static Item Create(string itemId, int amount = 1, int quality = 0)
            => new Object(itemId.StartsWith("(") ? itemId : "(O)" + itemId) { Stack = amount, Quality = quality };
    }

    public abstract class Item
    {
        public string QualifiedItemId { get; }
        public string ItemId => QualifiedItemId[(QualifiedItemId.IndexOf(')') + 1)..];
        public int ParentSheetIndex => int.TryParse(ItemId, out var index) ? index : -1;
        public string Name { get; }
        public int Category { get; }
        public int Stack { get; set; } = 1;
        public int Quality { get; set; }

        /// <summary>Name and category come from Game1.objectData; an item missing there is named by its ID.</summary>
        protected Item(string qualifiedItemId)
        {
            QualifiedItemId = qualifiedItemId;
            // The lookup uses the qualified ID, and big craftables sit in the same table. The game
            // keys objectData by unqualified ID and keeps big craftables in a table of their own.
            var data = Game1.objectData.GetValueOrDefault(qualifiedItemId);
            Name = data?.Name ?? qualifiedItemId;
            Category = data?.Category ?? 0;
        }
    }

    public class Object : Item
    {
        public const int lowQuality = 0;
        public const int medQuality = 1;
        public const int highQuality = 2;
        public const int bestQuality = 4;
        public const int sellAtPierresAndMarnies = -18;
        public const int MilkCategory = -6;
        public const int flowersCategory = -80;

        public readonly NetField<Object?> heldObject = new();
        public readonly NetField<bool> readyForHarvest = new();
        public readonly NetField<bool> showNextIndex = new();
        public readonly NetField<bool> bigCraftable = new();

        public Object(string qualifiedItemId) : base(qualifiedItemId)
        {
            bigCraftable.Value = qualifiedItemId.StartsWith("(BC)");
        }

        /// <summary>A copy of one, of the same quality.</summary>
        public Object getOne() => new(QualifiedItemId) { Quality = Quality };
    }

    public class Fence : Object
    {
        public Fence(string qualifiedItemId) : base(qualifiedItemId) { }
    }

    public class Crop
    {
        private readonly string id;

        public readonly NetField<bool> dead = new();
        public readonly NetField<bool> fullyGrown = new();
        public readonly NetField<int> currentPhase = new();
        public readonly NetField<int> dayOfCurrentPhase = new();
        public readonly List<int> phaseDays = new();

        public Crop(string id) => this.id = id;

        public CropData? GetData() => Game1.cropData.GetValueOrDefault(id);

        public bool RegrowsAfterHarvest() => GetData()?.RegrowDays > 0;
    }

    public class Character { }

    public class Farmer : Character
    {
        public const int farmingSkill = 0;
        public const int foragingSkill = 2;
        public const int botanist = 16;

        public long UniqueMultiplayerID { get; set; }
        public int FarmingLevel { get; set; }
        public readonly List<int> professions = new();
        public readonly int[] experiencePoints = new int[5];

        /// <summary>
        /// This only adds the points; the game's version also raises skill levels as thresholds are
        /// crossed.
        /// </summary>
        public void gainExperience(int which, int howMuch) => experiencePoints[which] += howMuch;
    }

    public class GameLocation
    {
        public string Name { get; }
        public readonly NetDictionary<Vector2, Object> Objects = new();
        public readonly NetDictionary<Vector2, TerrainFeature> terrainFeatures = new();
        public readonly List<Building> buildings = new();
        public readonly List<LargeTerrainFeature> largeTerrainFeatures = new();
        public xTile.Map map = null!;

        public GameLocation(string name) => Name = name;

        /// <summary>A building's footprint or an object's tile overlapping the area blocks it.</summary>
        public bool isCollidingPosition(Rectangle position, xTile.Dimensions.Rectangle viewport, bool isFarmer, int damagesFarmer, bool glider, Character? character, bool pathfinding, bool projectile, bool ignoreCharacterRequirement, bool skipCollisionEffects)
        {
            // Only buildings and object tiles collide in this stub, and every other argument is
            // ignored; the game also checks map tiles and characters.
            return buildings.Any(building => building.GetBoundingBox().Intersects(position))
                || Objects.Keys.Any(tile => new Rectangle((int)tile.X * Game1.tileSize, (int)tile.Y * Game1.tileSize, Game1.tileSize, Game1.tileSize).Intersects(position));
        }
    }

    public class Farm : GameLocation
    {
        public Farm(string name) : base(name) { }
    }

    public class SlimeHutch : GameLocation
    {
        public SlimeHutch(string name) : base(name) { }
    }
}

namespace StardewValley.Objects
{
    public class Chest : Object
    {
        public const int capacity = 36;
        public const int maximumStack = 999;

        public List<Item?> Items { get; } = new();

        public Chest() : base("(BC)130") { }

        /// <summary>Stacks onto items of the same ID and quality up to 999, then takes an empty slot;
        /// returns null when all of it went in, else the same item with its Stack cut to what did not fit.</summary>
        public Item? addItem(Item item)
        {
            foreach (var stack in Items)
            {
                if (stack is null || stack.QualifiedItemId != item.QualifiedItemId || stack.Quality != item.Quality)
                    continue;
                var moved = Math.Min(Math.Max(0, maximumStack - stack.Stack), item.Stack);
                stack.Stack += moved;
                item.Stack -= moved;
                if (item.Stack == 0)
                    return null;
            }

            var emptySlot = Items.IndexOf(null);
            if (emptySlot >= 0)
                Items[emptySlot] = item;
            else if (Items.Count < capacity)
                Items.Add(item);
            else
                return item;
            return null;
        }
    }

    public class IndoorPot : Object
    {
        public readonly NetField<HoeDirt> hoeDirt = new() { Value = new HoeDirt() };

        public IndoorPot() : base("(BC)62") { }
    }
}

namespace StardewValley.TerrainFeatures
{
    public abstract class TerrainFeature { }

    public class HoeDirt : TerrainFeature
    {
        public Crop? crop;

        /// <summary>
        /// Clears the crop and ignores showAnimation, where the game can play the destruction
        /// animation.
        /// </summary>
        public void destroyCrop(bool showAnimation) => crop = null;
    }

    public class FruitTree : TerrainFeature
    {
        public const int treeStage = 4;

        private readonly string id;

        public readonly NetField<int> growthStage = new();
        public readonly NetField<bool> stump = new();
        public readonly NetField<int> daysUntilMature = new();
        public readonly NetField<int> struckByLightningCountdown = new();
        public readonly List<Item> fruit = new();

        public FruitTree(string id) => this.id = id;

        public FruitTreeData? GetData() => Game1.fruitTreeData.GetValueOrDefault(id);
    }

    public class Tree : TerrainFeature
    {
        private readonly string id;

        public readonly NetField<int> growthStage = new();
        public readonly NetField<bool> stump = new();
        public readonly NetField<bool> hasSeed = new();

        public Tree(string id) => this.id = id;

        public WildTreeData? GetData() => Game1.wildTreeData.GetValueOrDefault(id);

        /// <summary>Loads an emptied tapper with the tree's first tap item; making it ready later is the host's clock, not modelled here.</summary>
        public void UpdateTapperProduct(Object tapper, Object? previousOutput = null)
        {
            // Takes the first tap item, ignores previousOutput and sets no time until ready. The
            // game chooses among the tree's tap items and sets that time.
            var tapItemId = GetData()?.TapItems.FirstOrDefault()?.ItemId;
            if (tapItemId != null)
                tapper.heldObject.Value = (Object)ItemRegistry.Create(tapItemId);
        }
    }

    public class LargeTerrainFeature
    {
        private readonly Vector2 tile;

        public LargeTerrainFeature(Vector2 tile) => this.tile = tile;

        public Rectangle getBoundingBox() => new((int)tile.X * Game1.tileSize, (int)tile.Y * Game1.tileSize, Game1.tileSize, Game1.tileSize);
    }
}

namespace StardewValley.Buildings
{
    public class Building
    {
        private readonly int tileX;
        private readonly int tileY;
        private readonly int tilesWide;
        private readonly int tilesHigh;

        public readonly NetField<string> buildingType = new();
        public readonly NetField<GameLocation?> indoors = new();
        public readonly NetField<long> owner = new();

        public Building(string type, int tileX, int tileY, int tilesWide, int tilesHigh)
        {
            buildingType.Value = type;
            this.tileX = tileX;
            this.tileY = tileY;
            this.tilesWide = tilesWide;
            this.tilesHigh = tilesHigh;
        }

        /// <summary>The footprint in pixels.</summary>
        public Rectangle GetBoundingBox() => new(tileX * Game1.tileSize, tileY * Game1.tileSize, tilesWide * Game1.tileSize, tilesHigh * Game1.tileSize);
    }
}

namespace StardewValley.GameData
{
    public class GenericSpawnItemData
    {
        public string? ItemId { get; set; }
    }

    public class ObjectData
    {
        public string Name { get; set; } = "";
        public int Category { get; set; }
    }
}

namespace StardewValley.GameData.Crops
{
    public class CropData
    {
        public string? HarvestItemId { get; set; }
        public int RegrowDays { get; set; } = -1;
        public int HarvestMinStack { get; set; } = 1;
        public int HarvestMaxStack { get; set; } = 1;
    }
}

namespace StardewValley.GameData.FruitTrees
{
    public class FruitTreeData { }
}

namespace StardewValley.GameData.WildTrees
{
    public class WildTreeData
    {
        public string? SeedItemId { get; set; }
        public List<GenericSpawnItemData> TapItems { get; set; } = new();
    }
}
