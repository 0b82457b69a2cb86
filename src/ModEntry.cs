using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.Buildings;

namespace VelviTia;

/// <summary>The mod entry point.</summary>
public class ModEntry : Mod
{
    // Mod's config file
    private ModConfig Config;
    
    // Collection functionality
    private CollectionManager CollectionManager;

    /*********
    ** Public methods
    *********/
    /// <summary>The mod entry point, called after the mod is first loaded.</summary>
    /// <param name="helper">Provides simplified APIs for writing mods.</param>
    public override void Entry(IModHelper helper)
    {
        // Get players config.
        Config = Helper.ReadConfig<ModConfig>();

        // Initialize collection manager
        this.CollectionManager = new CollectionManager(this, Config);

        // Set up events.
        helper.Events.GameLoop.GameLaunched += OnGameLaunched;
        helper.Events.GameLoop.DayStarted += OnDayStarted;
        helper.Events.GameLoop.TimeChanged += OnTimeChanged;
        helper.Events.World.ObjectListChanged += OnObjectListChanged;
    }

    private void OnGameLaunched(object sender, GameLaunchedEventArgs e)
    {
        // Other mods' APIs are requested at GameLaunched, when every mod has finished loading.
        SetupGenericModConfigMenu();
    }

    private void OnDayStarted(object sender, DayStartedEventArgs e)
    {
        // In multiplayer only the host runs collection, so each day start is handled once rather
        // than on every connected client.
        if (!Context.IsMainPlayer) return;
        
        // Auto-collect on day start
        this.CollectInAllBuildings();
        
        // Collect truffles once daily
        this.CollectTrufflesInFencedAreas();
    }

    private void OnTimeChanged(object sender, TimeChangedEventArgs e)
    {
        if (!Context.IsMainPlayer) return;
        
        // Auto-collect every hour (every 100 time units)
        if (e.NewTime % 100 == 0)
        {
            // Game time runs in steps such as 600, 610 ... 2600; only hour marks like 1300 reach
            // here, while 1310 does not.
            this.CollectInAllBuildings();
        }
    }

    private void OnObjectListChanged(object sender, ObjectListChangedEventArgs e)
    {
        // ObjectListChanged fires for every location; only building interiors, FarmHouse and names
        // containing Greenhouse lead to a collection.
        if (!Context.IsMainPlayer) return;
        
        // If objects were added/removed in an indoor location, try to collect
        if (IsLocationInsideBuilding(e.Location))
        {
            this.CollectionManager?.CollectInLocation(e.Location);
        }
    }

    /// <summary>Collect from all buildings and indoor locations</summary>
    private void CollectInAllBuildings()
    {
        var farmLocations = GetAllFarmLocations();
        
        foreach (var farm in farmLocations)
        {
            // Iterate through all buildings
            var indoorLocations = farm.buildings
                .Where(b => b.indoors.Value != null)
                .Select(b => b.indoors.Value)
                .Where(location => location != null);

            foreach (var location in indoorLocations)
            {
                this.CollectionManager?.CollectInLocation(location);
            }
        }
        
        // Also collect from FarmHouse and Greenhouse (special cases)
        var farmHouse = Game1.getLocationFromName("FarmHouse");
        // getLocationFromName gives null when no location has that name, hence these checks.
        if (farmHouse != null)
        {
            this.CollectionManager?.CollectInLocation(farmHouse);
        }
        
        var greenhouse = Game1.getLocationFromName("Greenhouse");
        if (greenhouse != null)
        {
            this.CollectionManager?.CollectInLocation(greenhouse);
        }
    }

    /// <summary>Check if a location is an indoor building</summary>
    private bool IsLocationInsideBuilding(GameLocation location)
    {
        // Check if this is FarmHouse (special indoor location)
        if (location.Name == "FarmHouse") return true;
        
        // Check if it's Greenhouse (special indoor location)
        if (location.Name.Contains("Greenhouse")) return true;
        
        // Check all farms for buildings with this location
        var farmLocations = GetAllFarmLocations();
        
        // Interiors are compared by reference against every building on every farm.
        return farmLocations.Any(farm => farm.buildings.Any(b => b.indoors.Value == location));
    }

    /// <summary>Collect truffles once daily in Barn and Coop fenced areas</summary>
    private void CollectTrufflesInFencedAreas()
    {
        // A null config counts as disabled.
        if (Config?.CollectTruffles != true) return;
        
        var farmLocations = GetAllFarmLocations();
        
        foreach (var farm in farmLocations)
        {
            // Find all barns with fenced areas
            var barns = farm.buildings
                .Where(b => b.indoors.Value != null && b.buildingType.Value.Contains("Barn"))
                .ToList();
            
            // Pre-check which barns have auto-grabbers in their indoors
            var barnsWithGrabbers = new List<(Building barn, List<AutoGrabberInfo> grabbers)>();
            // A buildingType containing Barn matches every barn tier; only barns are gathered
            // here.
            foreach (var barn in barns)
            {
                var autoGrabbers = CollectionManager?.FindAutoGrabbersInLocation(barn.indoors.Value);
                // Barns without a grabber inside are skipped, since collected truffles are stored
                // only in grabbers.
                if (autoGrabbers?.Any() == true)
                {
                    barnsWithGrabbers.Add((barn, autoGrabbers));
                }
            }
            
            if (!barnsWithGrabbers.Any())
            {
                // Only log if this is the main farm and we have barns but no auto-grabbers
                if (farm.Name == "Farm")
                {
                    this.LogInfo("No barns with auto-grabbers found on main farm - truffle collection requires auto-grabbers to store collected truffles.");
                }
                continue;
            }
            
            foreach (var (barn, autoGrabbers) in barnsWithGrabbers)
            {
                // Barns are handled in list order; where two barns' rectangles overlap, the first
                // one takes the truffles on the shared tiles.
                CollectTrufflesForBuilding(farm, barn, autoGrabbers);
            }
        }
    }
    
    /// <summary>Simple truffle collection that checks the area around barn door</summary>
    private void CollectTrufflesForBuilding(GameLocation farm, Building building, List<AutoGrabberInfo> autoGrabbers)
    {
        var truffleArea = GetSimpleTruffleArea(farm, building);
        
        if (truffleArea.Count > 0)
        {
            CollectTrufflesInArea(farm, truffleArea, autoGrabbers, building);
        }
        else
        {
            // No enclosed area found - player needs to build a fence
        }
    }

    /// <summary>Simple and reliable truffle area detection focusing on what players actually build</summary>
    private HashSet<Vector2> GetSimpleTruffleArea(GameLocation farm, Building building)
    {
        // No fence enclosure is checked here: the area is a rectangle around the door minus
        // off-map tiles, tiles holding anything other than a truffle, and building footprints.
        var simpleArea = new HashSet<Vector2>();
        
        // Get building bounds
        var buildingBounds = building.GetBoundingBox();
        // Bounding boxes are in pixels; dividing by Game1.tileSize gives tiles, so X = 1280 with
        // 64-pixel tiles is tile 20.
        var buildingTileX = buildingBounds.X / Game1.tileSize;
        var buildingTileY = buildingBounds.Y / Game1.tileSize;
        var buildingWidth = buildingBounds.Width / Game1.tileSize;
        var buildingHeight = buildingBounds.Height / Game1.tileSize;
        
        // Get door tiles to know where the entrance is
        var doorTiles = GetBarnDoorTiles(building);
        
        // Determine where the door should be based on building type and position
        int doorX, doorY;
        if (doorTiles.Count > 0)
        {
            // Use actual door location
            doorX = (int)doorTiles.Average(d => d.X);
            // Averaging a 7-wide barn's two door columns, say 23 and 24, gives 23.5, which the
            // cast truncates to 23; both door tiles share one row, so Max(Y) is that row.
            doorY = (int)doorTiles.Max(d => d.Y);
        }
        else
        {
            // Assume door is on bottom-center for most buildings
            doorX = buildingTileX + buildingWidth / 2;
            doorY = buildingTileY + buildingHeight - 1; // Bottom edge
        }
        
        // Create a large area around the building, leaning towards the door
        // This covers what a player would reasonably fence off
        const int areaRadius = 15; // Large radius for big fences
        
        // Area extends in all directions from door, with preference for forward area
        int minX = doorX - areaRadius;
        // For a door at (23, 13) the rectangle runs x 8..38 and y 10..28, which is 31 by 19 = 589
        // tiles before filtering.
        int maxX = doorX + areaRadius;
        int minY = doorY - 3; // Less backward extension (inside barn behind door)
        int maxY = doorY + areaRadius; // Lots of forward area (excluding should handle buildings)
        
        // Add all valid tiles in the area, excluding occupied tiles and actual buildings
        for (int x = minX; x <= maxX; x++)
        {
            for (int y = minY; y <= maxY; y++)
            {
                var tile = new Vector2(x, y);
                
                // Check bounds
                if (!IsWithinMapBounds(farm, tile)) continue;
                
                // Check if tile is valid for truffles
                if (!IsTileValidForTruffles(farm, tile)) continue;
                
                simpleArea.Add(tile);
            }
        }
        
        return simpleArea;
    }
    
    /// <summary>Check if a tile is valid for truffle placement</summary>
    private bool IsTileValidForTruffles(GameLocation farm, Vector2 tile)
    {
        // Exclude existing fences and other barriers
        if (farm.Objects.ContainsKey(tile))
        {
            // Empty tiles pass; an occupied tile passes only if its object matches a truffle by
            // qualified ID, sheet index or a name containing Truffle. CollectTrufflesInArea then
            // moves only objects whose qualified ID is (O)430.
            var obj = farm.Objects[tile];
            // Only truffles may occupy the tile
            bool isTruffle = obj.QualifiedItemId == "(O)430" || obj.ParentSheetIndex == 430 || 
                             obj.Name.Contains("Truffle", StringComparison.OrdinalIgnoreCase);
            
            if (!isTruffle)
            {
                return false;
            }
        }
        
        // Exclude actual building footprints
        bool excludeBuilds = farm.buildings.Any(b =>
        {
            // Every building on the farm is tested for every tile, the barn itself included, so
            // its own footprint never enters the area.
            var bounds = b.GetBoundingBox();
            var bx = bounds.X / Game1.tileSize;
            var by = bounds.Y / Game1.tileSize;
            var bw = bounds.Width / Game1.tileSize;
            var bh = bounds.Height / Game1.tileSize;
            return tile.X >= bx && tile.X < bx + bw && 
                   tile.Y >= by && tile.Y < by + bh;
        });
        return !excludeBuilds;
    }
    
    /// <summary>Get all tiles that are part of building footprints</summary>
    private HashSet<Vector2> GetAllBuildingTiles(GameLocation farm)
    {
        var buildingTiles = new HashSet<Vector2>();
        
        foreach (var building in farm.buildings)
        {
            var bounds = building.GetBoundingBox();
            var tileX = bounds.X / Game1.tileSize;
            var tileY = bounds.Y / Game1.tileSize;
            var width = bounds.Width / Game1.tileSize;
            var height = bounds.Height / Game1.tileSize;
            
            // Footprints of all buildings are merged, the barn itself included; columns stop
            // before x + width and rows before y + height.
            for (int x = tileX; x < tileX + width; x++)
            {
                for (int y = tileY; y < tileY + height; y++)
                {
                    buildingTiles.Add(new Vector2(x, y));
                }
            }
        }
        
        return buildingTiles;
    }

    /// <summary>Find enclosed truffle areas using flood-fill from barn door</summary>
    private List<HashSet<Vector2>> FindEnclosedAreasAroundBuilding(GameLocation farm, Building building, HashSet<Vector2> allBuildingTiles)
    {
        var enclosedAreas = new List<HashSet<Vector2>>();
        
        // Get the actual barn door tiles instead of guessing bottom-center
        var doorTiles = GetBarnDoorTiles(building);
        this.LogInfo($"  Found {doorTiles.Count} door tile(s): {string.Join(", ", doorTiles)}");
        
        // Try to find enclosed areas using a fence-following algorithm
        var fenceLoops = FindFenceLoopsAroundBuilding(farm, building, allBuildingTiles);
        this.LogInfo($"  Found {fenceLoops.Count} potential fence loop(s) around building.");
        
        foreach (var fenceLoop in fenceLoops)
        {
            // Try to fill inside each fence loop
            var enclosedArea = CalculateAreaInsideFenceLoop(farm, fenceLoop, allBuildingTiles);
            // A union of several fills can exceed 500 even though each fill stays under 500, so
            // the cap is checked again here.
            if (enclosedArea != null && enclosedArea.Count > 0 && enclosedArea.Count <= 500)
            {
                // Check if this area is too similar to already found areas (avoid duplicates)
                if (!IsDuplicateArea(enclosedArea, enclosedAreas))
                {
                    enclosedAreas.Add(enclosedArea);
                    this.LogInfo($"  ✓ Found enclosed area with {enclosedArea.Count} tiles inside fence loop.");
                    
                    // For efficiency, we can stop after finding the first valid area
                    // since most players will have one fenced area per barn
                    this.LogInfo($"  Found valid enclosed area, stopping search for efficiency.");
                    // Because of this break, enclosedAreas never holds more than one area.
                    break;
                }
                else
                {
                    this.LogInfo($"  - Skipped duplicate area with {enclosedArea.Count} tiles (overlaps with existing area).");
                }
            }
            else if (enclosedArea?.Count > 500)
            {
                this.LogInfo($"  Fence loop encloses {enclosedArea.Count} tiles (too large, max 500)");
            }
        }
        
        return enclosedAreas;
    }
    
    /// <summary>Get the actual tiles where barn doors are located</summary>
    private List<Vector2> GetBarnDoorTiles(Building building)
    {
        var doorTiles = new List<Vector2>();
        var buildingBounds = building.GetBoundingBox();
        var buildingTileX = buildingBounds.X / Game1.tileSize;
        var buildingTileY = buildingBounds.Y / Game1.tileSize;
        var buildingWidth = buildingBounds.Width / Game1.tileSize;
        var buildingHeight = buildingBounds.Height / Game1.tileSize;
        
        // Use the known barn door pattern (works for all barn types)
        var centerDoorX = buildingTileX + buildingWidth / 2;
        // This is the last row inside the footprint, not the row below it.
        var bottomY = buildingTileY + buildingHeight - 1;
        
        // All barns have doors at bottom center
        doorTiles.Add(new Vector2(centerDoorX, bottomY)); // Exact center door
        
        // Premium barns might have wider doors on bottom
        if (buildingWidth >= 7) // Premium barns are 7x6
        {
            // For width 7 starting at tile 20, the centre column is 20 + 7 / 2 = 23 and this adds
            // column 24.
            doorTiles.Add(new Vector2(centerDoorX + 1, bottomY)); // Extended door area
        }
        
        // For truffle collection, only need the entrance (center door)
        // The fence search will expand downward to find enclosed areas
        
        return doorTiles;
    }
    
    /// <summary>Find fence loops around a building - simplified and more aggressive search</summary>
    private List<List<Vector2>> FindFenceLoopsAroundBuilding(GameLocation farm, Building building, HashSet<Vector2> allBuildingTiles)
    {
        var fenceLoops = new List<List<Vector2>>();
        var visitedFenceGroups = new HashSet<Vector2>();
        
        // Look for fences in a reasonable area around the building
        var buildingBounds = building.GetBoundingBox();
        var buildingTileX = buildingBounds.X / Game1.tileSize;
        var buildingTileY = buildingBounds.Y / Game1.tileSize;
        var buildingWidth = buildingBounds.Width / Game1.tileSize;
        var buildingHeight = buildingBounds.Height / Game1.tileSize;
        
        this.LogInfo($"    Building bounds: ({buildingTileX}, {buildingTileY}) to ({buildingTileX + buildingWidth}, {buildingTileY + buildingHeight})");
        
        // Search area around building
        const int searchRadius = 15;
        var searchMinX = buildingTileX - searchRadius;
        // The search runs from 15 tiles before the footprint to 15 past it, end exclusive; a 7x4
        // footprint gives 37 by 34, so checkedTileCount reaches 1258.
        var searchMaxX = buildingTileX + buildingWidth + searchRadius;
        var searchMinY = buildingTileY - searchRadius;
        var searchMaxY = buildingTileY + buildingHeight + searchRadius;
        
        this.LogInfo($"    Searching for fences from ({searchMinX}, {searchMinY}) to ({searchMaxX}, {searchMaxY})");
        
        // First, find all fence tiles and building perimeter tiles
        var allBarrierTiles = new List<Vector2>();
        var checkedTileCount = 0;
        
        // IsFenceAt is a dictionary lookup, so tiles off the map are not bounds-checked here and
        // simply are not fences.
        for (int x = searchMinX; x < searchMaxX; x++)
        {
            for (int y = searchMinY; y < searchMaxY; y++)
            {
                var tile = new Vector2(x, y);
                checkedTileCount++;
                
                // Check if this is a fence
                if (IsFenceAt(farm, tile))
                {
                    allBarrierTiles.Add(tile);
                    // The cap counts all barrier tiles found so far, so once 20 fences are logged
                    // no perimeter tiles are logged either.
                    if (allBarrierTiles.Count <= 20) // Only log first 20 to avoid huge logs
                        this.LogInfo($"    Found fence at {tile}");
                }
            }
        }
        
        // Also add building perimeter tiles that could form a boundary
        var buildingPerimeter = GetBuildingPerimeterTiles(building, allBuildingTiles);
        var fenceTileCount = allBarrierTiles.Count;
        
        foreach (var perimeterTile in buildingPerimeter)
        {
            // Perimeter tiles that are also fences are skipped so each tile appears once in the
            // list.
            if (!allBarrierTiles.Contains(perimeterTile))
            {
                // Only add if it's adjacent to existing fences or forms part of a boundary
                if (CouldBePartOfBoundary(farm, perimeterTile, allBuildingTiles))
                {
                    allBarrierTiles.Add(perimeterTile);
                    if (allBarrierTiles.Count <= 20) // Only log first 20 to avoid huge logs
                        this.LogInfo($"    Found building perimeter at {perimeterTile}");
                }
            }
        }
        
        // Filter out isolated boundary pieces that don't connect to others
        var filteredBarrierTiles = new List<Vector2>();
        foreach (var tile in allBarrierTiles)
        {
            // Connections are counted against the unfiltered list, so dropping a tile in this pass
            // does not lower its neighbours' counts; the set is rebuilt from that list for every
            // tile.
            var connections = CountBoundaryConnections(farm, tile, allBarrierTiles.ToHashSet(), allBuildingTiles);
            // All eight neighbours are counted, so two fences touching only at corners still give
            // each other a connection.
            if (connections >= 2) // Only keep tiles that can form paths
            {
                filteredBarrierTiles.Add(tile);
            }
            else if (allBarrierTiles.Count <= 20)
            {
                this.LogInfo($"    Filtered out isolated boundary piece at {tile} (connections: {connections})");
            }
        }
        
        var removedCount = allBarrierTiles.Count - filteredBarrierTiles.Count;
        allBarrierTiles = filteredBarrierTiles;
        
        if (removedCount > 0)
        {
            this.LogInfo($"    Filtered out {removedCount} isolated boundary pieces");
        }
        
        this.LogInfo($"    Checked {checkedTileCount} tiles, found {fenceTileCount} fence pieces and {allBarrierTiles.Count - fenceTileCount} building perimeter pieces (total: {allBarrierTiles.Count})");
        
        if (allBarrierTiles.Count > 20) 
        {
            this.LogInfo($"    Additional {allBarrierTiles.Count - 20} boundary pieces found (not logged individually)");
        }
        
        if (allBarrierTiles.Count == 0) 
        {
            this.LogInfo("    No boundary pieces found in search area - cannot form loops");
            return fenceLoops; // No boundaries to work with
        }
        
        // Try to trace loops starting from each unvisited barrier tile
        var attempts = 0;
        // The order of allBarrierTiles decides which tile starts each trace: fences in
        // column-by-column scan order first, then accepted perimeter tiles.
        foreach (var startFence in allBarrierTiles)
        {
            // Tiles walked by an earlier trace, successful or not, are not used as new starting
            // points.
            if (visitedFenceGroups.Contains(startFence)) continue;
            
            attempts++;
            var isFenceTile = IsFenceAt(farm, startFence);
            this.LogInfo($"    Attempting to trace loop #{attempts} starting from {(isFenceTile ? "fence" : "building")} at {startFence}");
            
            var fenceLoop = TraceFenceLoop(farm, startFence, visitedFenceGroups, allBuildingTiles, building);
            // Four tiles is the least that can close a cycle; CalculateAreaInsideFenceLoop applies
            // the same minimum.
            if (fenceLoop != null && fenceLoop.Count >= 4) // Minimum fence loop size
            {
                fenceLoops.Add(fenceLoop);
                this.LogInfo($"    ✓ Successfully found boundary loop #{fenceLoops.Count} with {fenceLoop.Count} pieces: {string.Join(" -> ", fenceLoop.Take(Math.Min(8, fenceLoop.Count)))}...");
            }
            else
            {
                this.LogInfo($"    ✗ Failed to trace complete loop from {startFence} (got {fenceLoop?.Count ?? 0} pieces)");
            }
        }
        
        this.LogInfo($"    Final result: {fenceLoops.Count} complete fence loops found from {attempts} attempts");
        return fenceLoops;
    }
    
    /// <summary>Trace a fence loop that returns to the starting point</summary>
    private List<Vector2> TraceFenceLoop(GameLocation farm, Vector2 startTile, HashSet<Vector2> globalVisited, HashSet<Vector2> allBuildingTiles, Building building)
    {
        var loop = new List<Vector2>();
        var currentTile = startTile;
        var localVisited = new HashSet<Vector2>();
        
        this.LogInfo($"      Starting loop trace from {startTile}");
        
        // Try to follow fence boundary back to start
        while (true)
        {
            // The start tile is stored once, at index 0; a closed loop is returned without
            // repeating it at the end.
            loop.Add(currentTile);
            localVisited.Add(currentTile);
            // globalVisited marks the tile for the caller even when this trace fails, so it is
            // never used as another starting tile; steps check only localVisited, so a later trace
            // may still walk through it.
            globalVisited.Add(currentTile);
            
            if (loop.Count <= 10 || loop.Count % 10 == 0) // Log first 10 and every 10th after that
            {
                this.LogInfo($"      Step {loop.Count}: Added {currentTile} to loop");
            }
                
            // Look for next fence tile in the loop
            var nextFence = FindNextFenceInLoop(farm, currentTile, localVisited, allBuildingTiles, startTile);
            
            if (nextFence == null)
            {
                this.LogInfo($"      No next fence found from {currentTile} - incomplete loop (length: {loop.Count})");
                // Debug: Print surrounding tiles to see what's there (only for premium barns)
                if (building.buildingType.Value.Contains("PremiumBarn"))
                {
                    this.LogInfo($"      Examining what's around {currentTile}:");
                    var directions = new Vector2[] {
                        new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1),
                        new Vector2(-1, 0), new Vector2(1, 0),
                        new Vector2(-1, 1), new Vector2(0, 1), new Vector2(1, 1)
                    };
                    
                    foreach (var dir in directions)
                    {
                        var checkTile = currentTile + dir;
                        if (!IsWithinMapBounds(farm, checkTile)) 
                        {
                            this.LogInfo($"        {checkTile}: OUT OF BOUNDS");
                            continue;
                        }
                        
                        var isLocal = localVisited.Contains(checkTile);
                        var isFence = IsFenceAt(farm, checkTile);
                        var isBuilding = allBuildingTiles.Contains(checkTile);
                        
                        // Check what's actually on this tile
                        var objInfo = "";
                        if (farm.Objects.TryGetValue(checkTile, out var obj))
                        {
                            objInfo = $" Object: {obj.Name}({obj.QualifiedItemId})";
                        }
                        else
                        {
                            objInfo = " No Object";
                        }
                        
                        var terrainInfo = "";
                        if (farm.terrainFeatures.TryGetValue(checkTile, out var terrain))
                        {
                            terrainInfo = $" Terrain: {terrain.GetType().Name}";
                        }
                        
                        var tileState = isLocal ? "VISITED" : isFence ? "FENCE" : isBuilding ? "BUILDING" : "EMPTY";
                        this.LogInfo($"        {checkTile}: {tileState}{objInfo}{terrainInfo}");
                    }
                }
                return null; // No complete path found
            }
                
            // Check if we completed the loop
            if (nextFence == startTile)
            {
                this.LogInfo($"      Completed loop! Back to start tile {startTile} (final length: {loop.Count})");
                return loop; // Successfully completed loop
            }
            
            // Check if this is a fence that we've already visited
            if (localVisited.Contains(nextFence.Value))
            {
                this.LogInfo($"      Hit already visited fence {nextFence} (not start tile) - invalid loop");
                return null; // Self-intersecting path, not a valid loop
            }
            
            // The length limit is checked after each step, so a returned loop holds at most 201
            // tiles.
            currentTile = nextFence.Value;
            
            // Safety check - don't go too far
            if (loop.Count > 200)
            {
                this.LogInfo($"      Loop too long ({loop.Count} pieces) - aborting");
                return null;
            }
        }
    }
    
    /// <summary>Find the next fence tile in the boundary loop with strict orthogonal connectivity</summary>
    private Vector2? FindNextFenceInLoop(GameLocation farm, Vector2 current, HashSet<Vector2> visited, HashSet<Vector2> allBuildingTiles, Vector2 startTile)
    {
        // Eight neighbours are checked, so a trace may step diagonally between fence pieces; this
        // array order also decides ties below.
        var directions = new Vector2[] {
            new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1),
            new Vector2(-1, 0),                     new Vector2(1, 0),
            new Vector2(-1, 1), new Vector2(0, 1), new Vector2(1, 1)
        };
        
        var candidates = new List<Vector2>();
        var debugInfo = new List<string>();
        
        // Look for adjacent boundary tiles (fences or building perimeter) that form part of the loop
        foreach (var dir in directions)
        {
            var checkTile = current + dir;
            if (!IsWithinMapBounds(farm, checkTile))
            {
                debugInfo.Add($"{checkTile}=OutOfBounds");
                continue;
            }
                
            // The start tile is always in visited, since TraceFenceLoop adds it first; it is let
            // back in as a candidate only once more than two tiles have been visited, so a trace
            // cannot close on itself after one or two steps.
            if (visited.Contains(checkTile))
            {
                // Special case: allow returning to start tile to complete the loop
                if (checkTile == startTile && visited.Count > 2)
                {
                    debugInfo.Add($"{checkTile}=StartTile");
                    // Continue processing normally
                }
                else
                {
                    debugInfo.Add($"{checkTile}=Visited");
                    continue;
                }
            }
                
            // Any fence anywhere on the map and any tile of any building footprint counts here,
            // not only the filtered barrier tiles from the caller, so a trace can leave the search
            // rectangle or cross building interiors.
            var isFence = IsFenceAt(farm, checkTile);
            var isPerimeter = allBuildingTiles.Contains(checkTile);
            var isStartTile = checkTile == startTile;
            
            if (isFence || isPerimeter || isStartTile)
            {
                candidates.Add(checkTile);
                if (isStartTile)
                {
                    debugInfo.Add($"{checkTile}=StartTile");
                }
                else
                {
                    debugInfo.Add($"{checkTile}={(isFence ? "Fence" : "Building")}");
                }
            }
            else
            {
                debugInfo.Add($"{checkTile}=Empty");
            }
        }
        
        // Log candidates for debugging
        if (visited.Count <= 3) 
        {
            this.LogInfo($"        From {current}: {string.Join(", ", debugInfo)}");
            this.LogInfo("        Candidates: " + string.Join(", ", candidates));
        }
        
        // Prioritize strict orthogonal connections to ensure proper chaining
        var orthogonalCandidates = candidates.Where(c => 
            (c.X == current.X && Math.Abs(c.Y - current.Y) == 1) ||  // Vertical adjacency
            (c.Y == current.Y && Math.Abs(c.X - current.X) == 1)     // Horizontal adjacency
        ).ToList();
        
        var diagonalCandidates = candidates.Where(c => 
            Math.Abs(c.X - current.X) == 1 && Math.Abs(c.Y - current.Y) == 1  // Diagonal adjacency
        ).ToList();
        
        // Choose boundary tile with strict prioritization for orthogonal connections
        List<Vector2> prioritizedCandidates;
        
        // Consider all candidates when we have enough tiles to complete the loop
        if (visited.Count > 5 && candidates.Count > 1)
        {
            // In later stages, allow any movement to get around obstacles and reach the start
            prioritizedCandidates = candidates;
        }
        else if (orthogonalCandidates.Count > 0) 
        {
            // Early in a trace, orthogonal steps win, tried in array order: up, left, right, down.
            prioritizedCandidates = orthogonalCandidates;
        }
        else 
        {
            prioritizedCandidates = candidates;
        }
        
        // If we have multiple candidates, choose the one that's more likely to form a proper loop
        Vector2 bestCandidate;
        // Once more than five tiles are visited, the candidate nearest the start by Manhattan
        // distance wins; the start tile scores 0, so it is taken as soon as it is adjacent. Ties
        // go to the earliest direction in the array, top-left first, because OrderBy is stable.
        if (prioritizedCandidates.Count > 1 && visited.Count > 5)
        {
            // In later stages of trace, prefer moves that make progress toward start tile
            bestCandidate = prioritizedCandidates
                .OrderBy(c => Math.Abs(c.X - startTile.X) + Math.Abs(c.Y - startTile.Y)) // Manhattan distance to start
                .First();
        }
        else
        {
            bestCandidate = prioritizedCandidates.FirstOrDefault();
        }
        
        if (visited.Count <= 3) // Debug first few moves
        {
            this.LogInfo("        Chosen: " + (bestCandidate == default(Vector2) ? "None" : bestCandidate.ToString()));
        }
        
        // Tile (0,0) equals default(Vector2), so a candidate there is reported as no candidate and
        // the trace ends as incomplete.
        return bestCandidate == default(Vector2) ? null : bestCandidate;
    }

    /// <summary>Get all tiles that are part of the building structure itself</summary>
    private List<Vector2> GetBuildingPerimeterTiles(Building building, HashSet<Vector2> allBuildingTiles)
    {
        var perimeterTiles = new List<Vector2>();
        var buildingBounds = building.GetBoundingBox();
        var buildingTileX = buildingBounds.X / Game1.tileSize;
        var buildingTileY = buildingBounds.Y / Game1.tileSize;
        var buildingWidth = buildingBounds.Width / Game1.tileSize;
        var buildingHeight = buildingBounds.Height / Game1.tileSize;
        
        // Add the actual building perimeter tiles (edges of building footprint)
        // These can serve as boundaries for truffle areas alongside fences
        
        // Top and bottom edges
        for (int x = buildingTileX; x < buildingTileX + buildingWidth; x++)
        {
            perimeterTiles.Add(new Vector2(x, buildingTileY)); // Top edge
            // With a height of 1 the top and bottom rows coincide and each tile is listed twice.
            perimeterTiles.Add(new Vector2(x, buildingTileY + buildingHeight - 1)); // Bottom edge
        }
        
        // Left and right edges
        for (int y = buildingTileY + 1; y < buildingTileY + buildingHeight - 1; y++)
        {
            // The side loops skip the top and bottom rows so corners are listed once: a 7x4
            // footprint gives 14 + 4 = 18 tiles.
            perimeterTiles.Add(new Vector2(buildingTileX, y)); // Left edge
            perimeterTiles.Add(new Vector2(buildingTileX + buildingWidth - 1, y)); // Right edge
        }
        
        return perimeterTiles;
    }
    
    /// <summary>Check if a tile could be part of a valid boundary (fence or building)</summary>
    private bool CouldBePartOfBoundary(GameLocation farm, Vector2 tile, HashSet<Vector2> allBuildingTiles)
    {
        // Check if this tile is adjacent to fences or could form part of a boundary
        var directions = new Vector2[] {
            new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1),
            new Vector2(-1, 0),  new Vector2(1, 0),
            new Vector2(-1, 1),  new Vector2(0, 1),  new Vector2(1, 1)
        };
        
        foreach (var dir in directions)
        {
            var checkTile = tile + dir;
            if (!IsWithinMapBounds(farm, checkTile)) continue;
            
            // If there's a fence here, this tile could be part of a boundary
            if (!allBuildingTiles.Contains(checkTile))
            {
                // When allBuildingTiles holds this building's footprint, the perimeter tile itself
                // is a neighbour of checkTile, so HasPotentialBoundaryConnection is true for any
                // in-bounds neighbour outside every footprint.
                if (IsFenceAt(farm, checkTile) || HasPotentialBoundaryConnection(farm, checkTile, allBuildingTiles))
                {
                    return true;
                }
            }
        }
        
        return false;
    }
    
    /// <summary>Check if placing a fence at this tile could help form a loop</summary>
    private bool HasPotentialBoundaryConnection(GameLocation farm, Vector2 tile, HashSet<Vector2> allBuildingTiles)
    {
        // Check for fences or building edges in adjacent positions
        var directions = new Vector2[] {
            new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1),
            new Vector2(-1, 0),  new Vector2(1, 0),
            new Vector2(-1, 1),  new Vector2(0, 1),  new Vector2(1, 1)
        };
        
        foreach (var dir in directions)
        {
            var checkTile = tile + dir;
            if (!IsWithinMapBounds(farm, checkTile)) continue;
            
            if (IsFenceAt(farm, checkTile) || allBuildingTiles.Contains(checkTile))
            {
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>Count how many boundary tiles this tile connects to</summary>
    private int CountBoundaryConnections(GameLocation farm, Vector2 tile, HashSet<Vector2> allBoundaryTiles, HashSet<Vector2> allBuildingTiles)
    {
        var directions = new Vector2[] {
            new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1),
            new Vector2(-1, 0),  new Vector2(1, 0),
            new Vector2(-1, 1),  new Vector2(0, 1),  new Vector2(1, 1)
        };
        
        int connections = 0;
        foreach (var dir in directions)
        {
            var checkTile = tile + dir;
            if (!IsWithinMapBounds(farm, checkTile)) continue;
            
            // Count connections to actual fences or building perimeter
            if (IsFenceAt(farm, checkTile) || allBuildingTiles.Contains(checkTile) || 
                allBoundaryTiles.Contains(checkTile))
            {
                // A neighbour counts once however many of the three tests it meets, so the result
                // is 0 to 8.
                connections++;
            }
        }
        
        return connections;
    }
    
    /// <summary>Check if a fence loop area is too similar to already found areas</summary>
    private bool IsDuplicateArea(HashSet<Vector2> newArea, List<HashSet<Vector2>> existingAreas)
    {
        foreach (var existingArea in existingAreas)
        {
            // Calculate how much the areas overlap
            var intersection = newArea.Intersect(existingArea).Count();
            var union = newArea.Union(existingArea).Count();
            // Overlap is intersection over union: areas of 100 and 90 tiles sharing 90 give 90 /
            // 100 = 0.9, a duplicate. Union is nonzero whenever newArea is nonempty, which the
            // caller ensures.
            var overlapRatio = (double)intersection / union;
            
            // If areas overlap by more than 80%, consider it a duplicate
            if (overlapRatio > 0.8)
            {
                return true;
            }
            
            // Also check if one area is completely contained within another
            if (intersection == newArea.Count || intersection == existingArea.Count)
            {
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>Calculate the area inside a complete fence loop</summary>
    private HashSet<Vector2> CalculateAreaInsideFenceLoop(GameLocation farm, List<Vector2> fenceLoop, HashSet<Vector2> allBuildingTiles)
    {
        if (fenceLoop.Count < 4) return null; // Need at least 4 points for a loop
        
        // Find a seed point inside the fence
        var minX = (int)fenceLoop.Min(f => f.X);
        var maxX = (int)fenceLoop.Max(f => f.X);  
        var minY = (int)fenceLoop.Min(f => f.Y);
        var maxY = (int)fenceLoop.Max(f => f.Y);
        
        // Try to find points inside the loop by checking systematic locations
        var enclosedArea = new HashSet<Vector2>();
        // Only tiles strictly inside the loop's bounding box are tried as seeds; loop tiles and
        // building tiles are never seeds.
        var fenceSet = fenceLoop.ToHashSet();
        
        // Systematically check each point in the bounding box
        for (int x = minX + 1; x < maxX; x++)
        {
            for (int y = minY + 1; y < maxY; y++)
            {
                // Tiles from a rejected fill are not remembered, so every remaining seed in the
                // same open region starts its own fill of up to 500 tiles.
                var testPoint = new Vector2(x, y);
                
                // Skip if this is part of the fence or building
                if (fenceSet.Contains(testPoint) || enclosedArea.Contains(testPoint)) continue;
                if (allBuildingTiles.Contains(testPoint)) continue;
                
                // Flood fill from this point to see if it's enclosed by the fence
                var floodFilled = FloodFillInsideFence(farm, testPoint, fenceSet, allBuildingTiles);
                // A fill is kept whenever it stays under 500 tiles, whether or not it lies inside
                // the loop; a region closed off by the map edge, loop tiles or building tiles also
                // counts.
                if (floodFilled != null)
                {
                    foreach (var tile in floodFilled)
                    {
                        enclosedArea.Add(tile);
                    }
                }
            }
        }
        
        // Returns null rather than an empty set when nothing was enclosed; callers check for both.
        return enclosedArea.Count > 0 ? enclosedArea : null;
    }
    
    /// <summary>Flood fill inside a fence loop to determine if it's enclosed</summary>
    private HashSet<Vector2> FloodFillInsideFence(GameLocation farm, Vector2 startTile, HashSet<Vector2> fenceLoop, HashSet<Vector2> allBuildingTiles)
    {
        var filled = new HashSet<Vector2>();
        var queue = new Queue<Vector2>();
        // The start tile is filled without a barrier check; the caller skips loop and building
        // tiles before calling.
        queue.Enqueue(startTile);
        
        // The loop stops once 500 tiles are filled, so a returned set holds at most 499 tiles, and
        // an open region costs about 500 steps before it is rejected.
        while (queue.Count > 0 && filled.Count < 500) // Prevent too large areas
        {
            var current = queue.Dequeue();
            if (filled.Contains(current)) continue;
            
            filled.Add(current);
            
            // Check four directions (no diagonals) to stay inside the fence
            var directions = new Vector2[] {
                new Vector2(-1, 0), new Vector2(1, 0), new Vector2(0, -1), new Vector2(0, 1)
            };
            
            // Four-way steps mean two fence tiles that touch only at a corner still block the
            // fill, matching the diagonal steps the tracer allows.
            foreach (var dir in directions)
            {
                // Only tiles of this loop and building footprints stop the fill; other fences on
                // the farm do not.
                var nextTile = current + dir;
                
                // Skip tiles outside the map
                if (!IsWithinMapBounds(farm, nextTile)) continue;
                
                // Skip if already filled
                if (filled.Contains(nextTile)) continue;
                
                // Stop at fence boundary or building
                if (fenceLoop.Contains(nextTile) || allBuildingTiles.Contains(nextTile))
                {
                    continue;
                }
                
                queue.Enqueue(nextTile);
            }
        }
        
        return filled.Count < 500 ? filled : null; // Return null if too large (probably not enclosed)
    }
    
    /// <summary>Check if a tile is within map bounds</summary>
    private bool IsWithinMapBounds(GameLocation farm, Vector2 tile)
    {
        // Bounds come from the first map layer, measured in tiles.
        return tile.X >= 0 && tile.Y >= 0 && tile.X < farm.map.Layers[0].LayerWidth && tile.Y < farm.map.Layers[0].LayerHeight;
    }

    /// <summary>Find enclosed area starting from door tile (placeholder implementation)</summary>
    private HashSet<Vector2> FindEnclosedAreaFromDoor(GameLocation farm, Vector2 startTile, HashSet<Vector2> allBuildingTiles)
    {
        // This is a placeholder - the main functionality is in FindEnclosedAreasAroundBuilding
        return new HashSet<Vector2>();
    }

    /// <summary>Collect truffles in the specified area</summary>
    private void CollectTrufflesInArea(GameLocation farm, HashSet<Vector2> area, List<AutoGrabberInfo> autoGrabbers, Building building)
    {
        // Botanist is checked on the building's owner, not on the player who receives the
        // experience.
        var owner = Game1.GetPlayer(building.owner.Value);
        bool hasBotanist = owner?.professions.Contains(StardewValley.Farmer.botanist) == true;
        
        foreach (var tile in area)
        {
            if (farm.Objects.TryGetValue(tile, out var obj))
            {
                // Only truffles (item ID 430)
                if (obj.QualifiedItemId != "(O)430")
                    continue;
            }
            else
            {
                continue;
            }
            
            // Apply the Botanist bonus: truffles below iridium quality become iridium
            if (hasBotanist && obj.Quality < StardewValley.Object.bestQuality)
            {
                // The quality is raised before any grabber accepts the truffle, so a truffle that
                // stays on the ground keeps the raised quality.
                obj.Quality = StardewValley.Object.bestQuality;
            }
            
            // Auto-grabbers ARE the storage locations - items are stored directly in them
            var autoGrabber = autoGrabbers
                .Where(g => Config != null && g.IsInRange(tile, -1, "Walk"))
                .OrderBy(g => Vector2.Distance(g.Position, tile))
                .FirstOrDefault();
                
            // The tile is cleared only after TryAddItem succeeds, so with no grabber in range, or
            // one that refuses the item, the truffle stays in place. Of the grabbers passing
            // IsInRange, the nearest by straight-line distance is used; with Config null none
            // qualify.
            if (autoGrabber != null && autoGrabber.TryAddItem(obj))
            {
                farm.Objects.Remove(tile);
                
                if (Config?.GainExperience == true)
                {
                    // Game1.player here is the main player, since truffle collection runs only for
                    // the host; each truffle gives 7 foraging points.
                    Game1.player.gainExperience(StardewValley.Farmer.foragingSkill, 7);
                }
                
                if (Config?.ReportYield == true)
                {
                    this.LogInfo($"Collected truffle at {tile} near {building.buildingType.Value}");
                }
            }
        }
    }
    
    /// <summary>Check if a tile is valid for placing truffles</summary>
    private bool IsValidFarmTile(GameLocation farm, Vector2 tile)
    {
        // Check if tile is within map bounds
        if (tile.X < 0 || tile.Y < 0 || tile.X >= farm.map.Layers[0].LayerWidth || tile.Y >= farm.map.Layers[0].LayerHeight)
        {
            this.LogInfo($"    Tile {tile} is out of bounds (map size: {farm.map.Layers[0].LayerWidth}x{farm.map.Layers[0].LayerHeight})");
            return false;
        }
            
        // Check if tile is blocked (simplified collision check)
        var blockedPosition = farm.isCollidingPosition(new Rectangle((int)tile.X * Game1.tileSize, (int)tile.Y * Game1.tileSize, Game1.tileSize, Game1.tileSize), 
                                                      Game1.viewport, false, 0, false, null, false, false, false, false);
        
        // Check if tile is blocked for player pathfinding (but allow animal pathfinding)
        var blockedForPlayer = farm.isCollidingPosition(new Rectangle((int)tile.X * Game1.tileSize, (int)tile.Y * Game1.tileSize, Game1.tileSize, Game1.tileSize), 
                                                      Game1.viewport, true, 0, false, Game1.player, false, false, false, false);
            
        // Only completely reject tiles that are blocked for both animals and players (hard obstacles)
        if (blockedPosition && blockedForPlayer)
        {
            // Check what's on the tile
            var tileInfo = "";
            // A tile is rejected only when both the general and the player collision checks report
            // it blocked; the rest of this block only builds the log line.
            if (farm.Objects.TryGetValue(tile, out var obj))
            {
                tileInfo += $" Object: {obj.Name} (ID: {obj.QualifiedItemId})";
            }
            if (farm.terrainFeatures.TryGetValue(tile, out var terrain))
            {
                tileInfo += $" Terrain: {terrain.GetType().Name}";
            }
            if (farm.largeTerrainFeatures?.Any(ltf => ltf.getBoundingBox().Contains((int)tile.X * Game1.tileSize, (int)tile.Y * Game1.tileSize)) == true)
            {
                tileInfo += " LargeTerrainFeature";
            }
            if (farm.buildings?.Any(b => b.GetBoundingBox().Contains((int)tile.X * Game1.tileSize, (int)tile.Y * Game1.tileSize)) == true)
            {
                tileInfo += " Building";
            }
            
            // Check map properties for more details
            var map = farm.map;
            if (map != null && tile.X >= 0 && tile.Y >= 0 && tile.X < map.Layers[0].LayerWidth && tile.Y < map.Layers[0].LayerHeight)
            {
                var buildingsLayer = map.GetLayer("Buildings");
                if (buildingsLayer?.Tiles[(int)tile.X, (int)tile.Y] != null)
                {
                    tileInfo += " MapBuildings";
                }
                
                var backLayer = map.GetLayer("Back");
                var backTile = backLayer?.Tiles[(int)tile.X, (int)tile.Y];
                if (backTile?.Properties.ContainsKey("Passable") == true && backTile.Properties["Passable"] == "F")
                {
                    tileInfo += " MapPassable=False";
                }
            }
            
            this.LogInfo($"    Tile {tile} is blocked by terrain or objects:{tileInfo}");
            this.LogInfo($"    Collision details - Strict: {blockedPosition}, Character: {blockedForPlayer}");
            return false;
        }
        
        // If tile has character-only collision, it's likely soft terrain (paths, stepping stones, coops)
        // Allow truffle search on these surfaces
        if (blockedPosition && !blockedForPlayer)
        {
            // Tiles blocked only by the first check are allowed here; tiles blocked only for the
            // player fall through to the final return and are allowed too.
            this.LogInfo($"    Tile {tile} has soft collision (paths/floors) but allowing for truffle search");
            return true;
        }
            
        return true;
    }

    /// <summary>Check if a tile is a barrier (building or fence)</summary>
    private bool IsBarrier(GameLocation farm, Vector2 tile, HashSet<Vector2> allBuildingTiles)
    {
        // Check if it's any building tile
        if (allBuildingTiles.Contains(tile))
        {
            return true;
        }
        
        // Check if there's a fence at this tile
        var hasFence = IsFenceAt(farm, tile);
        return hasFence;
    }
    
    /// <summary>Check if there's a fence object at the given tile</summary>
    private bool IsFenceAt(GameLocation farm, Vector2 tile)
    {
        if (!farm.Objects.TryGetValue(tile, out var obj))
            return false;
            
        // Check for different types of fences
        if (obj is Fence)
            return true;
            
        // Check by item ID for fence types
        string[] fenceIds = { "322", "323", "324", "298", "325" }; // Wood, Stone, Iron, Gold, Hardwood
        // ItemId is compared bare and QualifiedItemId with the (O) prefix; either match counts,
        // after the Fence type check above.
        return fenceIds.Contains(obj.ItemId) || fenceIds.Any(id => obj.QualifiedItemId == $"(O){id}");
    }

    private void SetupGenericModConfigMenu()
    {
        // Get Generic Mod Config Menu's API (if it's installed)
        var configMenu = this.Helper.ModRegistry.GetApi<IGenericModConfigMenuApi>("spacechase0.GenericModConfigMenu");
        // Without the menu mod or a loaded config, no options are registered.
        if (configMenu is null || Config is null)
            return;

        // Reset to default
        configMenu.Register(
            mod: this.ModManifest,
            reset: () => this.CollectionManager = new CollectionManager(this, this.Config = new ModConfig()),
            save: () => this.Helper.WriteConfig(this.Config)
        );

        // Indoor Crops Section
        configMenu.AddSectionTitle(
            mod: this.ModManifest,
            text: () => "Indoor Crop Harvesting"
        );

        // The getters and setters read this.Config when called, so after a reset they work on the
        // new object; the reset also rebuilds CollectionManager because it was constructed with
        // the old config.
        configMenu.AddBoolOption(
            mod: this.ModManifest,
            name: () => "Harvest Crops",
            tooltip: () => "Enable harvesting crops in indoor locations",
            getValue: () => Config.HarvestCrops,
            setValue: value => Config.HarvestCrops = value
        );

        configMenu.AddBoolOption(
            mod: this.ModManifest,
            name: () => "Harvest Flowers",
            tooltip: () => "Include flowers when harvesting crops",
            getValue: () => Config.HarvestFlowers,
            setValue: value => Config.HarvestFlowers = value
        );

        configMenu.AddBoolOption(
            mod: this.ModManifest,
            name: () => "Harvest Indoor Pots",
            tooltip: () => "Harvest crops from garden pots",
            getValue: () => Config.HarvestIndoorPots,
            setValue: value => Config.HarvestIndoorPots = value
        );

        // The minimum is -1 because the tooltip defines -1 as unlimited range.
        configMenu.AddNumberOption(
            mod: this.ModManifest,
            name: () => "Harvest Range",
            tooltip: () => "Range for crop harvesting (-1 for unlimited)",
            getValue: () => Config.HarvestRange,
            setValue: value => Config.HarvestRange = value,
            min: -1,
            max: 20
        );

        configMenu.AddTextOption(
            mod: this.ModManifest,
            name: () => "Range Mode",
            tooltip: () => "Shape of harvest range",
            getValue: () => Config.HarvestRangeMode,
            setValue: value => Config.HarvestRangeMode = value,
            allowedValues: ModConfig.HarvestRangeModes
        );

        // Indoor Trees & Plants Section
        configMenu.AddSectionTitle(
            mod: this.ModManifest,
            text: () => "Indoor Trees & Plants"
        );

        configMenu.AddBoolOption(
            mod: this.ModManifest,
            name: () => "Harvest Fruit Trees",
            tooltip: () => "Harvest fruit from trees inside buildings",
            getValue: () => Config.HarvestFruitTrees,
            setValue: value => Config.HarvestFruitTrees = value
        );

        configMenu.AddBoolOption(
            mod: this.ModManifest,
            name: () => "Shake Seed Trees",
            tooltip: () => "Shake seed trees for seeds",
            getValue: () => Config.ShakeSeedTrees,
            setValue: value => Config.ShakeSeedTrees = value
        );

        // Building-Specific Collection Section
        configMenu.AddSectionTitle(
            mod: this.ModManifest,
            text: () => "Building-Specific Collection"
        );

        configMenu.AddBoolOption(
            mod: this.ModManifest,
            name: () => "Collect Slime Balls",
            tooltip: () => "Collect slime balls in Slime Hutches",
            getValue: () => Config.CollectSlimeBalls,
            setValue: value => Config.CollectSlimeBalls = value
        );

        configMenu.AddBoolOption(
            mod: this.ModManifest,
            name: () => "Collect Mushroom Boxes",
            tooltip: () => "Collect from mushroom boxes",
            getValue: () => Config.CollectMushroomBoxes,
            setValue: value => Config.CollectMushroomBoxes = value
        );

        configMenu.AddBoolOption(
            mod: this.ModManifest,
            name: () => "Collect Tapper Products",
            tooltip: () => "Collect products from tappers on indoor trees",
            getValue: () => Config.CollectTapperProducts,
            setValue: value => Config.CollectTapperProducts = value
        );
        
        configMenu.AddBoolOption(
            mod: this.ModManifest,
            name: () => "Collect Animal Products",
            tooltip: () => "Collect eggs, milk, and other animal products in barns/coops",
            getValue: () => Config.CollectAnimalProducts,
            setValue: value => Config.CollectAnimalProducts = value
        );
        
        configMenu.AddBoolOption(
            mod: this.ModManifest,
            name: () => "Collect Truffles",
            tooltip: () => "Collect truffles in fenced areas around barns/coops (runs once daily at 6am)",
            getValue: () => Config.CollectTruffles,
            setValue: value => Config.CollectTruffles = value
        );

        // Additional Options
        configMenu.AddSectionTitle(
            mod: this.ModManifest,
            text: () => "General Options"
        );

        configMenu.AddBoolOption(
            mod: this.ModManifest,
            name: () => "Gain Experience",
            tooltip: () => "Gain farming/foraging experience from auto-collection",
            getValue: () => Config.GainExperience,
            setValue: value => Config.GainExperience = value
        );

        configMenu.AddBoolOption(
            mod: this.ModManifest,
            name: () => "Report Yield",
            tooltip: () => "Log collection results to console",
            getValue: () => Config.ReportYield,
            setValue: value => Config.ReportYield = value
        );
    }
    
    /// <summary>Get all farm locations (main farm + farm buildings like Four Corners)</summary>
    private List<Farm> GetAllFarmLocations()
    {
        var farmLocations = new List<Farm>();
        
        // Get main farm
        var mainFarm = Game1.getFarm();
        if (mainFarm != null)
        {
            // The main farm always comes first; the reference check below keeps it from being
            // added twice.
            farmLocations.Add(mainFarm);
        }
        
        // Find all other farm locations (Four Corners, etc.)
        foreach (var location in Game1.locations)
        {
            if (location is Farm farm && farm != mainFarm)
            {
                farmLocations.Add(farm);
            }
        }
        
        return farmLocations;
    }
    
    public void LogDebug(string message)
    {
        this.Monitor.Log(message, LogLevel.Debug);
    }
    
    public void LogInfo(string message)
    {
        this.Monitor.Log(message, LogLevel.Info);
    }
}
