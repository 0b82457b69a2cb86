using System;
using System.Collections.Generic;
using System.Linq;
using StardewValley;

namespace VelviTia
{
    /// <summary>
    /// Empties ready tappers into bins that can reach them and resets each tapper so it can produce
    /// again.
    /// </summary>
    public class TapperCollector : ICollector
    {
        private readonly ModEntry mod;
        private readonly ModConfig config;

        public TapperCollector(ModEntry mod, ModConfig config)
        {
            this.mod = mod;
            this.config = config;
        }

        public bool CollectItems(GameLocation location, List<AutoGrabberInfo> autoGrabbers)
        {
            if (!config.CollectTapperProducts)
                return false;

            bool anyCollected = false;

            // Harvest all ready tappers in this location using auto-grabbers
            foreach (var pair in location.Objects.Pairs)
            {
                var obj = pair.Value;
                var position = pair.Key;
                
                if (IsTapper(obj) && HasReadyProduct(obj))
                {
                    // OR-assignment keeps true once any tapper has been harvested, while the rest
                    // are still tried.
                    anyCollected |= HarvestTapper(location, obj, position, autoGrabbers);
                }
            }

            return anyCollected;
        }

        private bool HarvestTapper(GameLocation location, StardewValley.Object tapper, Microsoft.Xna.Framework.Vector2 position, List<AutoGrabberInfo> autoGrabbers)
        {
            // Find auto-grabbers that can reach this specific tapper
            var reachableAutoGrabbers = autoGrabbers.Where(g => g.IsInRange(position, -1, "Walk")).ToList();
            
            if (!reachableAutoGrabbers.Any())
                return false; // No auto-grabbers can reach this tapper

            var product = tapper.heldObject.Value;
            if (product == null)
                return false;

            // Try to add one item to each reachable auto-grabber until one succeeds
            foreach (var autoGrabber in reachableAutoGrabbers)
            {
                // A fresh copy is offered to each bin, so a refused offer leaves the tapper's own
                // product unchanged.
                if (autoGrabber.TryAddItem(product.getOne()))
                {
                    // Clear the held object since we successfully moved it
                    tapper.heldObject.Value = null;
                    
                    // Reset tapper state
                    tapper.readyForHarvest.Value = false;
                    // All three fields are reset together, so HasReadyProduct reports false until
                    // the tapper produces again.
                    tapper.showNextIndex.Value = false;
                    // The tree under the tapper loads its next product, as when a player empties it.
                    if (location.terrainFeatures.TryGetValue(position, out var feature) && feature is StardewValley.TerrainFeatures.Tree tree)
                        tree.UpdateTapperProduct(tapper, product);
                    
                    // Gain foraging experience
                    if (config.GainExperience)
                    {
                        // Tapper products give 7 foraging points each, while mushrooms give 5.
                        Game1.player.gainExperience(StardewValley.Farmer.foragingSkill, 7);
                    }
                    
                    return true;
                }
            }
            
            // No auto-grabber could accept this item
            return false;
        }

        private bool IsTapper(StardewValley.Object obj)
        {
            // Tapper has QualifiedItemId "(BC)105"
            return obj.QualifiedItemId == "(BC)105";
        }

        private bool HasReadyProduct(StardewValley.Object tapper)
        {
            return tapper.readyForHarvest.Value && tapper.heldObject.Value != null;
        }
    }
}
