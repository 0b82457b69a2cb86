/*
 * Harvests fruit from mature fruit trees and seeds from grown regular trees into grabber chests,
 * each behind its own config switch. CollectItems walks the location's terrain features once and
 * hands each tree to the matching path. Both paths consider every grabber in the location, because
 * they pass a range of -1. Fruit is gathered as one stack of the first kind on the tree, and only
 * as many pieces as the chests accepted are removed from the tree. A seed is taken only when a
 * chest accepts it whole, which clears the tree's seed flag.
 */
using StardewModdingAPI;
using StardewValley;
using StardewValley.GameData.FruitTrees;
using StardewValley.TerrainFeatures;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelviTia;

public class FruitTreeCollector : ICollector
{
    private readonly ModEntry mod;
    private readonly ModConfig config;

    public FruitTreeCollector(ModEntry mod, ModConfig config)
    {
        this.mod = mod;
        this.config = config;
    }

    public bool CollectItems(StardewValley.GameLocation location, List<AutoGrabberInfo> autoGrabbers)
    {
        if (!config.HarvestFruitTrees && !config.ShakeSeedTrees) return false;

        bool collectedAny = false;

        foreach (var kvp in location.terrainFeatures.Pairs)
        {
            var position = kvp.Key;
            var terrainFeature = kvp.Value;

            if (terrainFeature is FruitTree fruitTree && config.HarvestFruitTrees)
            {
                collectedAny |= HarvestFruitTree(fruitTree, position, autoGrabbers);
            }
            else if (terrainFeature is Tree tree && config.ShakeSeedTrees)
            {
                collectedAny |= ShakeSeedTree(tree, position, autoGrabbers);
            }
        }

        return collectedAny;
    }

    private bool HarvestFruitTree(FruitTree fruitTree, Microsoft.Xna.Framework.Vector2 position, List<AutoGrabberInfo> autoGrabbers)
    {
        if (!IsHarvestableFruitTree(fruitTree)) return false;

        var nearbyGrabbers = autoGrabbers.Where(g => g.IsInRange(position, -1, "Walk")).ToList();
        if (!nearbyGrabbers.Any()) return false;

        // The pieces of the kind that hangs first on the tree are turned into one stack at one
        // quality; pieces of another kind wait for the next pass.
        var fruit = CreateFruit(fruitTree);
        if (fruit == null) return false;
        var fruitCount = fruit.Stack;

        foreach (var grabber in nearbyGrabbers)
        {
            var storedAll = grabber.TryAddItem(fruit);
            // After a partial store on an earlier grabber, the loop moves on to the next one with
            // the smaller remainder. At the last grabber it also stops if any piece at all was
            // taken. With 3 pieces, grabbers taking 1 and then 1 leave Stack at 1, so 2 pieces are
            // stored and removed.
            if (storedAll || (grabber == nearbyGrabbers[^1] && fruit.Stack < fruitCount))
            {
                // Only the pieces that the grabbers took leave the tree, so fruit that finds no
                // room stays on it.
                var stored = storedAll ? fruitCount : fruitCount - fruit.Stack;
                foreach (var piece in fruitTree.fruit.Where(piece => piece.QualifiedItemId == fruit.QualifiedItemId).Take(stored).ToList())
                    fruitTree.fruit.Remove(piece);

                if (config.GainExperience)
                {
                    // Experience is a flat 7 foraging per harvest, whatever the number of pieces.
                    Game1.player.gainExperience(StardewValley.Farmer.foragingSkill, 7);
                }

                return true;
            }
        }

        return false;
    }

    private bool ShakeSeedTree(Tree tree, Microsoft.Xna.Framework.Vector2 position, List<AutoGrabberInfo> autoGrabbers)
    {
        if (!CanShakeTreeForSeeds(tree)) return false;

        var nearbyGrabbers = autoGrabbers.Where(g => g.IsInRange(position, -1, "Walk")).ToList();
        if (!nearbyGrabbers.Any()) return false;

        var seedId = GetSeedIdForTree(tree);
        if (string.IsNullOrEmpty(seedId)) return false;

        var seedItem = ItemRegistry.Create(seedId);
        if (seedItem == null) return false;

        foreach (var grabber in nearbyGrabbers)
        {
            // The seed is a single created item, and the seed flag is cleared only when it is
            // stored whole, so a full chest leaves the tree to be tried again on a later pass.
            if (grabber.TryAddItem(seedItem))
            {
                tree.hasSeed.Value = false;

                if (config.GainExperience)
                {
                    Game1.player.gainExperience(StardewValley.Farmer.foragingSkill, 5);
                }

                return true;
            }
        }

        return false;
    }

    private bool IsHarvestableFruitTree(FruitTree fruitTree)
    {
        // A tree must have reached treeStage, not be a stump, and have at least one piece of fruit
        // hanging.
        return fruitTree.growthStage.Value >= FruitTree.treeStage && 
               !fruitTree.stump.Value && 
               fruitTree.fruit.Count > 0;
    }

    private StardewValley.Item? CreateFruit(FruitTree fruitTree)
    {
        if (fruitTree.fruit.Count == 0) return null;

        var treeData = fruitTree.GetData();
        if (treeData == null) return null;

        // Only the first piece's id is used. Quality comes from the tree's age, not from the
        // pieces themselves.
        var fruitId = fruitTree.fruit[0].QualifiedItemId;
        if (string.IsNullOrEmpty(fruitId)) return null;

        var fruitQuality = GetFruitQuality(fruitTree);
        var fruitStack = fruitTree.fruit.Count(piece => piece.QualifiedItemId == fruitId);

        return ItemRegistry.Create(fruitId, fruitStack, fruitQuality);
    }

    private int GetFruitQuality(FruitTree fruitTree)
    {
        // Both windows are in days, 336 and 224, and daysUntilMature goes negative after maturity.
        // A value of -336 or lower gives bestQuality, -224 highQuality and -112 medQuality, so
        // -150 gives medQuality. A lightning countdown above zero forces lowQuality before any of
        // these checks.
        var goldQualityWindow = 28 * 12;
        var silverQualityWindow = 28 * 8;
        
        var daysUntilMature = fruitTree.daysUntilMature.Value;
        var isStruckByLightning = fruitTree.struckByLightningCountdown.Value > 0;

        if (isStruckByLightning) return StardewValley.Object.lowQuality;
        if (daysUntilMature <= -goldQualityWindow) return StardewValley.Object.bestQuality;
        if (daysUntilMature <= -silverQualityWindow) return StardewValley.Object.highQuality;
        if (daysUntilMature <= -silverQualityWindow / 2) return StardewValley.Object.medQuality;
        
        return StardewValley.Object.lowQuality;
    }

    private bool CanShakeTreeForSeeds(Tree tree)
    {
        // Growth stage 3 or above, no stump and a seed present are all required.
        return tree.growthStage.Value >= 3 && 
               !tree.stump.Value && 
               tree.hasSeed.Value;
    }

    private string? GetSeedIdForTree(Tree tree)
    {
        var treeData = tree.GetData();
        // A tree without data or without a seed id yields null, which ShakeSeedTree treats as
        // nothing to collect.
        return treeData?.SeedItemId;
    }
}
