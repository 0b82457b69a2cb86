/*
 * Holds the settings the collectors read: an on/off switch for each kind of item, whether
 * experience is granted, whether yields are reported, and a harvest range with its mode. Each
 * property starts with the default shown here.
 */
using System;

namespace VelviTia
{
    public class ModConfig
    {
        public bool HarvestCrops { get; set; } = true;
        public bool HarvestFlowers { get; set; } = false;
        public bool HarvestIndoorPots { get; set; } = true;
        /// <summary>
        /// The default of -1 is the same range value that the collectors pass straight to
        /// IsInRange.
        /// </summary>
        public int HarvestRange { get; set; } = -1;
        public string HarvestRangeMode { get; set; } = "Walk"; // "Walk" or "Square"
        
        // Range mode options
        public static string[] HarvestRangeModes => new[] { "Walk", "Square" };
        public bool HarvestFruitTrees { get; set; } = true;
        public bool ShakeSeedTrees { get; set; } = false;
        public bool CollectSlimeBalls { get; set; } = true;
        public bool CollectMushroomBoxes { get; set; } = true;
        public bool CollectTapperProducts { get; set; } = true;
        public bool CollectAnimalProducts { get; set; } = true;
        public bool CollectTruffles { get; set; } = true;
        public bool GainExperience { get; set; } = true;
        public bool ReportYield { get; set; } = true;
    }
}
