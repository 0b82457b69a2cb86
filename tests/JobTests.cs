/*
 * Runs the mod end to end against the stub world. Each test builds a fresh World, places
 * auto-grabbers and collectable items in its locations, and loads the mod, optionally with a
 * ModConfig and with the config menu installed. It then raises the SMAPI events and checks the
 * results. Chest contents are compared as comma-separated "Name qQuality xStack" strings, so both
 * stacking and order are pinned. Other checks read what was left in the world, the log text,
 * config.json and the experience totals on Game1.player.
 */
using System.Text.Json;
using Microsoft.Xna.Framework;
using StardewValley;
using StardewValley.Objects;
using StardewValley.TerrainFeatures;
using VelviTia;

namespace Tests;

/// <summary>One test for each job in shared/jobs.md, started as SMAPI starts it.</summary>
public class JobTests
{
    [Fact]
    public void LoadingWritesTheDefaultConfigAndHooksTheEvents()
    {
        var world = new World();
        var chest = world.Grabber(world.Coop);
        World.Put(world.Coop, 2, 2, "176");

        world.Load().Events.RaiseGameLaunched();
        world.DayStart();

        // The configs are compared through their serialized JSON, so every property written to
        // config.json must equal a fresh ModConfig's default.
        var written = JsonSerializer.Deserialize<ModConfig>(File.ReadAllText(World.ConfigPath))!;
        Assert.Equal(JsonSerializer.Serialize(new ModConfig()), JsonSerializer.Serialize(written));
        Assert.Equal("Egg q0 x1", World.Contents(chest));
    }

    [Fact]
    public void ConfigMenuRegistersTheOptionsAndItsChangesReachTheCollectorsAndConfigJson()
    {
        var world = new World();
        var chest = world.Grabber(world.Greenhouse);
        var tulip = World.Crop(world.Greenhouse, 1, 0, "427");
        world.Load(withMenu: true);

        world.Events.RaiseGameLaunched();
        // These counts pin the menu's layout: four section titles and fourteen options. Adding or
        // removing an option means updating them.
        Assert.Equal(4, world.Menu.SectionTitles.Count);
        Assert.Equal(14, world.Menu.Options.Count);

        // The change goes through the stub menu's Set, and Save then runs the save action the mod
        // registered. The tulip is harvested only because of this change; by default flowers are
        // left, as the crop test shows.
        world.Menu.Set("Harvest Flowers", true);
        world.Menu.Save();
        world.DayStart();

        Assert.Equal("Tulip q0 x1", World.Contents(chest));
        Assert.Null(tulip.crop);
        Assert.True(JsonSerializer.Deserialize<ModConfig>(File.ReadAllText(World.ConfigPath))!.HarvestFlowers);
    }

    [Fact]
    public void DayStartCollectsInBuildingInteriorsTheFarmHouseAndTheGreenhouse()
    {
        var world = new World();
        var coopChest = world.Grabber(world.Coop);
        var houseChest = world.Grabber(world.FarmHouse);
        var greenhouseChest = world.Grabber(world.Greenhouse);
        World.Put(world.Coop, 2, 2, "176");
        World.Machine(world.FarmHouse, 1, 1, "(BC)128", "(O)404");
        World.Crop(world.Greenhouse, 1, 0, "472");

        // A single day start reaches a building interior, the farmhouse and the greenhouse alike.
        world.Load().DayStart();

        Assert.Equal("Egg q0 x1", World.Contents(coopChest));
        Assert.Equal("Common Mushroom q0 x1", World.Contents(houseChest));
        Assert.Equal("Parsnip q0 x1", World.Contents(greenhouseChest));
    }

    [Fact]
    public void TimeChangedCollectsOnTheHourOnly()
    {
        var world = new World();
        var chest = world.Grabber(world.Coop);
        World.Put(world.Coop, 2, 2, "176");
        world.Load();

        // 700 to 710 stays within the hour and must not collect; 750 to 800 reaches a new hour and
        // does.
        world.Events.RaiseTimeChanged(700, 710);
        Assert.Empty(chest.Items);

        world.Events.RaiseTimeChanged(750, 800);
        Assert.Equal("Egg q0 x1", World.Contents(chest));
    }

    [Fact]
    public void ObjectListChangedCollectsInABuildingButNotOutdoors()
    {
        var world = new World();
        var coopChest = world.Grabber(world.Coop);
        var farmChest = world.Grabber(world.Farm);
        World.Put(world.Coop, 2, 2, "176");
        World.Machine(world.Farm, 1, 1, "(BC)128", "(O)404");
        world.Load();

        // The farm's event is raised first and must collect nothing, even with a ready mushroom
        // box beside a grabber; only the coop's event collects.
        world.Mod.Helper.Events.World.RaiseObjectListChanged(world.Farm);
        world.Mod.Helper.Events.World.RaiseObjectListChanged(world.Coop);

        Assert.Empty(farmChest.Items);
        Assert.Equal("Egg q0 x1", World.Contents(coopChest));
    }

    [Fact]
    public void ReadyCropsAreHarvestedRegrowingOnesResetOthersRemovedFlowersLeft()
    {
        var world = new World();
        var chest = world.Grabber(world.Greenhouse);
        var parsnip = World.Crop(world.Greenhouse, 1, 0, "472");
        var bean = World.Crop(world.Greenhouse, 2, 0, "473");
        var tulip = World.Crop(world.Greenhouse, 3, 0, "427");

        world.Load().DayStart();

        Assert.Equal("Parsnip q0 x1, Green Bean q0 x1", World.Contents(chest));
        Assert.Null(parsnip.crop);
        Assert.Equal(3, bean.crop!.dayOfCurrentPhase.Value);
        Assert.True(bean.crop.fullyGrown.Value);
        Assert.NotNull(tulip.crop);
        // The 16 farming experience is the total for the parsnip and the bean; the tulip is left,
        // so it is not part of that total.
        Assert.Equal(16, World.FarmingXp);
    }

    [Fact]
    public void GardenPotCropsAreHarvested()
    {
        var world = new World();
        var chest = world.Grabber(world.Greenhouse);
        var pot = new IndoorPot();
        pot.hoeDirt.Value.crop = World.ReadyCrop("472");
        world.Greenhouse.Objects[new Vector2(3, 3)] = pot;

        world.Load().DayStart();

        Assert.Equal("Parsnip q0 x1", World.Contents(chest));
        Assert.Null(pot.hoeDirt.Value.crop);
    }

    [Fact]
    public void FruitTreesGiveAllTheirFruitAsOneStack()
    {
        var world = new World();
        var chest = world.Grabber(world.Greenhouse);
        var tree = World.FruitTree(world.Greenhouse, 4, 4, fruit: 3);
        var struck = World.FruitTree(world.Greenhouse, 6, 6, fruit: 1);
        // Coal is put ahead of the struck tree's apricot, and only the coal should leave that
        // tree. The other tree's three separate apricots must arrive as one stack of three.
        struck.fruit.Insert(0, ItemRegistry.Create("382"));

        world.Load().DayStart();

        Assert.Equal("Apricot q0 x3, Coal q0 x1", World.Contents(chest));
        Assert.Empty(tree.fruit);
        Assert.Equal("(O)634", Assert.Single(struck.fruit).QualifiedItemId);
        Assert.Equal(14, World.ForagingXp);
    }

    [Fact]
    public void SeedTreesAreShakenWhenSwitchedOn()
    {
        var world = new World();
        var chest = world.Grabber(world.Greenhouse);
        var tree = new Tree("1");
        tree.growthStage.Value = 5;
        tree.hasSeed.Value = true;
        world.Greenhouse.terrainFeatures[new Vector2(4, 4)] = tree;

        // ShakeSeedTrees is switched on here; a stage 5 tree with a seed should give one acorn and
        // lose its seed.
        world.Load(new ModConfig { ShakeSeedTrees = true }).DayStart();

        Assert.Equal("Acorn q0 x1", World.Contents(chest));
        Assert.False(tree.hasSeed.Value);
        Assert.Equal(5, World.ForagingXp);
    }

    [Fact]
    public void SlimeIsTakenOffTheHutchFloor()
    {
        var world = new World();
        var chest = world.Grabber(world.Hutch);
        World.Put(world.Hutch, 3, 3, "766", 3);
        World.Put(world.Hutch, 4, 3, "557");
        World.Put(world.Hutch, 5, 3, "(BC)56");

        world.Load().DayStart();

        Assert.Equal("Slime q0 x3, Petrified Slime q0 x1, Slime Ball q0 x1", World.Contents(chest));
        // Only the grabber is left on the hutch floor, since the slime ball, a big craftable, is
        // taken as well.
        Assert.Single(world.Hutch.Objects);
    }

    [Fact]
    public void MushroomBoxesGiveOneMushroomAndAreReset()
    {
        var world = new World();
        var chest = world.Grabber(world.Greenhouse);
        var box = World.Machine(world.Greenhouse, 5, 5, "(BC)128", "(O)404");

        world.Load().DayStart();

        Assert.Equal("Common Mushroom q0 x1", World.Contents(chest));
        Assert.Null(box.heldObject.Value);
        Assert.False(box.readyForHarvest.Value);
    }

    [Fact]
    public void TappersAreEmptiedAndReset()
    {
        var world = new World();
        var chest = world.Grabber(world.Greenhouse);
        var tapper = World.Machine(world.Greenhouse, 5, 5, "(BC)105", "(O)725");
        world.Greenhouse.terrainFeatures[new Vector2(5, 5)] = new Tree("1");

        world.Load().DayStart();

        Assert.Equal("Oak Resin q0 x1", World.Contents(chest));
        // The tapper is emptied into the chest but refilled with the tree's oak resin and left not
        // ready; this needs the Tree terrain feature on the same tile.
        Assert.Equal("(O)725", tapper.heldObject.Value?.QualifiedItemId);
        Assert.False(tapper.readyForHarvest.Value);
        Assert.Equal(7, World.ForagingXp);
    }

    [Fact]
    public void AnimalProductsAreTakenOffBarnAndCoopFloors()
    {
        var world = new World();
        var coopChest = world.Grabber(world.Coop);
        var barnChest = world.Grabber(world.Barn);
        World.Put(world.Coop, 2, 2, "176");
        World.Put(world.Barn, 2, 2, "184");
        World.Put(world.Barn, 3, 2, "440");

        world.Load().DayStart();

        Assert.Equal("Egg q0 x1", World.Contents(coopChest));
        Assert.Equal("Milk q0 x1, Wool q0 x1", World.Contents(barnChest));
        // Each interior keeps only its grabber.
        Assert.Single(world.Coop.Objects);
        Assert.Single(world.Barn.Objects);
    }

    [Fact]
    public void TrufflesInFrontOfTheBarnDoorGoIntoTheBarnsGrabber()
    {
        var world = new World();
        var chest = world.Grabber(world.Barn);
        World.Put(world.Farm, 43, 26, "430");
        World.Put(world.Farm, 5, 60, "430");

        // With HarvestRange 5, the truffle at (43,26) goes to the barn's grabber and the one at
        // (5,60) stays. The log names the tile and the building.
        world.Load(new ModConfig { HarvestRange = 5 }).DayStart();

        Assert.Equal("Truffle q0 x1", World.Contents(chest));
        Assert.False(world.Farm.Objects.ContainsKey(new Vector2(43, 26)));
        Assert.True(world.Farm.Objects.ContainsKey(new Vector2(5, 60)));
        Assert.Contains("Collected truffle at {X:43 Y:26} near Barn", world.Log.ToString());
        Assert.Equal(7, World.ForagingXp);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void YieldIsReportedByNameAndQualityOnlyWhenSwitchedOn(bool reportYield)
    {
        var world = new World();
        // Milk is in the coop's chest before the day starts and must not be reported, so the
        // report covers only what this collection added. The stack of two eggs reports as "Egg
        // (Normal) x2".
        world.Grabber(world.Coop).Items.Add(ItemRegistry.Create("184"));
        world.Grabber(world.Barn);
        World.Put(world.Coop, 2, 2, "176", 2);
        World.Put(world.Farm, 43, 26, "430");

        world.Load(new ModConfig { ReportYield = reportYield }).DayStart();

        var log = world.Log.ToString();
        Assert.Equal(reportYield, log.Contains("Auto-Grabber yield in Coop:\n  Egg (Normal) x2\n"));
        Assert.DoesNotContain("Milk", log);
        Assert.Equal(reportYield, log.Contains("Collected truffle"));
    }

    [Fact]
    public void GainExperienceOffAwardsNone()
    {
        var world = new World();
        var chests = world.OneOfEach();

        world.Load(new ModConfig { GainExperience = false }).DayStart();

        Assert.Equal("Parsnip q0 x2, Apricot q0 x1, Common Mushroom q0 x1, Oak Resin q0 x1", World.Contents(chests[0]));
        Assert.Empty(world.Farm.Objects);
        // Everything is still collected and the farm's objects are all taken, yet every experience
        // total must stay zero.
        Assert.Equal(new int[5], Game1.player.experiencePoints);
    }
}
