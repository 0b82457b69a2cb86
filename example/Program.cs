// Plays SMAPI's part on the stand-in in stubs/: builds a small farm, loads the mod from its
// manifest, raises the events of a morning and prints what happened.
using GenericModConfigMenu;
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewModdingAPI.Framework;
using StardewValley;
using StardewValley.Buildings;
using StardewValley.GameData;
using StardewValley.GameData.Crops;
using StardewValley.GameData.FruitTrees;
using StardewValley.GameData.WildTrees;
using StardewValley.Objects;
using StardewValley.TerrainFeatures;
using Object = StardewValley.Object;

// The game data the world below uses.
foreach (var (id, name, category) in new[]
{
    ("(O)24", "Parsnip", -75), ("(O)188", "Green Bean", -75), ("(O)591", "Tulip", -80), ("(O)248", "Garlic", -75),
    ("(O)634", "Apricot", -79), ("(O)309", "Acorn", -74), ("(O)725", "Oak Resin", -27), ("(O)404", "Common Mushroom", -81),
    ("(O)176", "Egg", -5), ("(O)184", "Milk", -6), ("(O)440", "Wool", -18), ("(O)766", "Slime", -28),
    ("(O)557", "Petrified Slime", -15), ("(O)430", "Truffle", -17), ("(BC)165", "Auto-Grabber", 0), ("(BC)56", "Slime Ball", 0),
    ("(BC)105", "Tapper", 0), ("(BC)128", "Mushroom Box", 0), ("(BC)62", "Garden Pot", 0), ("(BC)130", "Chest", 0),
})
    Game1.objectData[id] = new ObjectData { Name = name, Category = category };
// Crops name their harvest by an unqualified ID. ItemRegistry.Create reads "24" as "(O)24", which
// is the key used in objectData above.
Game1.cropData["472"] = new CropData { HarvestItemId = "24" };
// The green bean regrows after 3 days. The other crops keep the default RegrowDays of -1, so
// Crop.RegrowsAfterHarvest is false for them.
Game1.cropData["473"] = new CropData { HarvestItemId = "188", RegrowDays = 3 };
Game1.cropData["427"] = new CropData { HarvestItemId = "591" };
// Garlic yields a stack of 1 or 2. It is the crop put into the garden pot below.
Game1.cropData["476"] = new CropData { HarvestItemId = "248", HarvestMinStack = 1, HarvestMaxStack = 2 };
Game1.fruitTreeData["629"] = new FruitTreeData();
// The wild tree's seed is an acorn, and its one tap item is oak resin, which
// Tree.UpdateTapperProduct loads into a tapper standing on it.
Game1.wildTreeData["1"] = new WildTreeData { SeedItemId = "(O)309", TapItems = { new GenericSpawnItemData { ItemId = "(O)725" } } };
// These two values seed Utility.CreateDaySaveRandom, so its draws come out the same on every run.
Game1.uniqueIDForThisGame = 123456789;
Game1.daysPlayed = 30;
// The buildings below take this ID as their owner, and Game1.GetPlayer returns the player only for
// this ID.
Game1.player.UniqueMultiplayerID = 1;
Game1.player.FarmingLevel = 5;

// The world: a farm with a coop, a barn and a slime hutch, the farmhouse and the greenhouse.
var farm = new Farm("Farm") { map = new xTile.Map { Layers = { new xTile.Layer("Back", 80, 65) } } };
var greenhouse = new GameLocation("Greenhouse");
// These are registered so that Game1.getLocationFromName finds them by name; Game1.getFarm casts
// the one named "Farm".
Game1.locations.AddRange(new[] { farm, new GameLocation("FarmHouse"), greenhouse });
// AddBuilding returns the interior, so coop, barn and hutch are the locations inside. Each
// building is placed on the farm by tile position and size; the barn covers tiles 40 to 46 across
// and 20 to 23 down.
var coop = AddBuilding("Coop", new GameLocation("Coop"), 50, 10, 6, 3);
var barn = AddBuilding("Barn", new GameLocation("Barn"), 40, 20, 7, 4);
var hutch = AddBuilding("Slime Hutch", new SlimeHutch("SlimeHutch"), 60, 20, 11, 6);

AddGrabber(greenhouse, 10, 10);
AddCrop(greenhouse, 5, 5, "472");
AddCrop(greenhouse, 6, 5, "473");
AddCrop(greenhouse, 7, 5, "427");
// The pot is an object on a tile with a HoeDirt of its own, not a terrain feature like the crops
// above.
var pot = new IndoorPot();
pot.hoeDirt.Value.crop = ReadyCrop("476");
greenhouse.Objects[new Vector2(8, 5)] = pot;
var fruitTree = new FruitTree("629");
fruitTree.growthStage.Value = FruitTree.treeStage;
fruitTree.daysUntilMature.Value = -150;
// These are three separate one-item entries, since "634" becomes "(O)634", Apricot.
fruitTree.fruit.AddRange(new[] { ItemRegistry.Create("634"), ItemRegistry.Create("634"), ItemRegistry.Create("634") });
greenhouse.terrainFeatures[new Vector2(3, 3)] = fruitTree;
var seedTree = new Tree("1");
seedTree.growthStage.Value = 5;
seedTree.hasSeed.Value = true;
greenhouse.terrainFeatures[new Vector2(2, 8)] = seedTree;
// The tapper and a wild tree share tile (12,6): the tapper is the object and the tree is the
// terrain feature under it. Tree.UpdateTapperProduct loads the tree's tap item into the tapper,
// and the greenhouse printout reads that item back.
AddMachine(greenhouse, 12, 6, "(BC)105", "(O)725");
greenhouse.terrainFeatures[new Vector2(12, 6)] = new Tree("1");
AddMachine(greenhouse, 13, 6, "(BC)128", "(O)404");

// Each interior gets a grabber at (1,1) plus products lying on its floor.
AddGrabber(coop, 1, 1);
coop.Objects[new Vector2(2, 2)] = (Object)ItemRegistry.Create("176");
coop.Objects[new Vector2(3, 2)] = (Object)ItemRegistry.Create("176");
AddGrabber(barn, 1, 1);
barn.Objects[new Vector2(4, 2)] = (Object)ItemRegistry.Create("184");
barn.Objects[new Vector2(5, 2)] = (Object)ItemRegistry.Create("440");
AddGrabber(hutch, 1, 1);
// This is one entry holding a stack of three slime.
hutch.Objects[new Vector2(3, 3)] = (Object)ItemRegistry.Create("766", 3);
hutch.Objects[new Vector2(4, 3)] = (Object)ItemRegistry.Create("557");
// The ID is already qualified, so ItemRegistry.Create keeps it as a big craftable instead of
// prefixing "(O)".
hutch.Objects[new Vector2(5, 3)] = (Object)ItemRegistry.Create("(BC)56");
// Two truffles lie outdoors just below the barn's footprint, in rows 26 and 28.
farm.Objects[new Vector2(43, 26)] = (Object)ItemRegistry.Create("430");
farm.Objects[new Vector2(45, 28)] = (Object)ItemRegistry.Create("430");

// Loading, as SMAPI does, with Generic Mod Config Menu installed.
var registry = new ModRegistry();
// Registering the menu under its mod ID lets ModRegistry.GetApi return it, so the mod finds
// Generic Mod Config Menu installed.
var menu = new ConfigMenu();
registry.Register(ConfigMenu.UniqueId, menu);
Context.IsMainPlayer = true;
// Load reads manifest.json from the build folder, loads the EntryDll there, sets Helper, Monitor
// and ModManifest, and calls Entry. If config.json is missing, it is written to that same folder.
var mod = ModLoader.Load(AppContext.BaseDirectory, registry);
var events = mod.Helper.Events;

// GameLaunched is raised first so the mod can register with the menu before the menu's titles and
// options are printed.
events.GameLoop.RaiseGameLaunched();
Console.WriteLine($"Config menu: {string.Join(" | ", menu.SectionTitles)}");
foreach (var option in menu.Options)
    Console.WriteLine($"  {option}");

events.GameLoop.RaiseDayStarted();
// Times are hours times 100 plus minutes, so 650 to 700 lands on the hour.
events.GameLoop.RaiseTimeChanged(650, 700);
// A new egg appears after the morning's collection, and ObjectListChanged is raised only after
// Objects has changed.
coop.Objects[new Vector2(4, 2)] = (Object)ItemRegistry.Create("176");
events.World.RaiseObjectListChanged(coop);

// Grabbers are found by qualified ID; the printout reads the Chest that AddGrabber gave each of
// them.
foreach (var location in new[] { greenhouse, coop, barn, hutch })
    foreach (var grabber in location.Objects.Values.Where(obj => obj.QualifiedItemId == "(BC)165"))
        Console.WriteLine($"Grabber in {location.Name}: {string.Join(", ", ((Chest)grabber.heldObject.Value!).Items.Select(item => $"{item!.Name} q{item.Quality} x{item.Stack}"))}");
// The printout shows whether the tulip's HoeDirt still holds a crop, whether the tree keeps its
// seed, and what the tapper now holds, which prints empty when it holds nothing.
Console.WriteLine($"Left in the greenhouse: the {Game1.objectData["(O)591"].Name} crop: {((HoeDirt)greenhouse.terrainFeatures[new Vector2(7, 5)]).crop != null}, the seed on the tree: {seedTree.hasSeed.Value}, the tapper's next product: {greenhouse.Objects[new Vector2(12, 6)].heldObject.Value?.Name}");
// Indexes 0 and 2 of experiencePoints are the farming and foraging skills.
Console.WriteLine($"Experience: farming {Game1.player.experiencePoints[Farmer.farmingSkill]}, foraging {Game1.player.experiencePoints[Farmer.foragingSkill]}");

// Adds the building to the farm with the player as owner, and returns its interior for the caller
// to fill.
GameLocation AddBuilding(string type, GameLocation interior, int x, int y, int width, int height)
{
    var building = new Building(type, x, y, width, height);
    building.indoors.Value = interior;
    building.owner.Value = Game1.player.UniqueMultiplayerID;
    farm.buildings.Add(building);
    return interior;
}

// A grabber's heldObject is the Chest it stores into; the printout casts it back to Chest.
void AddGrabber(GameLocation location, int x, int y)
{
    var grabber = (Object)ItemRegistry.Create("(BC)165");
    grabber.heldObject.Value = new Chest();
    location.Objects[new Vector2(x, y)] = grabber;
}

// Places a machine that already holds its product and is ready for harvest.
void AddMachine(GameLocation location, int x, int y, string machineId, string productId)
{
    var machine = (Object)ItemRegistry.Create(machineId);
    machine.heldObject.Value = (Object)ItemRegistry.Create(productId);
    machine.readyForHarvest.Value = true;
    location.Objects[new Vector2(x, y)] = machine;
}

void AddCrop(GameLocation location, int x, int y, string cropId)
    => location.terrainFeatures[new Vector2(x, y)] = new HoeDirt { crop = ReadyCrop(cropId) };

// Builds a crop with four phases of one day each; currentPhase 3 is the last index of phaseDays.
Crop ReadyCrop(string cropId)
{
    var crop = new Crop(cropId);
    crop.phaseDays.AddRange(new[] { 1, 1, 1, 1 });
    crop.currentPhase.Value = 3;
    return crop;
}
