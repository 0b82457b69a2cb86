/*
 * Builds a fresh game state for each test by overwriting Game1's static data tables, player and
 * location list, then loads the mod through ModLoader with an optional config.json and config
 * menu. Static helpers place grabbers, crops, pots, fruit trees, machines and objects on tiles and
 * return them so tests can inspect the result. Game1, Context, console output and the config file
 * are shared by the whole process. For that reason test parallelization is turned off, and the
 * constructor deletes any config left by an earlier test.
 */
using System.Text.Json;
using GenericModConfigMenu;
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewModdingAPI.Framework;
using StardewValley;
using StardewValley.Buildings;
using StardewValley.GameData;
using StardewValley.GameData.Crops;
using StardewValley.GameData.FruitTrees;
using StardewValley.GameData.WildTrees;
using StardewValley.Objects;
using StardewValley.TerrainFeatures;
using VelviTia;
using Object = StardewValley.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>A small world in the stand-in, built anew for each test, and the mod loaded on it as the example does.</summary>
public class World
{
    /// <summary>
    /// This is config.json next to the test binaries, the same folder Load hands to ModLoader.
    /// </summary>
    public static string ConfigPath => Path.Combine(AppContext.BaseDirectory, "config.json");

    /// <summary>
    /// The farm gets a single Back layer of 80 by 65 tiles. The coop, barn and hutch interiors are
    /// reached only through the farm's buildings.
    /// </summary>
    public readonly Farm Farm = new("Farm") { map = new xTile.Map { Layers = { new xTile.Layer("Back", 80, 65) } } };
    public readonly GameLocation Greenhouse = new("Greenhouse");
    public readonly GameLocation FarmHouse = new("FarmHouse");
    public readonly GameLocation Coop = new("Coop");
    public readonly GameLocation Barn = new("Barn");
    public readonly SlimeHutch Hutch = new("SlimeHutch");
    public readonly ConfigMenu Menu = new();
    /// <summary>
    /// Receives console output once Load redirects it.
    /// </summary>
    public readonly StringWriter Log = new();
    /// <summary>
    /// Stays null until Load runs, so Events and any use of the mod need Load first.
    /// </summary>
    public Mod Mod = null!;

    public GameLoopEvents Events => Mod.Helper.Events.GameLoop;
    public static int FarmingXp => Game1.player.experiencePoints[Farmer.farmingSkill];
    public static int ForagingXp => Game1.player.experiencePoints[Farmer.foragingSkill];

    public World()
    {
        // Object data is keyed by qualified id and gives each object a display name and a category
        // number. Contents reports these names.
        Game1.objectData = new[]
        {
            ("(O)24", "Parsnip", -75), ("(O)188", "Green Bean", -75), ("(O)591", "Tulip", -80), ("(O)634", "Apricot", -79),
            ("(O)309", "Acorn", -74), ("(O)725", "Oak Resin", -27), ("(O)404", "Common Mushroom", -81), ("(O)176", "Egg", -5),
            ("(O)184", "Milk", -6), ("(O)440", "Wool", -18), ("(O)766", "Slime", -28), ("(O)557", "Petrified Slime", -15),
            ("(O)430", "Truffle", -17), ("(O)390", "Stone", -16), ("(O)382", "Coal", -15), ("(BC)56", "Slime Ball", 0),
        }.ToDictionary(data => data.Item1, data => new ObjectData { Name = data.Item2, Category = data.Item3 });
        // Crop ids map to the unqualified ids of their harvest items, for example crop 472 to item
        // 24, Parsnip.
        Game1.cropData = new()
        {
            ["472"] = new CropData { HarvestItemId = "24" },
            ["473"] = new CropData { HarvestItemId = "188", RegrowDays = 3 },
            ["427"] = new CropData { HarvestItemId = "591" },
        };
        Game1.fruitTreeData = new() { ["629"] = new FruitTreeData() };
        // Wild tree type 1 has acorn as its seed and oak resin as its tap item, the same product
        // OneOfEach puts in its second machine.
        Game1.wildTreeData = new() { ["1"] = new WildTreeData { SeedItemId = "(O)309", TapItems = { new GenericSpawnItemData { ItemId = "(O)725" } } } };
        // The player must exist before AddBuilding runs, because AddBuilding copies id 7 as each
        // building's owner.
        Game1.player = new Farmer { UniqueMultiplayerID = 7 };
        // Only three locations are listed; the building interiors hang off the farm's buildings
        // instead.
        Game1.locations = new() { Farm, Greenhouse, FarmHouse };
        AddBuilding("Coop", Coop, 50, 10, 6, 3);
        AddBuilding("Barn", Barn, 40, 20, 7, 4);
        AddBuilding("Slime Hutch", Hutch, 60, 20, 11, 6);
        Context.IsMainPlayer = true;
        // Without this, a config written by an earlier test would be loaded in the next one.
        File.Delete(ConfigPath);
    }

    /// <summary>Writes config.json when a config is given, then loads the mod, with Generic Mod Config Menu installed when asked.</summary>
    public World Load(ModConfig? config = null, bool withMenu = false)
    {
        if (config != null)
            File.WriteAllText(ConfigPath, JsonSerializer.Serialize(config));
        // A fresh registry is made for each load, and the menu is present only when withMenu
        // registers it under its unique id.
        var registry = new ModRegistry();
        if (withMenu)
            registry.Register(ConfigMenu.UniqueId, Menu);
        // Output is redirected before loading so that anything written during load is captured
        // too.
        Console.SetOut(Log);
        Mod = ModLoader.Load(AppContext.BaseDirectory, registry);
        return this;
    }

    public World DayStart()
    {
        Events.RaiseDayStarted();
        return this;
    }

    public Chest Grabber(GameLocation location, int x = 0, int y = 0)
    {
        // The "(BC)165" object placed on the tile holds this empty chest, and tests inspect the
        // returned chest.
        var chest = new Chest();
        Put(location, x, y, "(BC)165").heldObject.Value = chest;
        return chest;
    }

    /// <summary>Grabbers in the greenhouse, coop, barn and hutch, and one of each thing a collector takes.</summary>
    public Chest[] OneOfEach()
    {
        // The chests are returned in greenhouse, coop, barn, hutch order, each at tile (0,0).
        var chests = new[] { Grabber(Greenhouse), Grabber(Coop), Grabber(Barn), Grabber(Hutch) };
        Crop(Greenhouse, 1, 0, "472");
        var pot = new IndoorPot();
        pot.hoeDirt.Value.crop = ReadyCrop("472");
        Greenhouse.Objects[new Vector2(2, 0)] = pot;
        FruitTree(Greenhouse, 4, 4, fruit: 1);
        Machine(Greenhouse, 5, 5, "(BC)128", "(O)404");
        Machine(Greenhouse, 6, 5, "(BC)105", "(O)725");
        Put(Coop, 2, 2, "176");
        Put(Hutch, 2, 2, "766");
        Put(Farm, 43, 26, "430");
        return chests;
    }

    /// <summary>
    /// Overwrites any object already on the tile and returns the newly created one.
    /// </summary>
    public static Object Put(GameLocation location, int x, int y, string id, int stack = 1)
        => location.Objects[new Vector2(x, y)] = (Object)ItemRegistry.Create(id, stack);

    public static Object Machine(GameLocation location, int x, int y, string machineId, string productId)
    {
        var machine = Put(location, x, y, machineId);
        machine.heldObject.Value = (Object)ItemRegistry.Create(productId);
        machine.readyForHarvest.Value = true;
        return machine;
    }

    public static HoeDirt Crop(GameLocation location, int x, int y, string cropId)
    {
        var dirt = new HoeDirt { crop = ReadyCrop(cropId) };
        location.terrainFeatures[new Vector2(x, y)] = dirt;
        return dirt;
    }

    public static Crop ReadyCrop(string cropId)
    {
        // Four one-day phases with current phase 3, the last index, give a crop already in its
        // final phase.
        var crop = new Crop(cropId);
        crop.phaseDays.AddRange(new[] { 1, 1, 1, 1 });
        crop.currentPhase.Value = 3;
        return crop;
    }

    public static FruitTree FruitTree(GameLocation location, int x, int y, int fruit, int daysUntilMature = 0)
    {
        var tree = new FruitTree("629");
        // Days until mature is set directly. A negative value counts days past maturity, which the
        // fruit quality test relies on.
        tree.growthStage.Value = StardewValley.TerrainFeatures.FruitTree.treeStage;
        tree.daysUntilMature.Value = daysUntilMature;
        for (var i = 0; i < fruit; i++)
            tree.fruit.Add(ItemRegistry.Create("634"));
        location.terrainFeatures[new Vector2(x, y)] = tree;
        return tree;
    }

    /// <summary>Fills all 36 slots with full stacks of stone.</summary>
    public static void Fill(Chest chest)
    {
        // Items are added rather than assigned, so this expects an empty chest. Tests overwrite
        // single slots afterwards.
        for (var i = 0; i < Chest.capacity; i++)
            chest.Items.Add(ItemRegistry.Create("390", Chest.maximumStack));
    }

    /// <summary>
    /// Each item is shown as name, quality and stack, for example "Slime q0 x1", with items joined
    /// by commas.
    /// </summary>
    public static string Contents(Chest chest)
        => string.Join(", ", chest.Items.Select(item => $"{item!.Name} q{item.Quality} x{item.Stack}"));

    /// <summary>
    /// The owner is the current player's id, so the player set in the constructor owns every
    /// building. The given interior becomes the building's indoors.
    /// </summary>
    private void AddBuilding(string type, GameLocation interior, int x, int y, int width, int height)
    {
        var building = new Building(type, x, y, width, height);
        building.indoors.Value = interior;
        building.owner.Value = Game1.player.UniqueMultiplayerID;
        Farm.buildings.Add(building);
    }
}
