/// <summary>
/// Checks settings through two host runs that share one settings file, so the second run reads back
/// what the first stored. It also checks that the radius is clamped and that each change reaches
/// the printed defs line.
/// </summary>
public class SettingsTests
{
    [Fact]
    public void StartPrintsHandlesAndRestoresStoredValues()
    {
        string settingsFile = Path.GetRandomFileName();
        string output = HostRun.Run("show\nset glowRadius 7\n", settingsFile);
        Assert.Contains("glowRadius: Light radius (2 to 10; the glow reaches twice as far.) = 5", output);
        Assert.Contains("steelCost: Steel cost (Steel to build a light.) = 10", output);
        Assert.Contains("powerCost: Power use (Watts a light draws.) = 600", output);
        Assert.Contains("disableResting: Disable resting (Light all day, not resting at night.) = False", output);
        Assert.Contains("whiteMode: White mode (White light instead of UV.) = False", output);
        Assert.Contains("power 600, cost Steel 10, overlight 5 / glow 10, colour (266,0,555,0), schedule 0.25-0.8", output);

        // The stored radius 7 gives a glow of 14, twice the radius.
        output = HostRun.Run("show\n", settingsFile);
        Assert.Contains("Light radius (2 to 10; the glow reaches twice as far.) = 7", output);
        Assert.Contains("overlight 7 / glow 14", output);
    }

    [Fact]
    public void MainMenuChangesClampRadiusAndReachDefs()
    {
        string output = HostRun.Run("set glowRadius 12\nset glowRadius 1\nset powerCost 300\nset steelCost 25\nset whiteMode true\nset disableResting true\nshow\n");
        Assert.Contains("message: The light radius must be 2 to 10.\nglowRadius = 10\n", output);
        Assert.Contains("message: The light radius must be 2 to 10.\nglowRadius = 2\n", output);
        // Exactly two messages, so only the out-of-range radius values produce one here.
        Assert.Equal(2, output.Split("message:").Length - 1);
        // The last radius, 2, gives glow 4; white mode and disabled resting change the colour and
        // schedule.
        Assert.Contains("power 300, cost Steel 25, overlight 2 / glow 4, colour (266,266,266,0), schedule 0-1", output);
    }
}
