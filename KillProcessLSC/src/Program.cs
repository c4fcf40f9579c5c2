using System;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel;
using System.Threading;

namespace KillProcessLSC
{
    class Program
    {
        /// <summary>
        /// Names without the .exe extension; taskkill adds it below.
        /// </summary>
        private static string[] PROCESSES = new string[] { "lsc_cli", "LSCService", "LSCWinService", "LSC" };
        private const int PROCESS_KILL_ATTEMPTS = 10;
        private const int PROCESS_SUCCESSFUL_KILL_EXITCODE = 0;

        static int KillProcess(string process_name)
        {
            bool try_as_non_admin_only = true;
            int result = 1;

            //Try a few times to kill the process in-case of any service respawns
            for (int num_attempts = 0; result != PROCESS_SUCCESSFUL_KILL_EXITCODE && num_attempts < PROCESS_KILL_ATTEMPTS; num_attempts++)
            {
                //find all instances of this process
                Process[] processes = Process.GetProcessesByName(process_name);

                if (processes.Length > 0)
                {
                    bool end_loop = false;
                    //kill all found processes with the given name
                    foreach (Process process in processes)
                    {
                        try
                        {
                            process.Kill();
                            process.WaitForExit(1000);
                        }
                        catch (InvalidOperationException)
                        {
                            //The process has already exited, e.g. ended by taskkill for an earlier instance
                        }
                        catch (Win32Exception e)
                        {
                            //Edge-case: some processes are started by a service running as NT_AUTHORITY/SYSTEM,
                            //and this program is not elevated as system.
                            //If we process.Kill() on these processes it results in the error we catch here
                            //"https://stackoverflow.com/questions/8584466/how-to-get-the-true-exit-code-and-message-for-exception-from-process-waitforexi":
                            //  Process has exited, so the requested information is not available

                            //If the error is the one we are concerned with try still killing it using a trick to raise privileges
                            uint E_WIN32_EXIT_CODE = 0x80004005;
                            // Only this error code falls back to taskkill; any other
                            // Win32Exception is rethrown and ends KillProcess for this name.
                            if (E_WIN32_EXIT_CODE.Equals((uint)e.ErrorCode))
                            {
                                if (try_as_non_admin_only == true && end_loop == false)
                                {
                                    //try killing this service by using taskkill.exe with the 'runas' verb on
                                    //the new process (which forces a UAC prompt on ticking Yes)
                                    Process p = new Process();
                                    // taskkill matches by image name, so this kills every instance
                                    // with that name, not just the one that failed.
                                    p.StartInfo = new ProcessStartInfo("taskkill.exe", "/F /IM " + process_name + ".exe");
                                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                    // The runas verb only takes effect through the shell, so
                                    // UseShellExecute must stay true here.
                                    p.StartInfo.UseShellExecute = true;
                                    p.StartInfo.Verb = "runas";

                                    try
                                    {
                                        //A UAC prompt will have to be manually confirmed because
                                        //the process calling taskkill is not itself elevated
                                        p.Start();
                                        // Gives taskkill a second to act before the next scan; the
                                        // loop does not wait for it to exit or check its exit
                                        // code.
                                        Thread.Sleep(1000);
                                    }
                                    catch (Win32Exception child_e)
                                    {
                                        //The user did not accept the UAC prompt
                                        if (E_WIN32_EXIT_CODE.Equals((uint)child_e.ErrorCode))
                                        {
                                            end_loop = true;
                                        }
                                        else
                                        {
                                            // A failure other than a refused prompt propagates out
                                            // of KillProcess, and Main then moves on to the next
                                            // name.
                                            throw;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }

                    //Perform a try_as_non_admin only once
                    if (end_loop == true)
                    {
                        // Cleared only when the elevated start was refused, so the prompt is not
                        // shown again for the remaining instances or on later attempts; a prompt
                        // that was accepted can be shown again on the next attempt.
                        try_as_non_admin_only = false;
                    }
                }
                else
                {
                    // The only place result becomes 0: when a scan finds no instance left, so
                    // success means none are running, not that a Kill call succeeded.
                    result = PROCESS_SUCCESSFUL_KILL_EXITCODE;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns 0 when every name in PROCESSES has no instance left, else the failed result of
        /// the last name that failed, or -1 when its KillProcess threw.
        /// </summary>
        static int Main(string[] args)
        {
            int exit_code = PROCESS_SUCCESSFUL_KILL_EXITCODE;

            foreach (string process_name in PROCESSES)
            {
                try
                {
                    // An exception from one name is swallowed so the remaining names are still
                    // tried.
                    int result = KillProcess(process_name);
                    if (result != PROCESS_SUCCESSFUL_KILL_EXITCODE)
                    {
                        exit_code = result;
                    }
                }
                catch
                {
                    exit_code = -1;
                }
            }

            return exit_code;
        }
    }
}
