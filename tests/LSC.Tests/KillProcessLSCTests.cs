using System.Diagnostics;
using System.IO;
using Xunit;

namespace LSC.Tests
{
    // KillProcessLSC ends every LSCService process on the machine, those of other tests too.
    [CollectionDefinition("KillProcessLSC", DisableParallelization = true)]
    public class KillProcessLSCCollection
    {
    }

    [Collection("KillProcessLSC")]
    public class KillProcessLSCTests
    {
        [Fact]
        public void EndsEveryProcessNamedAfterTheProgram()
        {
            var install = new Install();
            // A harmless long-running program under one of the names KillProcessLSC looks for.
            string copy = Path.Combine(install.Root, "LSCService");
            File.Copy("/bin/sleep", copy);
            Install.Chmod(copy);
            using (var victim = Process.Start(copy, "300"))
            {
                var run = install.Run("KillProcessLSC.exe");
                Assert.True(victim.WaitForExit(5000));
                Assert.Equal(0, run.ExitCode);
            }
        }

        // A process that stays after it is ended (here one that has exited but whose parent does
        // not collect it until its input ends) fails the run, though the names after it have none.
        [Fact]
        public void FailsWhenAProcessIsLeft()
        {
            var install = new Install();
            string copy = Path.Combine(install.Root, "LSCService");
            File.Copy("/bin/true", copy);
            Install.Chmod(copy);
            var start = new ProcessStartInfo("sh", "-c \"'" + copy + "' & read x; wait\"") { UseShellExecute = false, RedirectStandardInput = true };
            using (var parent = Process.Start(start))
            {
                var run = install.Run("KillProcessLSC.exe");
                parent.StandardInput.Close();
                Assert.True(parent.WaitForExit(5000));
                Assert.NotEqual(0, run.ExitCode);
            }
        }
    }
}
