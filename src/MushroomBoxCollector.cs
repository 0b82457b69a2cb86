/*
 * Moves ready mushrooms from the mushroom boxes in one location into auto-grabbers within reach.
 * It first lists every box that is ready. Then, for each box, it offers one copy of the held item
 * to the reachable grabbers in turn. Only when a grabber accepts is the box reset and experience
 * granted. It returns whether any box was emptied, and returns false at once when the setting is
 * off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using StardewValley;
using StardewValley.Objects;

namespace VelviTia
{
    public class MushroomBoxCollector : ICollector
    {
        private readonly ModEntry mod;
        private readonly ModConfig config;

        public MushroomBoxCollector(ModEntry mod, ModConfig config)
        {
            this.mod = mod;
            this.config = config;
        }

        public bool CollectItems(GameLocation location, List<AutoGrabberInfo> autoGrabbers)
        {
            if (!config.CollectMushroomBoxes)
                return false;

            bool anyCollected = false;
            // Boxes are gathered here and changed only in the second loop, after enumeration of
            // location.Objects has finished.
            var mushroomBoxes = new List<(Vector2 position, StardewValley.Object box)>();

            // Find all mushroom boxes with mushrooms in this location
            foreach (var pair in location.Objects.Pairs)
            {
                var obj = pair.Value;
                var position = pair.Key;
                
                if (IsMushroomBox(obj) && HasReadyMushrooms(obj))
                {
                    mushroomBoxes.Add((position, obj));
                }
            }

            // Try to collect from each mushroom box using auto-grabbers
            foreach (var (position, mushroomBox) in mushroomBoxes)
            {
                // Find auto-grabbers that can reach this mushroom box
                var reachableAutoGrabbers = autoGrabbers.Where(g => g.IsInRange(position, -1, "Walk")).ToList();
                
                // A box with no grabber in range keeps its mushrooms and stays ready.
                if (!reachableAutoGrabbers.Any())
                    continue;

                // Get the mushrooms
                var mushroomItem = HarvestMushroomBox(mushroomBox);
                if (mushroomItem == null)
                    continue;

                // Try to put the mushrooms in the chest
                foreach (var autoGrabber in reachableAutoGrabbers)
                {
                    // A refused add moves on to the next grabber; if every grabber refuses, the
                    // box keeps its mushrooms for a later call.
                    if (autoGrabber.TryAddItem(mushroomItem))
                    {
                        // Successfully added to chest, now clear the mushroom box
                        mushroomBox.heldObject.Value = null;
                        // Clearing both flags along with the held item puts the box back into its
                        // not-ready state.
                        mushroomBox.readyForHarvest.Value = false;
                        mushroomBox.showNextIndex.Value = false;
                        
                        // Gain foraging experience
                        if (config.GainExperience)
                        {
                            // Each emptied box grants 5 foraging experience, whatever the item.
                            Game1.player.gainExperience(StardewValley.Farmer.foragingSkill, 5);
                        }
                        
                        anyCollected = true;
                        // The first grabber that accepts ends the loop, so each box's item lands
                        // in exactly one chest.
                        break;
                    }
                }
            }

            return anyCollected;
        }

        private bool IsMushroomBox(StardewValley.Object obj)
        {
            // Mushroom Box has QualifiedItemId "(BC)128"
            return obj.QualifiedItemId == "(BC)128";
        }

        private bool HasReadyMushrooms(StardewValley.Object mushroomBox)
        {
            return mushroomBox.readyForHarvest.Value && mushroomBox.heldObject.Value != null;
        }

        private Item? HarvestMushroomBox(StardewValley.Object mushroomBox)
        {
            var mushroomObj = mushroomBox.heldObject.Value;
            // getOne yields a separate single item, so the chest gets that copy while the box's
            // own held object is dropped when it is cleared.
            return mushroomObj?.getOne();
        }

    }
}
