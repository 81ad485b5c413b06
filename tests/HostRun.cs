using System.Diagnostics;

static class HostRun
{
    // Runs the built host on a script, its settings in a new file unless one is named, and returns what it printed.
    public static string Run(string script, string settingsFile = null)
    {
        string host = Path.Combine(AppContext.BaseDirectory, "Host.dll");
        ProcessStartInfo start = new ProcessStartInfo("dotnet", new[] { host, settingsFile ?? Path.GetRandomFileName() })
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            WorkingDirectory = Path.GetTempPath()
        };
        using Process process = Process.Start(start);
        process.StandardInput.Write(script);
        process.StandardInput.Close();
        return process.StandardOutput.ReadToEnd();
    }
}
