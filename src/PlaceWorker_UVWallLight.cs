/*
 * Previews and validates placement of the wall light. The ghost outlines the same area a placed
 * light shows when selected: cells within Statics.displayRad of the cell in front, reached through
 * up to 13 passable regions without doors. Placement needs an impassable cell for the light itself
 * and an in-bounds, passable cell in front of it for the glower.
 */
using RimWorld;
using UnityEngine;
using Verse;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObbeLio
{
    public class PlaceWorker_UVWallLight : PlaceWorker
    {
        public override void DrawGhost(ThingDef def, IntVec3 center, Rot4 rot, Color ghostCol, Thing thing = null)
        {
            base.DrawGhost(def, center, rot, ghostCol, null);
            bool outOfBounds = false;
            Map map = Find.CurrentMap;
            IntVec3 lightPos = center + IntVec3.North.RotatedBy(rot);
            if (!lightPos.InBounds(map))
            {
                outOfBounds = true;
            }
            List<IntVec3> litCells = new List<IntVec3>();

            if (!outOfBounds)
            {
                Region region = lightPos.GetRegion(map, RegionType.Set_Passable);
                if (region is not null)
                {
                    // Returning false from the per-region action keeps the search going until it
                    // hits the 13-region limit or runs out of door-free neighbors.
                    RegionTraverser.BreadthFirstTraverse(region, (Region from, Region r) => r.door == null, delegate (Region r)
                    {
                        foreach (IntVec3 item in r.Cells)
                        {
                            if (item.InHorDistOf(lightPos, Statics.displayRad))
                            {
                                if (!litCells.Contains(item))
                                {
                                    litCells.Add(item);
                                }
                            }
                        }
                        return false;
                    }, 13, RegionType.Set_Passable);
                }
            }
            // Nothing is drawn when the front cell is off the map or lies in no passable region.
            if (litCells.Count > 0)
            {
                GenDraw.DrawFieldEdges(litCells);
            }
        }
        public override AcceptanceReport AllowsPlacing(BuildableDef checkingDef, IntVec3 loc, Rot4 rot, Map map, Thing thingToIgnore = null, Thing thing = null)
        {
            // The cell the rotation points to, where the glower will spawn.
            IntVec3 glowPos = loc + rot.FacingCell;
            bool noWall = false;
            bool glowFree = true;
            if (!loc.Impassable(map))
            {
                noWall = true;
            }
            if (!glowPos.InBounds(map) || glowPos.Impassable(map))
            {
                glowFree = false;
            }
            // Both failures together give one combined warning; a returned string becomes a
            // rejecting AcceptanceReport carrying that text, while true accepts.
            if (noWall || !glowFree)
            {
                if (noWall && !glowFree)
                {
                    return "ObbeLio_WarningBoth".Translate();
                }
                else if (noWall)
                {
                    return "ObbeLio_WarningNeedWall".Translate();
                }
                else
                {
                    return "ObbeLio_WarningBlocked".Translate();
                }
            }
            return true;
        }
    }

    public static class Statics
    {
        /// <summary>
        /// Cached setting values that SettingsChanged compares against to detect edits; the
        /// defaults match the setting handles' defaults.
        /// </summary>
        public static int lastRad = 5;
        public static int lastPow = 600;
        public static int lastCost = 10;
        public static bool lastDisableRest = false;
        public static bool lastWhiteMode = false;
        /// <summary>
        /// Lit-area distance in cells for the preview and selection outline; RadiusMath overwrites
        /// it from the radius setting.
        /// </summary>
        public static float displayRad = 3.6056f;
    }
}
