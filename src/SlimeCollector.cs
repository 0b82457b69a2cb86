using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using StardewValley;

namespace VelviTia
{
    /// <summary>
    /// Takes slime items lying on the floor of a slime hutch and moves them into bins in range;
    /// every other location type is skipped.
    /// </summary>
    public class SlimeCollector : ICollector
    {
        private readonly ModEntry mod;
        private readonly ModConfig config;

        public SlimeCollector(ModEntry mod, ModConfig config)
        {
            this.mod = mod;
            this.config = config;
        }

        public bool CollectItems(GameLocation location, List<AutoGrabberInfo> autoGrabbers)
        {
            if (!config.CollectSlimeBalls)
                return false;

            // Only work in SlimeHutch locations
            if (location is not SlimeHutch)
                return false;

            bool anyCollected = false;
            // Positions are collected before anything is removed, because deleting entries while
            // walking Objects.Pairs would change the collection mid-loop.
            var slimeBalls = new List<(Vector2 position, StardewValley.Object ball)>();

            // Find all slime balls in the hutch floor
            foreach (var pair in location.Objects.Pairs)
            {
                var obj = pair.Value;
                var position = pair.Key;
                
                if (IsSlimeBall(obj))
                {
                    slimeBalls.Add((position, obj));
                }
            }

            // Try to collect from each slime ball using auto-grabbers
            foreach (var (position, ball) in slimeBalls)
            {
                // Find auto-grabbers that can reach this slime ball
                var reachableAutoGrabbers = autoGrabbers.Where(g => g.IsInRange(position, -1, "Walk")).ToList();
                
                if (!reachableAutoGrabbers.Any())
                    continue;

                // Try to put the slime in the chest
                foreach (var autoGrabber in reachableAutoGrabbers)
                {
                    // The ground object itself is handed to the bin, not a copy, so it has to
                    // leave the floor right after it is stored.
                    if (autoGrabber.TryAddItem(ball))
                    {
                        // Successfully added to chest, now remove the slime ball from the ground
                        location.Objects.Remove(position);
                        
                        // Gain farming experience
                        if (config.GainExperience)
                        {
                            // Experience is given once for each item picked up, 5 farming points.
                            Game1.player.gainExperience(StardewValley.Farmer.farmingSkill, 5);
                        }
                        
                        anyCollected = true;
                        break;
                    }
                }
            }

            return anyCollected;
        }

        private bool IsSlimeBall(StardewValley.Object obj)
        {
            string itemId = obj.QualifiedItemId;
            
            return itemId == "(O)766" ||  // Slime
                   itemId == "(O)557" ||  // Petrified Slime
                   itemId == "(BC)56";    // Slime Ball, which slimes leave on the floor
        }
    }
}
