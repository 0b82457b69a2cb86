/*
 * Moves loose animal products lying inside a farm building into grabber chests. CollectItems first
 * checks the config switch and that the location is the indoors of a barn, coop or stable. It then
 * records every matching floor object with its tile, and only afterwards offers each one to the
 * grabbers in list order. An object is removed from the floor, with farming experience granted,
 * only once a chest takes its whole stack.
 */
using StardewModdingAPI;
using StardewValley;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelviTia;

public class AnimalProductCollector : ICollector
{
    private readonly ModEntry mod;
    private readonly ModConfig config;

    public AnimalProductCollector(ModEntry mod, ModConfig config)
    {
        this.mod = mod;
        this.config = config;
    }

    public bool CollectItems(StardewValley.GameLocation location, List<AutoGrabberInfo> autoGrabbers)
    {
        if (!config.CollectAnimalProducts) return false;

        if (!IsAnimalBuilding(location)) return false;

        bool collectedAny = false;
        // Matches are recorded first so that tiles are removed from location.Objects only after
        // its Pairs have been fully enumerated.
        var animalProducts = new List<(Microsoft.Xna.Framework.Vector2 position, StardewValley.Object product)>();

        foreach (var kvp in location.Objects.Pairs)
        {
            var obj = kvp.Value;
            var position = kvp.Key;

            if (obj.bigCraftable.Value) continue;
            
            if (IsAnimalProduct(obj))
            {
                animalProducts.Add((position, obj));
            }
        }

        foreach (var product in animalProducts)
        {
            // A range of -1 makes IsInRange return true at once, so every grabber in the location
            // counts as nearby and the "Walk" mode is never consulted.
            var nearbyGrabbers = autoGrabbers.Where(g => g.IsInRange(product.position, -1, "Walk")).ToList();
            if (!nearbyGrabbers.Any()) continue;

            foreach (var grabber in nearbyGrabbers)
            {
                // The product stays on the floor unless a chest reports no leftover, and the first
                // grabber that takes it ends the search for this product.
                if (grabber.TryAddItem(product.product))
                {
                    location.Objects.Remove(product.position);
                    
                    if (config.GainExperience)
                    {
                        Game1.player.gainExperience(StardewValley.Farmer.farmingSkill, 5);
                    }
                    
                    collectedAny = true;
                    break;
                }
            }
        }

        return collectedAny;
    }

    private bool IsAnimalBuilding(GameLocation location)
    {
        // Only buildings on the farm are searched, so a location that is not the indoors of one of
        // them returns false.
        var building = Game1.getFarm().buildings.FirstOrDefault(b => b.indoors.Value == location);
        if (building == null) return false;
        
        // Matching is on lowercase substrings, so a type such as "Deluxe Coop" becomes "deluxe
        // coop" and passes.
        var buildingType = building.buildingType.Value.ToLower();
        return buildingType.Contains("barn") || 
               buildingType.Contains("coop") || 
               buildingType.Contains("stable");
    }

    private bool IsAnimalProduct(StardewValley.Object obj)
    {
        var itemId = obj.QualifiedItemId;
        
        var animalProductIds = new HashSet<string>
        {
            "(O)176",
            "(O)180",
            "(O)182",
            "(O)174",
            "(O)107",
            "(O)442",
            "(O)305",
            "(O)289",
            "(O)184",
            "(O)186",
            "(O)436",
            "(O)438",
            "(O)440",
            "(O)472",
            "(O)444",
            "(O)446",
            "(O)928",
        };

        // An object passes any one of three tests: its qualified id is in the set above, its
        // category is one of the two below, or its lowercase name contains one of the listed
        // words. The set is rebuilt on each call.
        if (animalProductIds.Contains(itemId))
            return true;

        if (obj.Category == StardewValley.Object.sellAtPierresAndMarnies || 
            obj.Category == StardewValley.Object.MilkCategory)
            return true;

        var nameLower = obj.Name.ToLower();
        if (nameLower.Contains("egg") || 
            nameLower.Contains("milk") || 
            nameLower.Contains("wool") || 
            nameLower.Contains("feather") ||
            nameLower.Contains("down"))
            return true;

        return false;
    }
}
