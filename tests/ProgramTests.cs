using System;
using System.IO;
using System.Reflection;
using Xunit;

public class ProgramTests
{
    static readonly Type Program = Type.GetType("Program, Setup");

    [Fact]
    public void MoveDirectoryContentsThrowsForAMissingSourceFolder()
    {
        MethodInfo move = Program.GetMethod("MoveDirectoryContents", BindingFlags.NonPublic | BindingFlags.Static);
        string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        TargetInvocationException thrown = Assert.Throws<TargetInvocationException>(
            () => move.Invoke(null, new object[] { missing, Path.GetTempPath() }));

        Assert.IsType<DirectoryNotFoundException>(thrown.InnerException);
    }
}
