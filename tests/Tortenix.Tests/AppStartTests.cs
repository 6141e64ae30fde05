/*
 * Runs the app host as a separate process (dotnet run on stubs/AndroidHost, with a new temporary
 * folder as its argument and its input closed), then checks that it ends within five minutes and
 * has printed the deactivation message in English or German.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace Tortenix.Tests
{
    [Collection("App")]
    public class AppStartTests
    {
        [Fact]
        public void Start_shows_that_the_app_was_deactivated_and_ends()
        {
            string root = AppContext.BaseDirectory;
            // Walks up from the test output folder to the folder that holds the solution file, so
            // the project path resolves.
            while (!File.Exists(Path.Combine(root, "Tortenix.sln")))
                root = Path.GetDirectoryName(root);
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = root, RedirectStandardInput = true, RedirectStandardOutput = true };
            foreach (var arg in new[] { "run", "--project", "stubs/AndroidHost", "--", Directory.CreateTempSubdirectory("tortenix").FullName })
                start.ArgumentList.Add(arg);
            var output = new StringBuilder();
            using var host = Process.Start(start);
            host.OutputDataReceived += (s, e) => output.AppendLine(e.Data);
            host.BeginOutputReadLine();
            // Closing input makes any console prompt of the app read end of input at once.
            host.StandardInput.Close();

            bool ended = host.WaitForExit(300_000);
            if (!ended)
                host.Kill(true);
            // Waiting again without a timeout lets the redirected output finish arriving before it
            // is matched.
            host.WaitForExit();
            Assert.True(ended, "the app did not end");
            Assert.Matches("the Audit mobile app was deactivated|wurde die Audit mobile App deaktiviert", output.ToString());
        }
    }
}
