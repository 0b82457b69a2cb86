/*
 * Each test builds a fresh World, places grabbers and things to collect, loads the mod with a
 * chosen config and raises the day-start event, then checks what moved into the grabber chests and
 * what stayed where it was. The cases cover harvest range, full and nearly full chests, item
 * quality from farming level, tree age, lightning and professions, the config switches, the config
 * menu's reset and the main-player check.
 */
using System.Text.Json;
using StardewModdingAPI;
using Microsoft.Xna.Framework;
using StardewValley;
using StardewValley.GameData.Crops;
using StardewValley.Objects;
using VelviTia;

namespace Tests;

/// <summary>The rules and branches the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// The grabber sits at (0,0). Counting steps as x plus y, (2,1) is 3 away but only 2 along its
    /// larger axis, so range 2 splits the two modes. (3,1) is 3 away by either count, so only range
    /// -1 reaches it.
    /// </summary>
    [Theory]
    [InlineData(2, 1, 2, "Walk", false)]
    [InlineData(2, 1, 2, "Square", true)]
    [InlineData(3, 1, 2, "Square", false)]
    [InlineData(3, 1, -1, "Walk", true)]
    public void HarvestRangeIsWalkedOrSquaredAndUnlimitedWhenNegative(int x, int y, int range, string mode, bool collected)
    {
        var world = new World();
        world.Grabber(world.Greenhouse);
        var dirt = World.Crop(world.Greenhouse, x, y, "472");

        world.Load(new ModConfig { HarvestRange = range, HarvestRangeMode = mode }).DayStart();

        Assert.Equal(collected, dirt.crop is null);
    }

    [Fact]
    public void AFullGrabberLeavesTheCropFruitAndProductWhereTheyWere()
    {
        var world = new World();
        // Both chests are packed with full stone stacks before anything is placed, so no item fits
        // in either one.
        World.Fill(world.Grabber(world.Greenhouse));
        World.Fill(world.Grabber(world.Coop));
        var dirt = World.Crop(world.Greenhouse, 1, 0, "472");
        var tree = World.FruitTree(world.Greenhouse, 4, 4, fruit: 2);
        World.Put(world.Coop, 2, 2, "176");

        world.Load().DayStart();

        Assert.NotNull(dirt.crop);
        Assert.Equal(2, tree.fruit.Count);
        // The two objects are the grabber at (0,0) and the egg at (2,2).
        Assert.Equal(2, world.Coop.Objects.Count);
        // No experience may be gained when nothing was stored.
        Assert.Equal(0, World.FarmingXp + World.ForagingXp);
    }

    [Fact]
    public void WhatANearlyFullGrabberStoresIsNotLeftToBeHarvestedAgain()
    {
        var world = new World();
        var chest = world.Grabber(world.Greenhouse);
        World.Fill(chest);
        // Slots 0 to 2 become stacks one short of full of parsnip, green bean and apricot, which
        // leaves room for exactly one more of each.
        chest.Items[0] = ItemRegistry.Create("24", Chest.maximumStack - 1);
        chest.Items[1] = ItemRegistry.Create("188", Chest.maximumStack - 1);
        chest.Items[2] = ItemRegistry.Create("634", Chest.maximumStack - 1);
        // Each of these crops yields exactly two items, one more than its slot can take.
        Game1.cropData["474"] = new CropData { HarvestItemId = "24", HarvestMinStack = 2, HarvestMaxStack = 2 };
        Game1.cropData["475"] = new CropData { HarvestItemId = "188", HarvestMinStack = 2, HarvestMaxStack = 2 };
        var dirt = World.Crop(world.Greenhouse, 1, 0, "474");
        var pot = new IndoorPot();
        pot.hoeDirt.Value.crop = World.ReadyCrop("475");
        world.Greenhouse.Objects[new Vector2(2, 0)] = pot;
        var tree = World.FruitTree(world.Greenhouse, 4, 4, fruit: 3);

        world.Load().DayStart();

        // The crop and the pot's crop are gone even though only one of their two items fit. The
        // tree, with room for one apricot, keeps two of its three fruit.
        Assert.Null(dirt.crop);
        Assert.Null(pot.hoeDirt.Value.crop);
        Assert.Equal(2, tree.fruit.Count);
    }

    [Fact]
    public void CropQualityRisesWithFarmingLevel()
    {
        var world = new World();
        var chest = world.Grabber(world.Greenhouse);
        // Twelve harvests at farming level 10; the assertion needs only one of them above low
        // quality.
        for (var x = 1; x <= 12; x++)
            World.Crop(world.Greenhouse, x, 0, "472");
        Game1.player.FarmingLevel = 10;

        world.Load().DayStart();

        Assert.Contains(chest.Items, item => item!.Quality > StardewValley.Object.lowQuality);
    }

    /// <summary>
    /// Negative days until mature count days past maturity. 111 days stays low, 112 turns medium,
    /// 224 high and 336 best. A lightning countdown of 3 drops even the oldest tree back to low.
    /// </summary>
    [Theory]
    [InlineData(-111, 0, StardewValley.Object.lowQuality)]
    [InlineData(-112, 0, StardewValley.Object.medQuality)]
    [InlineData(-224, 0, StardewValley.Object.highQuality)]
    [InlineData(-336, 0, StardewValley.Object.bestQuality)]
    [InlineData(-336, 3, StardewValley.Object.lowQuality)]
    public void FruitQualityGrowsWithDaysPastMaturityAndDropsAfterLightning(int daysUntilMature, int lightningCountdown, int quality)
    {
        var world = new World();
        var chest = world.Grabber(world.Greenhouse);
        World.FruitTree(world.Greenhouse, 4, 4, fruit: 1, daysUntilMature).struckByLightningCountdown.Value = lightningCountdown;

        world.Load().DayStart();

        Assert.Equal(quality, chest.Items.Single()!.Quality);
    }

    [Fact]
    public void TheBarnOwnerBeingABotanistMakesTrufflesIridium()
    {
        var world = new World();
        var chest = world.Grabber(world.Barn);
        // The truffle lies on the farm itself, yet it lands in the barn's grabber, and World makes
        // Game1.player the owner of that barn.
        World.Put(world.Farm, 43, 26, "430");
        Game1.player.professions.Add(Farmer.botanist);

        world.Load().DayStart();

        Assert.Equal(StardewValley.Object.bestQuality, chest.Items.Single()!.Quality);
    }

    [Fact]
    public void EachCollectorStopsWhenItsSwitchIsOff()
    {
        var world = new World();
        // Places grabbers in the greenhouse, coop, barn and hutch, plus eight things to collect.
        var chests = world.OneOfEach();

        world.Load(new ModConfig
        {
            HarvestCrops = false, HarvestIndoorPots = false, HarvestFruitTrees = false, CollectSlimeBalls = false,
            CollectMushroomBoxes = false, CollectTapperProducts = false, CollectAnimalProducts = false, CollectTruffles = false,
        }).DayStart();

        Assert.All(chests, chest => Assert.Empty(chest.Items));
        // With truffles switched off, the truffle is still the farm's only object.
        Assert.Single(world.Farm.Objects);
    }

    [Fact]
    public void TheMenusResetReachesTheCollectors()
    {
        var world = new World();
        var chest = world.Grabber(world.Hutch);
        World.Put(world.Hutch, 2, 2, "766");
        // The config file starts with slime balls off. The menu is registered before load, and
        // game launch is raised afterwards.
        world.Load(new ModConfig { CollectSlimeBalls = false }, withMenu: true);
        world.Events.RaiseGameLaunched();

        // Reset then Save must turn slime balls back on, both in the running collectors and in
        // config.json, as the two assertions check.
        world.Menu.Reset();
        world.Menu.Save();
        world.DayStart();

        Assert.Equal("Slime q0 x1", World.Contents(chest));
        Assert.True(JsonSerializer.Deserialize<ModConfig>(File.ReadAllText(World.ConfigPath))!.CollectSlimeBalls);
    }

    [Fact]
    public void NothingIsCollectedOffTheMainPlayer()
    {
        var world = new World();
        var chest = world.Grabber(world.Coop);
        world.Grabber(world.Barn);
        World.Put(world.Coop, 2, 2, "176");
        World.Put(world.Farm, 43, 26, "430");
        world.Load();
        // This is set after Load, so the mod loads as the main player and only the later events
        // see a farmhand.
        Context.IsMainPlayer = false;

        world.DayStart();
        // Day start, a clock tick and an object-list change on the coop are each tried, and none
        // of them may collect.
        world.Events.RaiseTimeChanged(600, 700);
        world.Mod.Helper.Events.World.RaiseObjectListChanged(world.Coop);

        Assert.Empty(chest.Items);
        Assert.Single(world.Farm.Objects);
    }
}
