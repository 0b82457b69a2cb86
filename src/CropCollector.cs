/*
 * Harvests ripe crops from tilled ground and from indoor pots into grabber chests within the
 * configured range. Both paths first list the harvestable crops. Then, for each crop with a
 * grabber in range, they roll a harvest stack and offer it to the grabbers in order. Only if
 * something was stored do they reset a regrowing crop or destroy any other, and award experience.
 * HarvestCrop and its helpers turn crop data into one item whose quality and quantity come from a
 * random source seeded by the tile.
 */
using StardewModdingAPI;
using StardewValley;
using StardewValley.GameData.Crops;
using StardewValley.Objects;
using StardewValley.TerrainFeatures;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelviTia;

public class CropCollector : ICollector
{
    private readonly ModEntry mod;
    private readonly ModConfig config;

    public CropCollector(ModEntry mod, ModConfig config)
    {
        this.mod = mod;
        this.config = config;
    }

    public bool CollectItems(StardewValley.GameLocation location, List<AutoGrabberInfo> autoGrabbers)
    {
        // Each kind of source has its own switch, and the result is true if either pass stored
        // anything.
        if (!config.HarvestCrops && !config.HarvestIndoorPots) return false;

        bool collectedAny = false;
        if (config.HarvestCrops)
        {
            collectedAny |= HarvestTerrainCrops(location, autoGrabbers);
        }
        if (config.HarvestIndoorPots)
        {
            collectedAny |= HarvestIndoorPots(location, autoGrabbers);
        }
        return collectedAny;
    }

    private bool HarvestTerrainCrops(StardewValley.GameLocation location, List<AutoGrabberInfo> autoGrabbers)
    {
        bool collectedAny = false;

        var cropsToHarvest = new List<(Microsoft.Xna.Framework.Vector2 position, HoeDirt dirt, StardewValley.Crop crop)>();

        // Crops are listed before any are destroyed, so terrainFeatures is not changed while it is
        // being enumerated.
        foreach (var kvp in location.terrainFeatures.Pairs)
        {
            if (kvp.Value is not HoeDirt dirt || dirt.crop == null)
                continue;

            var crop = dirt.crop;
            if (IsHarvestable(crop))
            {
                cropsToHarvest.Add((kvp.Key, dirt, crop));
            }
        }

        foreach (var harvest in cropsToHarvest)
        {
            var nearbyGrabbers = GetNearbyGrabbers(harvest.position, autoGrabbers);
            if (!nearbyGrabbers.Any())
                continue;

            // The harvest is rolled before the grabber is known, so an item, or the part of it, that
            // fits no grabber is discarded; when nothing fits, the crop is left untouched.
            var harvestedItems = HarvestCrop(harvest.crop, harvest.position);
            var collected = false;

            foreach (var item in harvestedItems)
            {
                var stack = item.Stack;
                foreach (var grabber in nearbyGrabbers)
                {
                    if (grabber.TryAddItem(item))
                    {
                        collected = true;
                        break;
                    }
                }
                // A shrunken stack counts as a partial store, because TryAddItem returns false in
                // that case. The remainder is still offered to the later grabbers.
                collected |= item.Stack < stack;
            }

            // The crop is reset or destroyed once at least part of an item was stored.
            if (collected)
            {
                if (harvest.crop.RegrowsAfterHarvest())
                {
                    // A regrowing crop stays in place. It is marked fully grown and its day
                    // counter is set to the data's regrow days, or 0 without data, so
                    // IsHarvestable refuses it until that counter is back to zero or below.
                    harvest.crop.fullyGrown.Value = true;
                    harvest.crop.dayOfCurrentPhase.Value = harvest.crop.GetData()?.RegrowDays ?? 0;
                }
                else
                {
                    harvest.dirt.destroyCrop(false);
                }

                if (config.GainExperience)
                {
                    Game1.player.gainExperience(StardewValley.Farmer.farmingSkill, GetCropExperience(harvest.crop));
                }

                collectedAny = true;
            }
        }

        return collectedAny;
    }

    private bool HarvestIndoorPots(StardewValley.GameLocation location, List<AutoGrabberInfo> autoGrabbers)
    {
        bool collectedAny = false;
        var potsToHarvest = new List<(Microsoft.Xna.Framework.Vector2 position, IndoorPot pot)>();

        foreach (var kvp in location.Objects.Pairs)
        {
            // A pot qualifies only when its dirt holds a crop. The pot's tile is used both for
            // range checks and as the harvest seed.
            if (kvp.Value is not IndoorPot pot || pot.hoeDirt.Value?.crop == null)
                continue;

            var crop = pot.hoeDirt.Value.crop;
            if (IsHarvestable(crop))
            {
                potsToHarvest.Add((kvp.Key, pot));
            }
        }

        foreach (var potHarvest in potsToHarvest)
        {
            var nearbyGrabbers = GetNearbyGrabbers(potHarvest.position, autoGrabbers);
            if (!nearbyGrabbers.Any())
                continue;

            var crop = potHarvest.pot.hoeDirt.Value.crop;
            var harvestedItems = HarvestCrop(crop, potHarvest.position);
            var collected = false;

            foreach (var item in harvestedItems)
            {
                var stack = item.Stack;
                foreach (var grabber in nearbyGrabbers)
                {
                    if (grabber.TryAddItem(item))
                    {
                        collected = true;
                        break;
                    }
                }
                collected |= item.Stack < stack;
            }

            if (collected)
            {
                // The same reset-or-destroy rule as for ground crops, applied to the pot's own
                // dirt.
                if (crop.RegrowsAfterHarvest())
                {
                    crop.fullyGrown.Value = true;
                    crop.dayOfCurrentPhase.Value = crop.GetData()?.RegrowDays ?? 0;
                }
                else
                {
                    potHarvest.pot.hoeDirt.Value.destroyCrop(false);
                }

                if (config.GainExperience)
                {
                    Game1.player.gainExperience(StardewValley.Farmer.farmingSkill, GetCropExperience(crop));
                }

                collectedAny = true;
            }
        }

        return collectedAny;
    }

    private bool IsHarvestable(StardewValley.Crop crop)
    {
        // Dead crops are never taken. A crop must also be in its last phase: with 5 phase entries,
        // currentPhase 4 passes and 3 does not.
        if (crop.dead.Value) return false;

        var currentPhase = crop.currentPhase.Value;
        var phaseDaysCount = crop.phaseDays.Count;
        var cropData = crop.GetData();
        
        if (currentPhase < phaseDaysCount - 1) return false;

        // Regrowing crops also need their day counter at zero or below.
        if (crop.RegrowsAfterHarvest())
        {
            return crop.dayOfCurrentPhase.Value <= 0;
        }

        var isFullyGrown = crop.fullyGrown.Value;
        var hasHarvestItem = !string.IsNullOrEmpty(cropData?.HarvestItemId);
        var cropGrown = currentPhase >= phaseDaysCount - 1;

        // Past the phase check, cropGrown is already true, so a non-regrowing crop passes when it
        // is flagged fully grown or its data names a harvest item.
        return isFullyGrown || (cropGrown && hasHarvestItem);
    }

    private List<StardewValley.Item> HarvestCrop(StardewValley.Crop crop, Microsoft.Xna.Framework.Vector2 position)
    {
        var items = new List<StardewValley.Item>();
        var cropData = crop.GetData();
        // No data or no harvest item id yields an empty list, which the callers treat as nothing
        // collected, so the crop stays in place.
        if (cropData == null) return items;

        var harvestItemId = cropData.HarvestItemId;
        if (string.IsNullOrEmpty(harvestItemId)) return items;

        // With flowers turned off, this empty list likewise leaves flower crops unharvested.
        if (!config.HarvestFlowers && IsFlower(harvestItemId))
        {
            return items;
        }

        // The seed combines the tile coordinates with the day and save. Rolls therefore differ
        // from tile to tile but repeat for the same tile within the same day.
        var random = Utility.CreateDaySaveRandom(position.X * 1000f, position.Y, 0.0);
        var cropQuality = GetCropQuality(crop, random);
        var cropQuantity = GetCropQuantity(crop, random);

        var harvestItem = ItemRegistry.Create(harvestItemId, cropQuantity, cropQuality);
        if (harvestItem != null)
        {
            items.Add(harvestItem);
        }

        return items;
    }

    private bool IsFlower(string itemId)
    {
        // A throwaway item is created only to read its category. An id that creates nothing counts
        // as not a flower.
        var item = ItemRegistry.Create(itemId);
        return item?.Category == StardewValley.Object.flowersCategory;
    }

    private int GetCropQuality(StardewValley.Crop crop, Random random)
    {
        var player = Game1.player;
        var farmingLevel = player.FarmingLevel;
        
        // Gold and silver are separate rolls, and a failed gold roll still gets the silver roll.
        // At farming level 10, gold is 0.2 and silver 0.4; at level 5 they are 0.1 and 0.2. Silver
        // is capped at 0.75.
        var goldChance = 0.2 * (farmingLevel / 10.0);
        var silverChance = Math.Min(0.75, goldChance * 2.0);

        if (random.NextDouble() < goldChance) return StardewValley.Object.highQuality;
        if (random.NextDouble() < silverChance) return StardewValley.Object.medQuality;
        
        return StardewValley.Object.lowQuality;
    }

    private int GetCropQuantity(StardewValley.Crop crop, Random random)
    {
        var cropData = crop.GetData();
        if (cropData == null) return 1;

        // Both bounds are raised so that min is at least 1 and max at least min. Random.Next
        // excludes its upper bound, hence the +1: min 1 and max 3 gives 1 to 3, and 0 and 0 gives
        // exactly 1.
        var minStack = Math.Max(1, cropData.HarvestMinStack);
        var maxStack = Math.Max(minStack, cropData.HarvestMaxStack);
        
        return random.Next(minStack, maxStack + 1);
    }

    private int GetCropExperience(StardewValley.Crop crop)
    {
        var cropData = crop.GetData();
        if (cropData == null) return 0;

        // Every crop with data gives a flat 8 farming experience per harvest, and crops without
        // data give none.
        return 8;
    }

    private List<AutoGrabberInfo> GetNearbyGrabbers(Microsoft.Xna.Framework.Vector2 position, List<AutoGrabberInfo> autoGrabbers)
    {
        // Unlike the animal and tree collectors, crops use the configured range and mode, checked
        // against each grabber's tile.
        return autoGrabbers.Where(grabber => 
            grabber.IsInRange(position, config.HarvestRange, config.HarvestRangeMode)).ToList();
    }
}
