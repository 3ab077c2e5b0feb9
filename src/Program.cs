/*
 * Installs a portable Reloaded-II setup into a "FlatOut 2 FOJ Edition" folder, launches it, and
 * removes the installer's leftovers. Unless the running executable's path contains "nocheck", Main
 * first has the user locate the game's FlatOut2.exe. It then runs the bundled setup elevated,
 * moves what remains of .Reloaded-II into the target folder, starts Reloaded-II, deletes the
 * staging folders, opens the target in Explorer and schedules its own deletion. All paths resolve
 * against the current working directory.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;

internal static class Program
{
    [STAThread]
    public static void Main()
    {
        // The match is a plain substring test, so "nocheck" anywhere in the folder or file name
        // skips the game-folder check.
        if (!Process.GetCurrentProcess().MainModule.FileName.Contains("nocheck"))
        {

            if (!PseudoDRM())
            {
                // Cancel Install
                return;
            }
        }

        Console.WriteLine("Downloading Dependencies");

        // Start the program and wait for it to exit
        using (Process process = Process.Start(new ProcessStartInfo
        {
            FileName = Path.Combine(".Reloaded-II", "setup.exe"),
            Arguments = "--nogui --nostartreloaded --installdir \"FlatOut 2 FOJ Edition/.Reloaded-II\"",
            Verb = "runas"
        })) {
            // Waiting keeps the move and deletes below from running while setup is still using
            // .Reloaded-II.
            process.WaitForExit();
        }
        File.Delete(".Reloaded-II/Setup.exe");
        // MoveTo throws if a file of the same name already exists in the target.
        MoveDirectoryContents(".Reloaded-II", "FlatOut 2 FOJ Edition/.Reloaded-II");
        File.WriteAllText("FlatOut 2 FOJ Edition/.Reloaded-II/portable.txt", string.Empty);

        // Start Reloaded
        Process.Start(new ProcessStartInfo
        {
            FileName = Path.GetFullPath("FlatOut 2 FOJ Edition/.Reloaded-II/Reloaded-II.exe"),
            UseShellExecute = true
        });

        // The staging folders are deleted one second after launch, and Directory.Delete throws if
        // anything in them is still in use.
        Thread.Sleep(1000);
        Directory.Delete(Path.GetFullPath(".Reloaded-II"), true);
        Directory.Delete(Path.GetFullPath("Installer Source Code"), true);
        Process.Start("explorer.exe", Path.GetFullPath("FlatOut 2 FOJ Edition"));
        DeleteSelf();
    }

    /// <summary>
    /// Recreates each subdirectory under the target, then moves files one by one; emptied source
    /// folders stay behind, and targetDir itself must already exist.
    /// </summary>
    static void MoveDirectoryContents(string sourceDir, string targetDir)
    {
        DirectoryInfo source = new DirectoryInfo(sourceDir);

        if (!source.Exists)
            throw new DirectoryNotFoundException("Source directory not found: " + sourceDir);

        foreach (DirectoryInfo dir in source.GetDirectories())
        {
            string newDir = Path.Combine(targetDir, dir.Name);
            Directory.CreateDirectory(newDir);
            MoveDirectoryContents(dir.FullName, newDir);
        }

        foreach (FileInfo file in source.GetFiles())
        {
            file.MoveTo(Path.Combine(targetDir, file.Name));
        }
    }

    /// <summary>
    /// Returns true only when a file was picked and fo2a.bfs sits beside it; otherwise it shows a
    /// message and Main exits before installing.
    /// </summary>
    static bool PseudoDRM()
    {
        MessageBox.Show("Select FlatOut2.exe in your game directory.");
        string exePath = ShowOpenFileDialog();

        if (string.IsNullOrEmpty(exePath))
        {
            MessageBox.Show("No File Selected.");
            return false;
        }


        // Get the directory of the selected exe
        string directory = Path.GetDirectoryName(exePath);

        // Build the expected path to "fo2a.bfs"
        string expectedFile = Path.Combine(directory, "fo2a.bfs");

        // Check if the file exists

        if (File.Exists(expectedFile))
        {
            return true;
        }
        else
        {
            MessageBox.Show("Error: \"fo2a.bfs\" not found in the selected directory.");
            return false;
        }
    }
    static void DeleteSelf()
    {
        ProcessStartInfo start = new ProcessStartInfo();
        // choice defaults to Y after five seconds, delaying the delete until this process has
        // exited.
        start.Arguments = "/C choice /C Y /N /D Y /T 5 & Del Setup.exe";
        start.WindowStyle = ProcessWindowStyle.Hidden;
        start.CreateNoWindow = true;
        start.FileName = "cmd.exe";
        Process.Start(start);
    }

    private static string ShowOpenFileDialog()
    {
        // Create a new OpenFileDialog
        OpenFileDialog openFileDialog = new OpenFileDialog();

        // Set file dialog properties
        openFileDialog.InitialDirectory = @"c:\";
        openFileDialog.Filter = "exe files (*.exe)|*.exe";
        openFileDialog.FilterIndex = 2;
        openFileDialog.RestoreDirectory = true;

        // Open the file dialog and check if a file was selected
        if (openFileDialog.ShowDialog() == true)
        {
            // ShowDialog returns a nullable bool, so cancelling or closing the dialog falls
            // through to null.
            return openFileDialog.FileName;
        }

        return null; // Return null if no file is selected
    }
}
