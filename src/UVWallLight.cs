/*
 * Keeps a wall-mounted light in step with a separate glower thing in the cell the light faces. On
 * spawn it caches its comps and the facing cell, then spawns or re-links the glower. It also
 * registers a 30-tick poll and a repeating 250-tick schedule recalculation with HugsLib. The poll
 * copies the power state onto the glower's flick switch, and it removes the light when its wall
 * cell turns passable or its facing cell turns impassable. Because the glower reference and
 * powered flag are saved, a loaded light re-links its existing glower instead of spawning another.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using UnityEngine;
using System;
using HugsLib;
using static HugsLib.ModBase;
using static HugsLib.Settings.SettingHandle;


namespace ObbeLio
{
    public class UVWallLight : Building
    {
        /// <summary>
        /// Filled in SpawnSetup; TickStuff reads it on every poll.
        /// </summary>
        public CompPowerTrader compPower;
        public CompFlickable compFlick;
        public CompSchedule compSched;
        /// <summary>
        /// Saved by reference in ExposeData; null means no glower is spawned, and SpawnSetup then
        /// makes one.
        /// </summary>
        Thing glower = null;
        private UVWallLightGlower wallLightGlower = null;
        private Thing onMote = null;
        public Map placedMap = null;
        private IntVec3 pos;
        /// <summary>
        /// Cell in front of the light, where the glower stands and from which the lit area is
        /// measured.
        /// </summary>
        private IntVec3 glowPos;
        /// <summary>
        /// Last power state pushed to the glower; saving it means a reload neither re-toggles the
        /// glower nor loses the powered graphic.
        /// </summary>
        private bool powered = false;
        public string defStr = "Lighting_ObbeLio_Glower";
        public string moteStr = "Lighting_ObbeLio_On";
        /// <summary>
        /// Looked up once per instance at construction; its graphic data supplies the powered look.
        /// </summary>
        public ThingDef onDef = ThingDef.Named("Lighting_ObbeLio_On");
        private Graphic onGraphic;


        public override Graphic Graphic
        {
            get
            {
                if (!powered)
                {
                    return base.DefaultGraphic;
                }
                else
                {
                    // Rebuilt on each Graphic read while powered, from the on def's class,
                    // texture, shader and size, tinted with this building's colors.
                    onGraphic = GraphicDatabase.Get(onDef.graphicData.graphicClass, onDef.graphicData.texPath, onDef.graphicData.shaderType.Shader, onDef.graphicData.drawSize, this.DrawColor, this.DrawColorTwo);
                    return onGraphic;
                }
            }
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            compPower = this.GetComp<CompPowerTrader>();
            compFlick = this.GetComp<CompFlickable>();
            compSched = this.GetComp<CompSchedule>();
            placedMap = Map;
            pos = Position;
            // North rotated by the building's rotation gives the facing cell; e.g. a light rotated
            // to face east puts glowPos one cell east of Position.
            glowPos = Position + IntVec3.North.RotatedBy(Rotation);
            ColorSetup();

            // Glower, Light and Tick Setup.
            if (glower == null)
            {
                SpawnGlower();
            }
            else
            {
                // After a load, glower already holds the saved reference, but wallLightGlower is not
                // saved, so it is re-cast here.
                if (wallLightGlower == null)
                {
                    wallLightGlower = (UVWallLightGlower)glower;
                }
            }
            // Power and wall checks run every 30 ticks rather than every tick.
            HugsLibController.Instance.DistributedTicker.RegisterTickability(CustomTick, 30, this);
            // Repeats every 250 ticks with this building as owner, so the schedule comp keeps
            // re-evaluating its allowed window.
            HugsLibController.Instance.TickDelayScheduler.ScheduleCallback(CustomTickRare, GenTicks.TickRareInterval, this, true);
        }
        public override void DeSpawn(DestroyMode mode)
        {
            // The glower goes first so it never outlives the light; DespawnGlower also clears both
            // references.
            DespawnGlower();
            base.DeSpawn(mode);
        }

        public override void Destroy(DestroyMode mode)
        {
            DespawnGlower();
            base.Destroy(mode);
        }

        private void CustomTick()
        {
            TickStuff();
        }

        private void CustomTickRare()
        {
            compSched.RecalculateAllowed();
        }


        // Generic custom ticker.
        private void TickStuff()
        {
            if (Spawned && !Destroyed)
            {
                // Only changes are pushed, so the glower switch is set once per power transition.
                if (compPower.PowerOn)
                {
                    if (!powered)
                    {
                        wallLightGlower.ToggleGlower(true);
                        powered = true;
                    }
                }
                else
                {
                    if (powered)
                    {
                        wallLightGlower.ToggleGlower(false);
                        powered = false;
                    }
                }
                // The wall check comes first: if the wall is gone the light is deconstructed with
                // the wall message, even when the front cell is also blocked.
                if (!pos.Impassable(Map))
                {
                    WallDestroyed();
                }
                else if (glowPos.Impassable(Map))
                {
                    LightSmashed();
                }
            }
        }

        // Glower Functions
        private void SpawnGlower()
        {
            // Keeps a second glower from being spawned while one is referenced.
            if (glower == null)
            {
                glower = ThingMaker.MakeThing(ThingDef.Named(defStr));
                GenSpawn.Spawn(glower, glowPos, Map);
                wallLightGlower = (UVWallLightGlower)glower;
                // Starts in the current power state instead of waiting for the next poll.
                wallLightGlower.ToggleGlower(powered);
            }
        }

        private void DespawnGlower()
        {
            if (glower != null)
            {
                glower.DeSpawn();
            }
            glower = null;
            wallLightGlower = null;
        }

        private void LightSmashed()
        {
            Messages.Message("ObbeLio_DestroyedBlocked".Translate(), MessageTypeDefOf.NegativeEvent);
            // Vanish removes the light outright, whereas WallDestroyed uses Deconstruct mode.
            this.Destroy(DestroyMode.Vanish);
        }
        private void WallDestroyed()
        {
            Messages.Message("ObbeLio_DestroyedWall".Translate(), MessageTypeDefOf.NegativeEvent);
            this.Destroy(DestroyMode.Deconstruct);
        }

        /// <summary>
        /// Virtual hook run on every spawn before the glower is made, so a subclass can point
        /// defStr at another glower def.
        /// </summary>
        public virtual void ColorSetup()
        {
            defStr = "Lighting_ObbeLio_Glower";
            moteStr = "Lighting_ObbeLio_On";
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_References.Look(ref this.glower, "glower");
            Scribe_Values.Look(ref this.powered, "powered");
        }

        private List<IntVec3> LitCells(IntVec3 center, Rot4 rot)
        {
            bool outOfBounds = false;
            // Uses the map in view, not this building's own map.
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
                    // Spreads outward through passable regions and skips any region with a door,
                    // up to 13 regions; returning false keeps the traversal going.
                    RegionTraverser.BreadthFirstTraverse(region, (Region from, Region r) => r.door == null, delegate (Region r)
                    {
                        foreach (IntVec3 item in r.Cells)
                        {
                            // Keeps cells within displayRad of the light cell, so the result is a
                            // circle clipped to the room in front of the wall.
                            if (item.InHorDistOf(lightPos, Statics.displayRad))
                            {
                                // Contains keeps each cell once, at the cost of a linear scan per
                                // cell.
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
            // Empty when the facing cell is off the map or lies in no passable region.
            return litCells;
        }

        public override void DrawExtraSelectionOverlays()
        {
            base.DrawExtraSelectionOverlays();
            GenDraw.DrawFieldEdges(LitCells(pos, Rotation));
        }

        private void MakeMatchingGrowZone()
        {
            Designator designator = DesignatorUtility.FindAllowedDesignator<Designator_ZoneAdd_Growing>();
            // Zones only those lit cells that the growing-zone designator accepts.
            designator.DesignateMultiCell(LitCells(pos, Rotation).Where((IntVec3 tempCell) => designator.CanDesignateCell(tempCell).Accepted));
        }

        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (Gizmo gizmo in base.GetGizmos())
            {
                yield return gizmo;
            }
            yield return new Command_Action { defaultLabel = "ObbeLio_GrowZoneName".Translate(), defaultDesc = "ObbeLio_GrowZoneDesc".Translate(), action = MakeMatchingGrowZone };
        }
    }

    public class UVWallLightGlower : ThingWithComps
    {
        private CompFlickable compFlick = null;
        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            compFlick = this.GetComp<CompFlickable>();
        }
        /// <summary>
        /// Empty body, so Destroy calls on the glower do nothing; the wall light removes it through
        /// DeSpawn in DespawnGlower.
        /// </summary>
        public override void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
        }

        public void ToggleGlower(bool on)
        {
            if (compFlick != null)
            {
                // The flick switch turns the glower's light on or off; nothing happens if the
                // glower has no flickable comp.
                compFlick.SwitchIsOn = on;
            }
        }
    }
}
