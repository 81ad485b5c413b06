// Stand-in for RimWorld's RimWorld namespace (the game itself): only the members the mod and the host call.
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public class CompProperties_Power : CompProperties
    {
        public float basePowerConsumption;
    }

    public class CompProperties_Flickable : CompProperties
    {
        public CompProperties_Flickable() => compClass = typeof(CompFlickable);
    }

    public class CompProperties_Schedule : CompProperties
    {
        public float startTime, endTime;
        public CompProperties_Schedule() => compClass = typeof(CompSchedule);
    }

    public class CompPowerTrader : ThingComp
    {
        public bool PowerOn => parent.Map != null && parent.Map.powerOn && (parent.GetComp<CompFlickable>()?.SwitchIsOn ?? true)
            && (parent.GetComp<CompSchedule>()?.Allowed ?? true);
    }

    public class CompFlickable : ThingComp
    {
        public bool SwitchIsOn = true;
        public override void PostExposeData() => Scribe_Values.Look(ref SwitchIsOn, "switchOn", true);
    }

    public class CompSchedule : ThingComp
    {
        public bool Allowed = true;
        public void RecalculateAllowed()
        {
            CompProperties_Schedule schedule = (CompProperties_Schedule)props;
            // Uses the game-wide tick count, not the map's local time, and a window whose start is
            // past its end is never allowed here, where RimWorld's schedule wraps it past
            // midnight.
            float dayPercent = Find.TicksGame % 60000 / 60000f;
            Allowed = schedule.startTime <= dayPercent && dayPercent < schedule.endTime;
        }
    }

    public class Building_Door : Building { }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef NegativeEvent = new MessageTypeDef { defName = "NegativeEvent" };
    }

    public class Zone_Growing
    {
        public List<IntVec3> cells;
    }

    public class Designator_ZoneAdd_Growing : Designator
    {
        public override AcceptanceReport CanDesignateCell(IntVec3 c)
        {
            Map map = Find.CurrentMap;
            return c.InBounds(map) && map.cells[c.x, c.z] == '.' && !map.zones.Any(z => z.cells.Contains(c));
        }
        public override void DesignateMultiCell(IEnumerable<IntVec3> cells)
        {
            List<IntVec3> accepted = cells.Where(c => CanDesignateCell(c).Accepted).ToList();
            if (accepted.Count > 0)
            {
                Find.CurrentMap.zones.Add(new Zone_Growing { cells = accepted });
            }
        }
    }

    public static class DesignatorUtility
    {
        public static T FindAllowedDesignator<T>() where T : Designator, new() => new T();
    }
}
