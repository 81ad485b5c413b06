// Stand-in for RimWorld's own program: loads the mod's defs, language files and settings, starts the
// mod, then runs a script of player actions from standard input.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using HugsLib;
using HugsLib.Settings;
using RimWorld;
using UnityEngine;
using Verse;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
string root = AppContext.BaseDirectory;
while (!File.Exists(Path.Combine(root, "About", "About.xml")))
{
    root = Path.GetDirectoryName(root);
}
Type[] types = typeof(Thing).Assembly.GetTypes().Concat(typeof(ObbeLio.ObbeLio).Assembly.GetTypes()).ToArray();
Type FindType(string name) => types.First(t => t.Name == name || t.FullName == name);
IEnumerable<XElement> Elements(string folder) => Directory.GetFiles(Path.Combine(root, folder), "*.xml", SearchOption.AllDirectories)
    .SelectMany(f => XElement.Load(f).Elements());

foreach (XElement e in Elements("Defs"))
{
    Def def = (Def)Fill(Activator.CreateInstance(FindType(e.Name.LocalName)), e);
    typeof(DefDatabase<>).MakeGenericType(def.GetType()).GetMethod("Add").Invoke(null, new object[] { def });
    string texPath = (def as BuildableDef)?.graphicData?.texPath;
    if (texPath != null && !File.Exists(Path.Combine(root, "Textures", texPath + ".png")))
    {
        Console.WriteLine("missing texture " + texPath);
    }
}
foreach (XElement e in Elements("Languages/English/Keyed"))
{
    Translator.keyed[e.Name.LocalName] = e.Value;
}
ModSettingsManager settings = HugsLibController.SettingsManager;
settings.Load(args.Length > 0 ? args[0] : "ModSettings.xml");
List<ModBase> mods = types.Where(t => t.IsSubclassOf(typeof(ModBase)) && !t.IsAbstract).Select(t => (ModBase)Activator.CreateInstance(t)).ToList();
mods.ForEach(m => m.DefsLoaded());
foreach (ModSettingsPack pack in settings.packs)
{
    pack.Handles.ForEach(h => Console.WriteLine($"setting {pack.EntryName} {h.Name}: {h.Title} ({h.Description}) = {h.StringValue}"));
}

ThingDef light = ThingDef.Named("Lighting_ObbeLio");
Map map = null, savedMap = null;
List<Dictionary<string, object>> savedThings = null;
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (a.Length == 0)
    {
        continue;
    }
    Console.WriteLine("> " + line);
    IntVec3 cell = a.Length > 2 && int.TryParse(a[1], out int x) ? new IntVec3(x, int.Parse(a[2])) : default;
    Rot4 rot = a.Length > 3 ? new Rot4(int.Parse(a[3])) : default;
    IEnumerable<PlaceWorker> placeWorkers = light.placeWorkers.Select(t => (PlaceWorker)Activator.CreateInstance(t));
    switch (a[0])
    {
        case "set":
            SettingHandle handle = settings.packs.SelectMany(p => p.Handles).First(h => h.Name == a[1]);
            handle.StringValue = a[2];
            mods.ForEach(m => m.SettingsChanged());
            settings.SaveChanges();
            Console.WriteLine($"{handle.Name} = {handle.StringValue}");
            break;
        case "map":
            List<string> rows = new List<string>();
            while ((line = Console.ReadLine()?.Trim()) != null && line != "end")
            {
                rows.Insert(0, line);
            }
            StartGame(new Map(new char[rows[0].Length, rows.Count]));
            map.AllCells.ToList().ForEach(c => map.cells[c.x, c.z] = rows[c.z][c.x]);
            break;
        case "ghost":
            placeWorkers.ToList().ForEach(w => w.DrawGhost(light, cell, rot, Color.white));
            PrintMap();
            break;
        case "place":
            // Asks only the def's place workers; RimWorld also checks bounds and what already
            // stands on the cell, and places a blueprint to be built rather than the finished
            // thing.
            string refusal = placeWorkers.Select(w => w.AllowsPlacing(light, cell, rot, map)).Where(r => !r.Accepted).Select(r => r.Reason ?? "").FirstOrDefault();
            Console.WriteLine(refusal == null ? "placed" : "refused: " + refusal);
            if (refusal == null)
            {
                GenSpawn.Spawn(ThingMaker.MakeThing(light), cell, map, rot);
            }
            break;
        case "select":
            map.things.First(t => t.Position.Equals(cell)).DrawExtraSelectionOverlays();
            PrintMap();
            break;
        case "gizmos":
            List<Command_Action> gizmos = map.things.First(t => t.Position.Equals(cell)).GetGizmos().OfType<Command_Action>().ToList();
            if (a.Length > 3)
            {
                gizmos[int.Parse(a[3]) - 1].action();
            }
            else
            {
                gizmos.ForEach(g => Console.WriteLine($"{gizmos.IndexOf(g) + 1}: {g.defaultLabel} ({g.defaultDesc})"));
            }
            break;
        case "power":
            map.powerOn = a[1] == "on";
            break;
        case "time":
            // Moves on to the next time the day reaches that fraction.
            int ticks = Find.TicksGame / 60000 * 60000 + (int)(float.Parse(a[1]) * 60000);
            Find.TicksGame = ticks < Find.TicksGame ? ticks + 60000 : ticks;
            break;
        case "tick":
            for (int i = 0; i < int.Parse(a[1]); i++)
            {
                Find.TicksGame++;
                HugsLibController.Instance.Tick();
            }
            break;
        case "wall":
        case "floor":
            map.cells[cell.x, cell.z] = a[0] == "wall" ? '#' : '.';
            break;
        case "save":
            savedMap = map.Copy();
            savedThings = Scribe.SaveThings(map.things);
            break;
        case "load":
            StartGame(savedMap.Copy());
            Scribe.LoadThings(savedThings, map);
            break;
        case "show":
            if (map != null)
            {
                PrintMap();
                foreach (ThingWithComps t in map.things)
                {
                    bool? switchOn = t.GetComp<CompFlickable>()?.SwitchIsOn, powerOn = t.GetComp<CompPowerTrader>()?.PowerOn;
                    Console.WriteLine($"{t.def.defName} at {t.Position} rot {t.Rotation.AsInt} graphic {t.Graphic?.path ?? "none"}"
                        + (switchOn == null ? "" : $" switch {OnOff(switchOn)}") + (powerOn == null ? "" : $" power {OnOff(powerOn)}"));
                }
                map.zones.ForEach(z => Console.WriteLine($"growing zone, {z.cells.Count} cells"));
            }
            CompProperties_Glower glow = ThingDef.Named("Lighting_ObbeLio_Glower").GetCompProperties<CompProperties_Glower>();
            CompProperties_Schedule schedule = light.GetCompProperties<CompProperties_Schedule>();
            Console.WriteLine($"power {light.GetCompProperties<CompProperties_Power>().basePowerConsumption}, cost "
                + string.Join(", ", light.costList.Select(c => c.thingDef.defName + " " + c.count))
                + $", overlight {glow.overlightRadius} / glow {glow.glowRadius}, colour {glow.glowColor}, schedule {schedule.startTime}-{schedule.endTime}");
            break;
        default:
            Console.WriteLine("unknown command");
            break;
    }
}

string OnOff(bool? on) => on == true ? "on" : "off";

// A new game: in play, on this map, with HugsLib's tickers empty.
void StartGame(Map newMap)
{
    map = Find.CurrentMap = newMap;
    GenScene.InPlayScene = true;
    HugsLibController.Instance = new HugsLibController();
}

// Drawn outlines as 'o', then things, growing zones and the cells.
void PrintMap()
{
    foreach (IGrouping<int, IntVec3> row in map.AllCells.GroupBy(c => c.z).Reverse())
    {
        Console.WriteLine(string.Concat(row.Select(c => GenDraw.drawnFieldEdges.Contains(c) ? 'o'
            : map.things.Any(t => t.Position.Equals(c)) ? (map.things.First(t => t.Position.Equals(c)) is ObbeLio.UVWallLightGlower ? 'g' : 'L')
            : map.zones.Any(z => z.cells.Contains(c)) ? 'z' : map.cells[c.x, c.z])));
    }
    GenDraw.drawnFieldEdges.Clear();
}

object Fill(object target, XElement e)
{
    foreach (XElement child in e.Elements())
    {
        // Fields are set only from child elements named after public fields; attributes other than
        // Class are ignored, so RimWorld's ParentName and Abstract def inheritance does nothing
        // here.
        FieldInfo field = target.GetType().GetField(child.Name.LocalName);
        field.SetValue(target, Parse(field.FieldType, child));
    }
    return target;
}

// A child element's text or children as a value of the field's type; Class="..." picks a subclass.
object Parse(Type type, XElement e)
{
    string text = e.Value.Trim();
    type = e.Attribute("Class") == null ? type : FindType(e.Attribute("Class").Value);
    if (type == typeof(string) || type == typeof(Type))
    {
        return type == typeof(string) ? text : FindType(text);
    }
    if (type.IsPrimitive)
    {
        return Convert.ChangeType(text, type);
    }
    if (type == typeof(Vector2))
    {
        float[] xy = text.Trim('(', ')').Split(',').Select(float.Parse).ToArray();
        return new Vector2(xy[0], xy[1]);
    }
    if (typeof(Def).IsAssignableFrom(type))
    {
        return DefNamed(type, text);
    }
    if (type == typeof(ThingDefCountClass))
    {
        return new ThingDefCountClass { thingDef = (ThingDef)DefNamed(typeof(ThingDef), e.Name.LocalName), count = int.Parse(text) };
    }
    if (typeof(IList).IsAssignableFrom(type))
    {
        IList list = (IList)Activator.CreateInstance(type);
        e.Elements().ToList().ForEach(li => list.Add(Parse(type.GetGenericArguments()[0], li)));
        return list;
    }
    return Fill(Activator.CreateInstance(type), e);
}

// A def that the mod's files name but do not hold (Steel, a shader) stands for one of the game's own.
Def DefNamed(Type type, string defName)
{
    Def def = (Def)typeof(DefDatabase<>).MakeGenericType(type).GetMethod("GetNamed").Invoke(null, new object[] { defName })
        ?? (Def)Activator.CreateInstance(type);
    def.defName = defName;
    return def;
}
