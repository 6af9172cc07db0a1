/*
 * Binds the plug-in's settings in the Marks and Shop sections, then installs the ChargeBar patches
 * under a Harmony instance named by the guid, but only when Game.Init reports success. The
 * settings are kept in static fields so that patch code can read them at any frame without a
 * reference to the plug-in. ColorOf turns the NewColor setting into the overlay's colour.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace TruckEnergyInShop
{
    // The colours the overlay of crystals bought since the extraction can take.
    public enum NewCrystalColor { Green, Cyan, Blue, White }

    // The start: BepInEx creates this component, which binds the settings,
    // finds the game's members and installs the patches.

    [BepInPlugin(Guid, "TruckEnergyInShop", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Serves as the plug-in id, which also names its config file, and as the Harmony id, so
        /// both keys change together.
        /// </summary>
        internal const string Guid = "TruckEnergyInShop";

        internal static ManualLogSource Log;
        internal static ConfigEntry<MarkStyle> Style;
        /// <summary>
        /// Percentages where 100 means the normal size.
        /// </summary>
        internal static ConfigEntry<int> Size, TextSize;
        internal static ConfigEntry<bool> ShowCount, ShowOutside;
        internal static ConfigEntry<NewCrystalColor> NewColor;

        private void Awake()
        {
            Log = Logger;
            Style = Config.Bind("Marks", "Style", MarkStyle.Both, "Crystal limit marks: Lines, Arrows or Both.");
            Size = Config.Bind("Marks", "Size", 100, "Size of the marks in percent (50 to 200).");
            TextSize = Config.Bind("Marks", "TextSize", 100, "Size of the crystal count in percent (50 to 200).");
            ShowCount = Config.Bind("Marks", "ShowCount", true, "Show the crystal count above the bar.");
            ShowOutside = Config.Bind("Marks", "ShowOutside", true, "Show the marks and the count outside the shop too.");
            NewColor = Config.Bind("Shop", "NewColor", NewCrystalColor.Green, "Colour of the energy bought since the shop's extraction (as non-host).");
            // The settings are bound first, so they exist before any patched method runs. If Init
            // fails, nothing is patched and the game runs as it is.
            if (Game.Init()) ChargeBar.Install(new Harmony(Guid));
        }

        /// <summary>
        /// The default branch covers Green and any value outside the enum, such as an int cast to
        /// the enum type, so every input gives a colour.
        /// </summary>
        internal static Color ColorOf(NewCrystalColor color)
        {
            switch (color)
            {
                case NewCrystalColor.Cyan: return new Color(0f, 0.9f, 1f);
                case NewCrystalColor.Blue: return new Color(0.2f, 0.4f, 1f);
                case NewCrystalColor.White: return Color.white;
                default: return new Color(0.2f, 1f, 0.2f);
            }
        }
    }
}
