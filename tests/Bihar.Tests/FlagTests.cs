/*
 * Runs the built Play runner as a separate dotnet process with command-line flags, feeds it text
 * commands on standard input and checks the lines it prints. Run finds the runner's dll, writes
 * all the commands, closes input and reads the whole output. Positions then pulls the player
 * coordinates out of every line that starts with "t=". The tests index those results in command
 * order, so each wait, pad or touch command is expected to print one such line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Bihar.Tests
{
    /// The command-line flags, run through the built runner as a user runs it.
    public class FlagTests
    {
        static string Run(string flags, string commands)
        {
            // The trailing slash is trimmed so that bin names the test output folder itself, whose
            // own name and whose parent's name are reused for the runner's path below.
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
            // Five levels up from the test output folder is the repository root, so the runner is
            // looked for under examples/Play/bin, in folders with the same two names as the test's
            // own output folders.
            var play = Path.GetFullPath(Path.Combine(bin.FullName, "../../../../../examples/Play/bin", bin.Parent.Name, bin.Name, "Play.dll"));
            var p = Process.Start(new ProcessStartInfo("dotnet", $"\"{play}\" {flags}")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
            });
            p.StandardInput.Write(commands);
            // Closing standard input ends the command stream, which lets the runner finish so that
            // WaitForExit can return.
            p.StandardInput.Close();
            // The output is read to the end before waiting, so a full output pipe cannot keep the
            // runner from exiting.
            var output = p.StandardOutput.ReadToEnd();
            // The test fails if the runner is still going after 120 seconds.
            Assert.True(p.WaitForExit(120_000));
            return output;
        }

        /// The numbers of "player (x, y, z)" on each screen line.
        static float[][] Positions(string output) => output.Split('\n').Where(l => l.StartsWith("t=")).Select(l =>
        {
            // The 8 skips "player (" itself; "player (-32.75, 0.01, -3.30) yaw 180" gives -32.75,
            // 0.01 and -3.30.
            var s = l.Substring(l.IndexOf("player (") + 8);
            return s.Substring(0, s.IndexOf(')')).Split(", ").Select(float.Parse).ToArray();
        }).ToArray();

        [Fact]
        public void MapStartsTheGalleryAndAutowalkatWalksABurst()
        {
            // The first position is taken after 0.5 s, before the walk begins at 1 s, and the
            // second after a further 1.5 s, once the walk has begun.
            var output = Run("-map Gallery -autowalkat 1", "wait 0.5\nwait 1.5\n");
            Assert.Contains("[Gallery] built", output);
            Assert.DoesNotContain("[Village]", output);
            var at = Positions(output);
            // The Gallery start point is x = -10, z = 2, checked to one decimal place.
            Assert.Equal(-10f, at[0][0], 1);
            Assert.Equal(2f, at[0][2], 1);
            Assert.InRange(at[1][0] - at[0][0], 0.3f, 1f);   // the walk burst at 1 s
        }

        [Fact]
        public void SpawnAutointeractAuditAndOpenmapInTheBazaar()
        {
            var output = Run("-map FakauliBazaar -spawn -32.75,-3.3,180 -autointeract ChaiCart -autointeractat 1 -audit -openmap", "wait 0.5\nwait 1.5\nbogus\n");
            Assert.Contains("[Audit] solid-by-default added", output);
            var lines = output.Split('\n').Where(l => l.StartsWith("t=")).ToArray();
            // The first screen line shows where -spawn put him: its x, z and yaw, with y just
            // above the ground.
            Assert.Contains("player (-32.75, 0.01, -3.30) yaw 180", lines[0]);
            // By the second line the autointeract at 1 s has run: the money shown is ₹ 40, the
            // chaiwala's line appears, and -openmap has shown the town map.
            Assert.Contains("₹ 40", lines[1]);
            Assert.Contains("Chaiwala: ", lines[1]);
            Assert.Contains("TOWN MAP", lines[1]);
            Assert.Contains("unknown command: bogus", output);
        }

        [Fact]
        public void AutowalkAutojumpLoghitsAndTheTouchscreen()
        {
            var output = Run("-spawn 60,0,90 -autowalk 1 -autojump 1.5 -loghits -touchscreen",
                "wait 1\nwait 0.6\nwait 1\ntouch 230 390 230 390 1\n");
            // There is one position per command: after 1 s, after 1.6 s, after 2.6 s (landed, so y
            // is near 0) and after the on-screen stick touch.
            var at = Positions(output);
            Assert.True(at[0][0] > 65f);                    // ran east for the first second
            Assert.True(at[1][1] > 0.3f);                   // in the air after 1.5 s
            Assert.Equal(0f, at[2][1], 1);
            Assert.True(at[3][0] > at[2][0] + 0.8f);        // the on-screen stick walked him on
            Assert.Contains("[Hit] ", output);
            Assert.Contains("| Jump |", output);
        }

        [Fact]
        public void TheStickRunsWithTheTriggerInOnePadCommandAndWithASecondFingerOnRun()
        {
            var output = Run("-spawn 50,0,90 -touchscreen", "pad leftStick 0 1 1\nwait 1\npad leftStick+rightTrigger 0 1 1\nwait 1\n" +
                "touch 230 350 1\nwait 1\ntouch 230 350 1 + 1575 140\n");
            // There are seven x values, one per command. x[0] - 50 is the stick alone, x[2] - x[1]
            // is the stick with the trigger, x[4] - x[3] is the touch stick alone, and x[6] - x[5]
            // is the touch stick with a second finger at (1575, 140).
            var x = Positions(output).Select(p => p[0]).ToArray();
            Assert.True(x[2] - x[1] > 5 * (x[0] - 50));      // the trigger runs
            Assert.True(x[6] - x[5] > 5 * (x[4] - x[3]));    // the second finger holds Run
        }
    }
}
