/*
 * Registers the mod's HugsLib settings and writes them into the light's defs. Once defs load,
 * DefsLoaded creates the five handles, caches their values in Statics, sets the preview radius and
 * calls ChangeDefs. Later edits reach SettingsChanged, which acts only when a value differs from
 * the cache. It then clamps the radius to 2–10, refreshes the cache and preview radius, and
 * rewrites the defs. ChangeDefs edits the shared ThingDefs in place rather than per building.
 */
using RimWorld;
using Verse;
using UnityEngine;
using HugsLib;
using HugsLib.Settings;
using static HugsLib.ModBase;
using static HugsLib.Settings.SettingHandle;

namespace ObbeLio
{
    public class ObbeLio : ModBase
    {
        public override string ModIdentifier
        {
            get { return "ObbeLio"; }
        }
        public static SettingHandle<int> glowRad;
        public static SettingHandle<int> powerCost;
        public static SettingHandle<int> steelCost;
        public static SettingHandle<bool> disableResting;
        public static SettingHandle<bool> whiteMode;


        public override void DefsLoaded()
        {
            Settings.EntryName = "ObbeLio".Translate();

            // The first argument is the saved setting key and the last is the default, matching
            // the initial values in Statics.
            glowRad = Settings.GetHandle("glowRadius", "ObbeLio_LightRadName".Translate(),
                "ObbeLio_LightRadDesc".Translate(), 5 );
            steelCost = Settings.GetHandle("steelCost", "ObbeLio_SteelCostName".Translate(),
                "ObbeLio_SteelCostDesc".Translate(), 10);
            powerCost = Settings.GetHandle("powerCost", "ObbeLio_PowerCostName".Translate(),
                "ObbeLio_PowerCostDesc".Translate(), 600);
            disableResting = Settings.GetHandle("disableResting", "ObbeLio_DisableRestName".Translate(),
                "ObbeLio_DisableRestDesc".Translate(), false);
            whiteMode = Settings.GetHandle("whiteMode", "ObbeLio_WhiteModeName".Translate(),
                "ObbeLio_WhiteModeDesc".Translate(), false);
            Statics.lastRad = glowRad.Value;
            Statics.lastPow = powerCost.Value;
            Statics.lastCost = steelCost.Value;
            Statics.lastDisableRest = disableResting.Value;
            Statics.lastWhiteMode = whiteMode.Value;
            RadiusMath();
            ChangeDefs();
        }

        public void ChangeDefs()
        {
            ThingDef lightDef = ThingDef.Named("Lighting_ObbeLio");
            ThingDef glowerDef = ThingDef.Named("Lighting_ObbeLio_Glower");

            // Change the consumption
            lightDef.GetCompProperties<CompProperties_Power>().basePowerConsumption = powerCost;
            // Change light radius
            glowerDef.GetCompProperties<CompProperties_Glower>().overlightRadius = glowRad.Value;
            // Glow radius is twice the overlight radius; e.g. a setting of 5 gives overlight 5 and
            // glow 10.
            glowerDef.GetCompProperties<CompProperties_Glower>().glowRadius = glowRad.Value * 2;

            // Change steel cost
            lightDef.costList[0].count = steelCost;
            
            // White mode changes light color.
            if (whiteMode)
            {
                glowerDef.GetCompProperties<CompProperties_Glower>().glowColor = new ColorInt(266, 266, 266, 0);
            }
            else
            {
                glowerDef.GetCompProperties<CompProperties_Glower>().glowColor = new ColorInt(266, 0, 555, 0);
            }
            
            // Disable sleeping
            if (disableResting)
            {
                // Start 0 and end 1 cover the whole day, so the schedule never turns the light
                // off; otherwise it runs between 0.25 and 0.8 of the day.
                lightDef.GetCompProperties<CompProperties_Schedule>().startTime = 0f;
                lightDef.GetCompProperties<CompProperties_Schedule>().endTime = 1f;
            }
            else
            {
                lightDef.GetCompProperties<CompProperties_Schedule>().startTime = 0.25f;
                lightDef.GetCompProperties<CompProperties_Schedule>().endTime = 0.8f;
            }
        }

        public override void SettingsChanged()
        {
            base.SettingsChanged();
            // SettingHandle converts implicitly to its value, so disableResting compares as a bool
            // here just like the others.
            if ((glowRad.Value != Statics.lastRad) || (powerCost.Value != Statics.lastPow) || (steelCost.Value != Statics.lastCost) || (disableResting != Statics.lastDisableRest) || (whiteMode.Value != Statics.lastWhiteMode))
            {
                // Clamping happens after the change check; e.g. entering 12 stores 10, caches 10
                // and shows the warning.
                if (glowRad.Value < 2)
                {
                    glowRad.Value = 2;
                    Messages.Message("ObbeLio_RadiusInvalidRange".Translate(), MessageTypeDefOf.NegativeEvent);
                }
                else if (glowRad.Value > 10)
                {
                    glowRad.Value = 10;
                    Messages.Message("ObbeLio_RadiusInvalidRange".Translate(), MessageTypeDefOf.NegativeEvent);
                }

                Statics.lastRad = glowRad.Value;
                Statics.lastPow = powerCost.Value;
                Statics.lastCost = steelCost.Value;
                Statics.lastDisableRest = disableResting.Value;
                Statics.lastWhiteMode = whiteMode.Value;
                RadiusMath();
                // The reload warning appears only during a running game, not from the main menu.
                if (GenScene.InPlayScene)
                {
                    Messages.Message("ObbeLio_AlertReload".Translate(), MessageTypeDefOf.NegativeEvent);
                }
                ChangeDefs();
            }
        }

        /// <summary>
        /// Maps each whole radius from 2 to 10 to a preview distance; e.g. 5 gives 3.8. Any other
        /// value leaves displayRad unchanged.
        /// </summary>
        private void RadiusMath()
        {
            if (glowRad == 2) Statics.displayRad = 0.5f;
            if (glowRad == 3) Statics.displayRad = 1.5f;
            if (glowRad == 4) Statics.displayRad = 2.9f;
            if (glowRad == 5) Statics.displayRad = 3.8f;
            if (glowRad == 6) Statics.displayRad = 4.5f;
            if (glowRad == 7) Statics.displayRad = 5.7f;
            if (glowRad == 8) Statics.displayRad = 6.7f;
            if (glowRad == 9) Statics.displayRad = 7.6f;
            if (glowRad == 10) Statics.displayRad = 8.5f;
        }
    }
}
