/*
 * Tests the Setup assembly's Program type in two ways: one test calls its non-public static
 * directory-move method through reflection, and the other runs the built executable as a child
 * process in a temporary release folder. The end-to-end test builds the folder layout Setup
 * expects and puts the helper programs from the stubs folder first on PATH. It then checks the
 * moved files, the removed folders and the printed messages.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

public class ProgramTests
{
    /// <summary>
    /// Type.GetType returns null rather than throwing if the Setup assembly can't be loaded, so
    /// every test then fails with a NullReferenceException.
    /// </summary>
    static readonly Type Program = Type.GetType("Program, Setup");

    [Fact]
    public void MoveDirectoryContentsThrowsForAMissingSourceFolder()
    {
        MethodInfo move = Program.GetMethod("MoveDirectoryContents", BindingFlags.NonPublic | BindingFlags.Static);
        string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        // Reflection wraps whatever the invoked method throws in a TargetInvocationException, so
        // the real exception is checked on InnerException.
        TargetInvocationException thrown = Assert.Throws<TargetInvocationException>(
            () => move.Invoke(null, new object[] { missing, Path.GetTempPath() }));

        Assert.IsType<DirectoryNotFoundException>(thrown.InnerException);
    }

    /// <summary>
    /// Runs Setup.exe in a release folder with the stand-ins from stubs/. The ownership check is
    /// passed only through Program.cs's own skip: the runtime runs from a copy under "nocheck".
    /// </summary>
    [Fact]
    public void InstallMovesTheLoaderIntoTheGameFolderAndCleansUp()
    {
        // Four levels up from the test output directory, e.g. bin/Debug/<framework>/.
        string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
        string release = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        string game = Path.Combine(release, "FlatOut 2 FOJ Edition");
        string loader = Path.Combine(game, ".Reloaded-II");
        // The nested mod folder proves that whole subtrees are moved, not just top-level files.
        Directory.CreateDirectory(Path.Combine(release, ".Reloaded-II", "Mods", "Mod"));
        Directory.CreateDirectory(Path.Combine(release, "Installer Source Code"));
        Directory.CreateDirectory(Path.Combine(release, "nocheck"));
        Directory.CreateDirectory(game);
        // Copying the built assembly as Setup.exe lets the test confirm that it removes itself.
        File.Copy(Program.Assembly.Location, Path.Combine(release, "Setup.exe"));
        File.Copy(Path.Combine(stubs, "Reloaded-II", "setup.exe"), Path.Combine(release, ".Reloaded-II", "setup.exe"));
        File.WriteAllText(Path.Combine(release, ".Reloaded-II", "Mods", "Mod", "ModConfig.json"), "{}");
        File.WriteAllText(Path.Combine(release, "Installer Source Code", "Program.cs"), "");
        File.Copy(Process.GetCurrentProcess().MainModule.FileName, Path.Combine(release, "nocheck", "mono"));

        ProcessStartInfo start = new ProcessStartInfo(Path.Combine(release, "nocheck", "mono"), "Setup.exe")
        {
            WorkingDirectory = release,
            UseShellExecute = false,
            RedirectStandardOutput = true
        };
        // Commands that Setup launches by name resolve to the helper folder before any system
        // copy.
        start.EnvironmentVariables["PATH"] = Path.Combine(stubs, "windows") + Path.PathSeparator + start.EnvironmentVariables["PATH"];
        string output;
        using (Process setup = Process.Start(start))
        {
            // Reading all output before WaitForExit avoids a deadlock when the pipe buffer fills.
            output = setup.StandardOutput.ReadToEnd();
            setup.WaitForExit();
        }

        Assert.True(File.Exists(Path.Combine(loader, "Mods", "Mod", "ModConfig.json")));
        Assert.True(File.Exists(Path.Combine(loader, "portable.txt")));
        Assert.True(File.Exists(Path.Combine(loader, "Reloaded-II.exe")));
        Assert.False(Directory.Exists(Path.Combine(release, ".Reloaded-II")));
        Assert.False(Directory.Exists(Path.Combine(release, "Installer Source Code")));
        Assert.Contains("Downloading Dependencies", output);
        Assert.Contains("Reloaded-II started in " + loader, output);
        Assert.Contains("explorer opened " + game, output);
        Assert.False(File.Exists(Path.Combine(release, "Setup.exe")));
        // This cleanup runs only when every assert passes.
        Directory.Delete(release, true);
    }
}
