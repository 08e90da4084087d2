/*
 * Runs the built Security.exe under mono as a separate process and checks only its exit code,
 * pressing Return through xdotool once a second so that message boxes shown on the way do not
 * block the run.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProcessTests
{
    private static int RunSecurity(string arguments)
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Security.exe");
        // The executable path is quoted so that a base directory containing spaces stays one
        // argument to mono.
        using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false }))
        {
            // Each failed step shows a message box; Return presses its OK.
            for (int i = 0; i < 60 && !process.WaitForExit(1000); i++)
            {
                Process.Start(new ProcessStartInfo("xdotool", "key Return") { UseShellExecute = false }).WaitForExit();
            }
            // The wait is at most about 60 seconds, one second per try, so a process that is still
            // running after that fails this assertion.
            Assert.True(process.HasExited);
            return process.ExitCode;
        }
    }

    [Fact]
    public void CheckWithNoKeyExitsWithTheFailureCode()
    {
        // Program code 100 gives -49, which the system reports as 207.
        Assert.Equal(207, RunSecurity("/CHK 100 ABCDEFGHIJKL 1"));
    }

    [Theory]
    [InlineData("/CHK x ABCDEFGHIJKL 1")]
    [InlineData("/CHK 100")]
    [InlineData("/XYZ 100 ABCDEFGHIJKL 1")]
    public void WrongInvocationOrOtherCommandExitsWithZero(string arguments)
    {
        // A non-numeric program code, missing fields and an unknown switch all end with exit code
        // 0.
        Assert.Equal(0, RunSecurity(arguments));
    }
}
