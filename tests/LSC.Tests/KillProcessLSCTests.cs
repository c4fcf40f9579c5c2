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
    }
}
