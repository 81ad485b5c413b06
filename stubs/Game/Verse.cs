// Stand-in for RimWorld's Verse namespace (the game itself): only the members the mod and the host call.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public struct IntVec3
    {
        public int x, z;
        public IntVec3(int x, int z)
        {
            this.x = x; this.z = z;
        }
        public static readonly IntVec3 North = new IntVec3(0, 1);
        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.z + b.z);
        // Clockwise a quarter turn per step: north, east, south, west.
        public IntVec3 RotatedBy(Rot4 rot) => rot.AsInt == 0 ? this : new IntVec3(z, -x).RotatedBy(new Rot4(rot.AsInt - 1));
        public bool InHorDistOf(IntVec3 other, float maxDist) =>
            (x - other.x) * (x - other.x) + (z - other.z) * (z - other.z) <= maxDist * maxDist;
        public override string ToString() => $"({x},{z})";
    }

    public struct Rot4
    {
        public int AsInt;
        public Rot4(int rot) => AsInt = rot;
        public IntVec3 FacingCell => IntVec3.North.RotatedBy(this);
    }

    public class Map
    {
        public char[,] cells; // [x, z]: '#' wall, '.' floor, '+' door
        public bool powerOn;
        public List<Thing> things = new List<Thing>();
        public List<Zone_Growing> zones = new List<Zone_Growing>();
        public Map(char[,] cells) => this.cells = cells;
        public Map Copy() => new Map((char[,])cells.Clone()) { powerOn = powerOn, zones = zones.ToList() };
        public IEnumerable<IntVec3> AllCells => from z in Enumerable.Range(0, cells.GetLength(1))
                                                from x in Enumerable.Range(0, cells.GetLength(0)) select new IntVec3(x, z);
        private IEnumerable<IntVec3> Around(IntVec3 c) =>
            new[] { new IntVec3(c.x + 1, c.z), new IntVec3(c.x - 1, c.z), new IntVec3(c.x, c.z + 1), new IntVec3(c.x, c.z - 1) }.Where(n => n.InBounds(this));

        // 4-connected passable cells make a region; each door cell is a region of its own.
        public Region[,] Regions()
        {
            Region[,] grid = new Region[cells.GetLength(0), cells.GetLength(1)];
            foreach (IntVec3 c in AllCells.Where(c => cells[c.x, c.z] != '#' && grid[c.x, c.z] == null))
            {
                Flood(grid, c, new Region { door = cells[c.x, c.z] == '+' ? new Building_Door() : null });
            }
            foreach (IntVec3 c in AllCells.Where(c => grid[c.x, c.z] != null))
            {
                grid[c.x, c.z].links.AddRange(Around(c).Select(n => grid[n.x, n.z]).Where(n => n != null && n != grid[c.x, c.z]));
            }
            return grid;
        }
        private void Flood(Region[,] grid, IntVec3 c, Region region)
        {
            grid[c.x, c.z] = region;
            region.Cells.Add(c);
            foreach (IntVec3 n in Around(c).Where(n => region.door == null && cells[n.x, n.z] == '.' && grid[n.x, n.z] == null))
            {
                Flood(grid, n, region);
            }
        }
    }

    public static class GenGrid
    {
        public static bool InBounds(this IntVec3 c, Map map) =>
            c.x >= 0 && c.z >= 0 && c.x < map.cells.GetLength(0) && c.z < map.cells.GetLength(1);
        public static bool Impassable(this IntVec3 c, Map map) => map.cells[c.x, c.z] == '#';
        /// <summary>
        /// The region grid is rebuilt on each call and the type argument is ignored; RimWorld keeps
        /// its regions cached and splits open areas into sections of at most 12 by 12 cells, so one
        /// room there can hold several regions.
        /// </summary>
        public static Region GetRegion(this IntVec3 c, Map map, RegionType type) => c.InBounds(map) ? map.Regions()[c.x, c.z] : null;
    }

    public static class Find
    {
        public static Map CurrentMap;
        public static int TicksGame;
    }

    public enum RegionType { Set_Passable }

    public class Region
    {
        public Building_Door door;
        public List<IntVec3> Cells = new List<IntVec3>();
        public List<Region> links = new List<Region>();
    }

    public static class RegionTraverser
    {
        public static void BreadthFirstTraverse(Region root, Func<Region, Region, bool> entryCondition,
            Func<Region, bool> regionProcessor, int maxRegions, RegionType traversableRegionTypes)
        {
            List<Region> queue = new List<Region> { root };
            for (int i = 0; i < queue.Count && i < maxRegions && !regionProcessor(queue[i]); i++)
            {
                queue.AddRange(queue[i].links.Distinct().Where(r => !queue.Contains(r) && entryCondition(queue[i], r)).ToList());
            }
        }
    }

    public class Def
    {
        public string defName;
    }

    public class BuildableDef : Def
    {
        public GraphicData graphicData;
        public List<Type> placeWorkers;
    }

    public class ThingDef : BuildableDef
    {
        public Type thingClass;
        public List<ThingDefCountClass> costList;
        public List<CompProperties> comps = new List<CompProperties>();
        public T GetCompProperties<T>() where T : CompProperties => comps.OfType<T>().FirstOrDefault();
        public static ThingDef Named(string defName) => DefDatabase<ThingDef>.GetNamed(defName);
    }

    public static class DefDatabase<T> where T : Def
    {
        public static List<T> AllDefsListForReading = new List<T>();
        public static void Add(T def) => AllDefsListForReading.Add(def);
        /// <summary>
        /// A name that is not in the list gives null silently; RimWorld's GetNamed also logs an
        /// error by default.
        /// </summary>
        public static T GetNamed(string defName) => AllDefsListForReading.FirstOrDefault(d => d.defName == defName);
    }

    public class ThingDefCountClass
    {
        public ThingDef thingDef;
        public int count;
    }

    public class ShaderTypeDef : Def
    {
        public Shader Shader => new Shader { name = defName };
    }

    public class GraphicData
    {
        public string texPath;
        public Type graphicClass;
        public ShaderTypeDef shaderType;
        public Vector2 drawSize = new Vector2(1f, 1f);
    }

    public class Graphic
    {
        public string path;
    }

    public class Graphic_Single : Graphic { }

    public static class GraphicDatabase
    {
        public static Graphic Get(Type graphicClass, string path, Shader shader, Vector2 drawSize, Color color, Color colorTwo)
        {
            // Makes a new graphic on every call and keeps only the class and path, ignoring
            // shader, size and colours; RimWorld's database caches graphics and reuses one per
            // request.
            Graphic graphic = (Graphic)Activator.CreateInstance(graphicClass);
            graphic.path = path;
            return graphic;
        }
    }

    public struct ColorInt
    {
        public int r, g, b, a;
        public ColorInt(int r, int g, int b, int a)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }
        public override string ToString() => $"({r},{g},{b},{a})";
    }

    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
    }

    public class CompProperties_Glower : CompProperties
    {
        public float overlightRadius, glowRadius;
        public ColorInt glowColor;
        public CompProperties_Glower() => compClass = typeof(CompGlower);
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;
        public virtual void PostExposeData() { }
    }

    public class CompGlower : ThingComp { }

    public enum DestroyMode { Vanish, Deconstruct }

    public class Thing
    {
        private static int nextID;
        public int thingIDNumber = nextID++;
        public ThingDef def;
        public IntVec3 Position;
        public Rot4 Rotation;
        public Map Map;
        public bool Destroyed;
        public bool Spawned => Map != null;
        public virtual Graphic Graphic => DefaultGraphic;
        public Graphic DefaultGraphic => def.graphicData == null ? null : GraphicDatabase.Get(def.graphicData.graphicClass,
            def.graphicData.texPath, def.graphicData.shaderType?.Shader, def.graphicData.drawSize, DrawColor, DrawColorTwo);
        public virtual Color DrawColor => Color.white;
        public virtual Color DrawColorTwo => Color.white;

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            Map = map;
            map.things.Add(this);
        }
        public virtual void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            Map.things.Remove(this);
            Map = null;
        }
        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (Spawned)
            {
                DeSpawn(mode);
            }
            Destroyed = true;
        }
        public virtual void ExposeData()
        {
            Scribe_Values.Look(ref def, "def");
            Scribe_Values.Look(ref thingIDNumber, "id");
            Scribe_Values.Look(ref Position, "position");
            Scribe_Values.Look(ref Rotation, "rotation");
        }
        public virtual void DrawExtraSelectionOverlays() { }
        public virtual IEnumerable<Gizmo> GetGizmos() => Enumerable.Empty<Gizmo>();
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new List<ThingComp>();
        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();
        public override void ExposeData()
        {
            base.ExposeData();
            comps.ForEach(c => c.PostExposeData());
        }
    }

    public class Building : ThingWithComps { }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def)
        {
            // The cast means a thingClass that does not derive from ThingWithComps throws here;
            // RimWorld's MakeThing accepts any Thing subclass and also runs post-make setup.
            ThingWithComps thing = (ThingWithComps)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            foreach (CompProperties props in def.comps)
            {
                ThingComp comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.parent = thing;
                comp.props = props;
                thing.comps.Add(comp);
            }
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 loc, Map map, Rot4 rot = default)
        {
            thing.Position = loc;
            thing.Rotation = rot;
            thing.SpawnSetup(map, false);
            return thing;
        }
    }

    public class PlaceWorker
    {
        public virtual void DrawGhost(ThingDef def, IntVec3 center, Rot4 rot, Color ghostCol, Thing thing = null) { }
        public virtual AcceptanceReport AllowsPlacing(BuildableDef checkingDef, IntVec3 loc, Rot4 rot, Map map,
            Thing thingToIgnore = null, Thing thing = null) => true;
    }

    public struct AcceptanceReport
    {
        public bool Accepted;
        public string Reason;
        public static implicit operator AcceptanceReport(bool accepted) => new AcceptanceReport { Accepted = accepted };
        public static implicit operator AcceptanceReport(string reason) => new AcceptanceReport { Reason = reason };
    }

    public static class GenDraw
    {
        public static List<IntVec3> drawnFieldEdges = new List<IntVec3>(); // printed and cleared by the host
        public static void DrawFieldEdges(List<IntVec3> cells) => drawnFieldEdges.AddRange(cells);
    }

    public class MessageTypeDef : Def { }

    public static class Messages
    {
        /// <summary>
        /// Only prints the text and ignores the message type; RimWorld shows it on screen.
        /// </summary>
        public static void Message(string text, MessageTypeDef type) => Console.WriteLine("message: " + text);
    }

    public static class GenScene
    {
        public static bool InPlayScene;
    }

    public static class GenTicks
    {
        public const int TickRareInterval = 250;
    }

    public static class Translator
    {
        public static Dictionary<string, string> keyed = new Dictionary<string, string>();
        public static string Translate(this string key) => keyed.TryGetValue(key, out string text) ? text : key;
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars, ResolvingCrossRefs }

    // The save is kept in memory: a dictionary of values per thing.
    public static class Scribe
    {
        public static LoadSaveMode mode;
        public static Dictionary<string, object> values;
        public static List<Thing> loadedThings;

        public static List<Dictionary<string, object>> SaveThings(List<Thing> things)
        {
            mode = LoadSaveMode.Saving;
            List<Dictionary<string, object>> saved = things.Select(t => Expose(t, new Dictionary<string, object>())).ToList();
            mode = LoadSaveMode.Inactive;
            return saved;
        }

        // Values first, then references resolved to the loaded things, then each is spawned.
        public static void LoadThings(List<Dictionary<string, object>> saved, Map map)
        {
            loadedThings = saved.Select(v => ThingMaker.MakeThing((ThingDef)v["def"])).ToList();
            foreach (LoadSaveMode step in new[] { LoadSaveMode.LoadingVars, LoadSaveMode.ResolvingCrossRefs })
            {
                mode = step;
                for (int i = 0; i < saved.Count; i++)
                {
                    Expose(loadedThings[i], saved[i]);
                }
            }
            mode = LoadSaveMode.Inactive;
            loadedThings.ForEach(t => t.SpawnSetup(map, true));
        }

        private static Dictionary<string, object> Expose(Thing thing, Dictionary<string, object> thingValues)
        {
            values = thingValues;
            thing.ExposeData();
            return values;
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                // Writes every value, even one equal to defaultValue; RimWorld's Scribe_Values
                // leaves such a value out of the save unless forceSave is set, so loading then
                // gives the default.
                Scribe.values[label] = value;
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                value = Scribe.values.TryGetValue(label, out object saved) ? (T)saved : defaultValue;
            }
        }
    }

    public static class Scribe_References
    {
        public static void Look<T>(ref T refee, string label) where T : Thing
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                // References are stored as thingIDNumber and matched against the things loaded in
                // the same call; RimWorld stores a load ID string and resolves it among all loaded
                // objects.
                Scribe.values[label] = refee?.thingIDNumber;
            }
            else if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs)
            {
                int? id = (int?)Scribe.values[label];
                refee = (T)Scribe.loadedThings.FirstOrDefault(t => t.thingIDNumber == id);
            }
        }
    }

    public class Gizmo { }

    public class Command_Action : Gizmo
    {
        public string defaultLabel, defaultDesc;
        public Action action;
    }

    public abstract class Designator
    {
        public abstract AcceptanceReport CanDesignateCell(IntVec3 c);
        public abstract void DesignateMultiCell(IEnumerable<IntVec3> cells);
    }
}
