/*
 * Tests the engine from the outside by starting its built assembly under dotnet and sending it GTP
 * text on stdin. A temporary SGF database is written once, from the games below, and shared by
 * every test that passes its path. Run sends all the commands followed by quit, closes stdin, then
 * reads every reply at once. It splits the replies on the blank line that ends each one, so index
 * n is the answer to the nth command and the last entry is the reply to quit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

using Xunit;

namespace FusekiBot.Tests
{
    /// <summary>
    /// Runs the built engine as a GTP controller does: a process fed GTP lines on stdin.
    /// </summary>
    public class GtpTests
    {
        // After B pd, W dp black played pp twice (one game without a winner) and dd once; after
        // B pd, W dd black passed. The 9x9 game and the game without SZ each keep to their size.
        static readonly string Database =
            "(;GM[1]SZ[19]RE[B+R];B[pd];W[dp];B[pp];W[dd])\n" +
            "(;SZ[19]RE[W+2.5];B[pd];W[dd];B[tt])\n" +
            "(;SZ[19]RE[B+5];B[pd];W[dp];B[dd])\n" +
            "(;RE[?];B[pd];W[dp];B[pp])\n" +
            "(;SZ[9]RE[W+R];B[cc];W[gg])\n";

        /// <summary>
        /// A static initializer, so the file is written once, before the first test that uses the
        /// class.
        /// </summary>
        static readonly string DatabaseFile = WriteDatabase();

        static string WriteDatabase()
        {
            // A fresh Guid in the name keeps concurrent test runs from sharing or overwriting one
            // file.
            string path = Path.Combine(Path.GetTempPath(), String.Format("fusekibot-{0}.db", Guid.NewGuid()));
            File.WriteAllText(path, Database);
            return path;
        }

        /// <summary>
        /// Starts the engine with the arguments, writes the commands and quit, and returns the
        /// replies (each ends with an empty line) and stderr.
        /// </summary>
        static string[] Run(string arguments, out string error, params string[] commands)
        {
            // The assembly path is quoted so a path with spaces stays one argument.
            ProcessStartInfo info = new ProcessStartInfo("dotnet", String.Format("\"{0}\" {1}", typeof(GtpEngine).Assembly.Location, arguments));
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;

            using (Process p = Process.Start(info))
            {
                // Reading stderr asynchronously while stdout is read to its end keeps a full
                // stderr pipe from stalling the engine.
                Task<string> stderr = p.StandardError.ReadToEndAsync();
                p.StandardInput.Write(String.Join("\n", commands) + "\nquit\n");
                // Closing stdin ends the engine's input after quit.
                p.StandardInput.Close();

                string output = p.StandardOutput.ReadToEnd();
                // WaitForExit returns false after 30 seconds without an exit, which fails the
                // test.
                Assert.True(p.WaitForExit(30000));
                error = stderr.Result;

                // Replies with several lines keep their single newlines; for example "= 2\n\n=
                // FusekiBot\n\n" gives ["= 2", "= FusekiBot"].
                return output.Split("\n\n", StringSplitOptions.RemoveEmptyEntries);
            }
        }

        static string[] Run(string arguments, params string[] commands)
        {
            string error;
            return Run(arguments, out error, commands);
        }

        static string[] Run19(params string[] commands)
        {
            return Run("19 \"" + DatabaseFile + "\"", commands);
        }

        [Fact]
        public void ShippedDatabaseAnswersGenmoveWithoutArguments()
        {
            string[] replies = Run("", "genmove b");

            // GTP column letters skip I, so A-H and J-T cover all 19 columns.
            Assert.Matches(@"^= [A-HJ-T]\d+$", replies[0]);
        }

        [Fact]
        public void MissingDatabaseIsReportedBeforeAnyCommand()
        {
            string error;
            string[] replies = Run("19 missing.db", out error, "name");

            // The engine gives no reply, not even to quit, when the database cannot be read.
            Assert.Empty(replies);
            Assert.Contains("An error occurred:", error);
        }

        [Fact]
        public void AdminCommandsAnswer()
        {
            string[] replies = Run19("protocol_version", "name", "version", "komi 6.5", "list_commands",
                "gogui-analyze_commands", "foo");

            Assert.Equal("= 2", replies[0]);
            Assert.Equal("= FusekiBot", replies[1]);
            Assert.Equal("= 1.1", replies[2]);
            Assert.Equal("= ", replies[3]);
            Assert.StartsWith("= protocol_version\n", replies[4]);
            Assert.EndsWith("\ngenmove\ngogui-analyze_commands\nfb-info", replies[4]);
            Assert.Equal("= gfx/Show Information/fb-info", replies[5]);
            Assert.Equal("? unknown command", replies[6]);
            Assert.Equal("= ", replies[7]);
        }

        [Fact]
        public void KnownCommandTellsTrueFromFalse()
        {
            string[] replies = Run19("known_command play", "known_command foo");

            Assert.Equal("= true", replies[0]);
            Assert.Equal("= false", replies[1]);
        }

        [Fact]
        public void FailedCommandAnswersAndEngineGoesOn()
        {
            string[] replies = Run19("play b z99", "name");

            Assert.Equal("? bad input.", replies[0]);
            Assert.Equal("= FusekiBot", replies[1]);
        }

        [Fact]
        public void GenmovePlaysMostPlayedContinuation()
        {
            // Q16 is pd, and after W d4 (dp) pp is played in two games, dd in one.
            string[] replies = Run19("genmove b", "play w d4", "genmove b", "clear_board", "play b q16",
                "play w d16", "genmove b", "play w a1", "genmove b");

            Assert.Equal("= Q16", replies[0]);
            Assert.Equal("= Q4", replies[2]);
            // After pd and dd, black's only recorded move is B[tt], which counts as a pass on 19
            // lines.
            Assert.Equal("= PASS", replies[6]);
            // White's a1 makes a position the database does not hold.
            Assert.Equal("= resign", replies[8]);
        }

        [Fact]
        public void FbInfoShowsCandidatesWithWinRates()
        {
            string[] replies = Run19("play b q16", "play w d4", "fb-info", "play b a1", "fb-info");

            // Black played pp (Q4) in the first and fourth games and dd (D16) in the third, so 3
            // games in all. The fourth game has no winner, so pp counts 1 win in 1 game with a
            // winner: 100% over 2 games.
            Assert.Equal("= LABEL Q4 A\nLABEL D16 B\n" +
                "TEXT Position found in 3 game(s).\n" +
                "TEXT A 100% Win.      2 games.\n" +
                "TEXT B 100% Win.      1 games.", replies[2]);
            Assert.Equal("= TEXT Position \nTEXT not \nTEXT found", replies[4]);
        }

        [Fact]
        public void BoardsizeKeepsSizeAndClearBoardEmptiesIt()
        {
            string[] replies = Run19("boardsize 19", "boardsize 13", "play b d4", "clear_board", "genmove b");

            Assert.Equal("= ", replies[0]);
            Assert.Equal("? unacceptable size", replies[1]);
            // Q16 after clear_board shows that the d4 stone was removed.
            Assert.Equal("= Q16", replies[4]);
        }

        [Fact]
        public void GamesOfAnotherSizeAreLeftOut()
        {
            string[] replies = Run("9 \"" + DatabaseFile + "\"", "genmove b");

            // Only the SZ[9] game loads; cc is column C and row 9 - 2 = 7.
            Assert.Equal("= C7", replies[0]);
        }
    }
}
