using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using Xunit;
using static TorroVo.Tests.AppFixture;

namespace TorroVo.Tests
{
    /// <summary>
    /// TorroVo.exe run as a process, from a copy of the program with its own REST port.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private string _dir;

        public void Dispose()
        {
            if (_dir != null)
                Directory.Delete(_dir, true);
        }

        private string CopyProgram(int restPort)
        {
            var dir = _dir = Path.Combine(Path.GetTempPath(), "torrovo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Users"));
            var source = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in Directory.GetFiles(source, "*.dll"))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            File.Copy(Path.Combine(source, "TorroVo.exe"), Path.Combine(dir, "TorroVo.exe"));
            File.WriteAllText(Path.Combine(dir, "TorroVo.exe.config"), File.ReadAllText(Path.Combine(source, "TorroVo.exe.config"))
                .Replace("<System />", $"<System restServerListeningUrl=\"http://127.0.0.1:{restPort}/\" />"));
            File.WriteAllText(Path.Combine(dir, "Users", "users.csv"), $"SipUri,Extension\n{Alice},4001\n{Bob},4002\n");
            return dir;
        }

        private static Process Start(string dir, string fileName, string arguments, StringBuilder output)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            var process = new Process { StartInfo = startInfo };
            DataReceivedEventHandler collect = (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.OutputDataReceived += collect;
            process.ErrorDataReceived += collect;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static string Text(StringBuilder output)
        {
            lock (output) return output.ToString();
        }

        private static (int ExitCode, string Output) Run(string dir, string arguments)
        {
            var output = new StringBuilder();
            using (var process = Start(dir, "mono", "TorroVo.exe " + arguments, output))
            {
                if (!process.WaitForExit(30000))
                {
                    process.Kill();
                    Assert.Fail("TorroVo.exe " + arguments + " did not exit");
                }
                process.WaitForExit();
                return (process.ExitCode, Text(output));
            }
        }

        private static string GetUsers(int restPort)
        {
            using (var http = new HttpClient())
                return http.GetStringAsync($"http://127.0.0.1:{restPort}/users").Result;
        }

        [Fact]
        public void SwitchesAreHandledBeforeAnyStart()
        {
            var dir = CopyProgram(9997);
            var help = Run(dir, "-h");
            Assert.Equal(0, help.ExitCode);
            Assert.Contains("Usage: TorroVo.exe [-i|--install] [-u|--uninstall]", help.Output);

            var invalid = Run(dir, "-i --bogus");
            Assert.Equal(254, invalid.ExitCode);
            Assert.Contains("Error: Invalid argument '--bogus'", invalid.Output);

            // installing a Windows service fails here, and the failure is logged and exits with 1
            var install = Run(dir, "--install");
            Assert.Equal(1, install.ExitCode);
            Assert.Contains("Service install fail", install.Output);
            var uninstall = Run(dir, "-u");
            Assert.Equal(1, uninstall.ExitCode);
            Assert.Contains("Service uninstall fail", uninstall.Output);
            Assert.DoesNotContain("Starting application", install.Output + uninstall.Output);
        }

        [Fact]
        public void ConsoleRunServesTheUsersAndStopsOnQ()
        {
            var dir = CopyProgram(9996);
            var output = new StringBuilder();
            // script gives the program the terminal that Console.ReadKey needs
            using (var process = Start(dir, "script", "-qfec \"mono TorroVo.exe\" /dev/null", output))
            {
                Eventually(() => Text(output).Contains("Application started"), "the console start", 30000);
                Assert.Contains("Running as console application. Press 'q' to stop", Text(output));
                var users = GetUsers(9996);
                Assert.Contains(Alice, users);
                Assert.Contains(Bob, users);

                process.StandardInput.Write("q");
                process.StandardInput.Flush();
                Eventually(() => Text(output).Contains("Application is stopped. Press any key to exit..."), "the console stop");
                Assert.Contains("Terminated user '" + Alice + "'", Text(output));
                process.StandardInput.Write("x");
                process.StandardInput.Flush();
                Assert.True(process.WaitForExit(10000));
            }
        }

        [Fact]
        public void ServiceStartsAndStopsUnderMonoService()
        {
            var dir = CopyProgram(9995);
            var output = new StringBuilder();
            var lockFile = Path.Combine(dir, "service.lock");
            using (var service = Start(dir, "mono-service", $"--no-daemon -l:{lockFile} TorroVo.exe", output))
            {
                Eventually(() => Text(output).Contains("Application started"), "the service start", 30000);
                Assert.Contains(Bob, GetUsers(9995));

                using (var kill = Process.Start("kill", "-TERM " + File.ReadAllText(lockFile).Trim()))
                    kill.WaitForExit();
                Eventually(() => Text(output).Contains("Application stopped"), "the service stop");
                Assert.Contains("Service received OnStop()", Text(output));
                Assert.True(service.WaitForExit(10000));
            }
        }
    }
}
