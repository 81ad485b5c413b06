/// <summary>
/// Feeds the built host text scripts on a walled room with a door in its east wall at x 10. In this
/// map y counts up from the bottom wall, which is printed last. Each run gets a new settings file,
/// so a setting changed in one test never reaches another.
/// </summary>
public class MapTests
{
    // A room, and a door in its east wall into a second room.
    const string Rows = "#############\n#.........#.#\n#.........#.#\n#.........+.#\n#.........#.#\n#.........#.#\n#.........#.#\n#############\n";
    /// <summary>
    /// Puts a light on the bottom wall at x 5, y 0, rotation 0, facing up into the room.
    /// </summary>
    const string Room = "map\n" + Rows + "end\nplace 5 0 0\n";
    const string LitAtRadius5 = "#..ooooo..+.#\n#.ooooooo.#.#\n#.ooooooo.#.#\n#.ooooooo.#.#\n";
    const string Light = "Lighting_ObbeLio at (5,0) rot 0 graphic Things/Building/ObbeLio/UVWallLight";
    const string Glower = "Lighting_ObbeLio_Glower at (5,1) rot 0 graphic none switch ";

    [Fact]
    public void PlacementNeedsWallFacingOpenGround()
    {
        string output = HostRun.Run(Room + "place 5 1 0\nplace 10 1 0\nplace 5 7 0\nplace 9 1 1\n");
        // (5,1) is floor; (10,1) is wall but faces wall at (10,2); (5,7) faces off the map; (9,1)
        // is floor, so both rules fail.
        Assert.Contains("> place 5 0 0\nplaced\n> place 5 1 0\nrefused: Must be on a wall.\n> place 10 1 0\nrefused: Must face open ground.\n"
            + "> place 5 7 0\nrefused: Must face open ground.\n> place 9 1 1\nrefused: Must be on a wall, facing open ground.\n", output);
    }

    [Fact]
    public void GhostOutlinesLitCellsOfTheRoomOnly()
    {
        string output = HostRun.Run("map\n" + Rows + "end\nghost 5 0 0\nset glowRadius 8\nghost 5 0 0\nghost 0 0 0\n");
        // At the default radius 5 the outline covers y 1 to 4, five then seven cells wide.
        Assert.Contains("#.........#.#\n" + LitAtRadius5 + "#############\n> set", output);
        // At radius 8 the outline fills x 1 to 9 but stops at the door, leaving the cells past it
        // unmarked.
        Assert.Contains("#ooooooooo#.#\n#ooooooooo+.#\n", output);
        Assert.EndsWith("> ghost 0 0 0\n" + Rows, output);
    }

    [Fact]
    public void SelectionOutlinesTheSameCellsAsTheGhost()
    {
        Assert.EndsWith("#.........#.#\n" + LitAtRadius5 + "#####L#######\n", HostRun.Run(Room + "select 5 0\n"));
    }

    [Fact]
    public void PowerSwitchesTheGlowerAndGraphic()
    {
        string output = HostRun.Run(Room + "power on\ntime 0.5\ntick 31\nshow\npower off\ntick 30\nshow\n");
        Assert.Contains(Light + "_On switch on power on\n" + Glower + "on\n", output);
        Assert.Contains(Light + " switch on power off\n" + Glower + "off\n", output);
    }

    [Fact]
    public void LightRestsAtNightUnlessRestingIsDisabled()
    {
        // Splitting on the show echo makes shows[1] the night result and shows[2] the midday
        // result plus the set output. shows[3] is the night result with resting disabled.
        string[] shows = HostRun.Run(Room + "power on\ntime 0.1\ntick 250\nshow\ntime 0.5\ntick 250\nshow\n"
            + "time 0.1\nset disableResting true\nset disableResting true\ntick 250\nshow\n").Split("> show\n");
        Assert.Contains(Glower + "off", shows[1]);
        Assert.Contains(Glower + "on", shows[2]);
        // The repeated set leaves the value unchanged, and only the first set prints the reload
        // message.
        Assert.Contains("message: Reload the game for placed lights to change.\ndisableResting = True\n> set disableResting true\ndisableResting = True\n", shows[2]);
        Assert.Contains(Glower + "on", shows[3]);
    }

    [Fact]
    public void LightIsRemovedWithItsWallOrWhenBlocked()
    {
        string output = HostRun.Run("map\n#######\n#.....#\n#.....#\n#######\nend\nplace 1 0 0\nplace 3 0 0\nplace 5 0 0\n"
            + "floor 1 0\nwall 3 1\nfloor 5 0\nwall 5 1\ntick 30\nshow\ntick 600\n");
        // Messages follow placement order; the light at x 5 lost its wall and was blocked, and
        // only the wall reason is given.
        Assert.Contains("> tick 30\nmessage: A UV wall light fell: its wall is gone.\nmessage: A UV wall light was smashed: its front is blocked.\n"
            + "message: A UV wall light fell: its wall is gone.\n> show\n#######\n#.....#\n#..#.##\n#.###.#\npower", output);
        Assert.EndsWith("> tick 600\n", output);
    }

    [Fact]
    public void LoadRelinksEachLightToItsOwnGlower()
    {
        string[] shows = HostRun.Run(Room + "place 0 3 1\npower on\ntime 0.5\ntick 31\nsave\nload\nshow\nfloor 0 3\npower off\ntick 30\nshow\n").Split("> show\n");
        Assert.Contains(Light + "_On switch on power on\n", shows[1]);
        // Two lines end with "switch on", one for each glower.
        Assert.Equal(3, shows[1].Split(" switch on\n").Length);
        Assert.Contains(Glower + "off", shows[2]);
        // Removing the wall at (0,3) drops the second light and its glower at (1,3).
        Assert.DoesNotContain("(1,3)", shows[2]);
    }

    [Fact]
    public void GrowZoneCommandZonesTheLitCellsOnce()
    {
        string output = HostRun.Run(Room + "gizmos 5 0\ngizmos 5 0 1\ngizmos 5 0 1\nshow\n");
        Assert.Contains("1: Grow zone (Zone the lit cells for growing.)\n", output);
        Assert.Contains("#.........#.#\n#..zzzzz..+.#\n#.zzzzzzz.#.#\n#.zzzzzzz.#.#\n#.zzzgzzz.#.#\n#####L#######\n", output);
        // 26 is the radius-5 outline: 5 cells plus three rows of 7; the second run of the command
        // adds no second zone.
        Assert.EndsWith("growing zone, 26 cells\npower 600, cost Steel 10, overlight 5 / glow 10, colour (266,0,555,0), schedule 0.25-0.8\n", output);
    }
}
