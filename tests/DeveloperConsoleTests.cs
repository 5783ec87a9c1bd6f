/*
 * Drives the in-game developer console through simulated key presses and frames, then checks what
 * it shows by reading the text of its child objects named "Line". The constructor builds a fresh
 * scene for each test, holding an event system and a canvas with the console, and the console
 * starts hidden. Press and Enter advance one frame after each key, so the console has handled the
 * input before the assertions run. Count is a recording command whose static counters outlive a
 * single test, so the constructor zeroes Runs.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utility.DevConsole;
using Utility.DevConsole.Commands;
using Xunit;

namespace Galradex.Tests
{
    public class DeveloperConsoleTests
    {
        /// <summary>
        /// Records each run in static fields so tests can check whether, and with which arguments,
        /// the console called it; it accepts any arguments.
        /// </summary>
        class Count : DeveloperConsole.Command<Count>
        {
            public static string[] LastArgs;
            public static int Runs;
            public override void Execute(params string[] args) { Runs++; LastArgs = args; }
            public override bool ValidateArguments(params string[] args) => true;
            public override string Description => "COUNT";
            public override string Name => "count";
            public override string ShortDescription => "counts";
        }

        public DeveloperConsoleTests()
        {
            TestScene.Load(() =>
            {
                new GameObject("EventSystem", typeof(EventSystem));
                Scene.AddDeveloperConsole(new GameObject("Canvas", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster)).transform);
            });
            Count.Runs = 0;
            // One frame lets the freshly loaded scene run before a test starts pressing keys.
            EngineHost.Frame();
        }

        static void Press(KeyCode key)
        {
            EngineHost.PressKey(key);
            EngineHost.Frame();
        }

        static void Enter(string text)
        {
            EngineHost.Type(text);
            Press(KeyCode.Return);
        }

        /// <summary>
        /// Collects the texts of every TMP_Text named "Line" under the console, in hierarchy order,
        /// which the tests read as the order in which lines were written.
        /// </summary>
        static string[] Lines() => DeveloperConsole.Instance.GetComponentsInChildren<TMP_Text>().Where(t => t.name == "Line").Select(t => t.text).ToArray();

        [Fact]
        public void OpensWithStartMessageOnceAndRunsTypedCommands()
        {
            Assert.False(DeveloperConsole.Instance.IsVisible);
            // The backquote key toggles the console. Opening it prints the start message: the
            // title, the build, and lines naming registered commands such as help and test.
            Press(KeyCode.BackQuote);
            Assert.True(DeveloperConsole.Instance.IsVisible);
            Assert.Equal(new[] { "Galradex", "build: 1.0" }, Lines().Take(2));
            Assert.Contains(Lines(), l => l.Contains(">help</color>") && l.Contains(": Provides help information"));
            Assert.Contains(Lines(), l => l.Contains(">test</color>"));

            // Each submitted line is echoed and then followed by its output. After the ten start
            // lines, the three commands add eight lines: help lists both commands, help test
            // prints that command's two help lines, and test prints its reply.
            Enter("help");
            Enter("help test");
            Enter("test");
            Assert.Equal(new[] { "help", "  HELP    Provides help information for registered commands", "  TEST    Only test",
                "help test", "  Only test", "  Only test Only test", "test", "  It work fine man" }, Lines().Skip(10));

            // Closing the console and then typing must not run anything. Count is registered after
            // the start message was printed, yet entering its name leaves Runs at 0.
            Press(KeyCode.BackQuote);
            Assert.False(DeveloperConsole.Instance.IsVisible);
            DeveloperConsole.Register(new Count());
            Enter("count");
            Assert.Equal(0, Count.Runs);
            // Reopening does not repeat the start message, so the build line appears only once and
            // the last line is still the reply from before.
            Press(KeyCode.BackQuote);
            Assert.Single(Lines(), "build: 1.0");
            Assert.Equal("  It work fine man", Lines().Last());
        }

        [Fact]
        public void HistoryWalksBackToTheTypedLineAndTabCompletes()
        {
            Press(KeyCode.BackQuote);
            var input = Object.FindObjectOfType<TMP_InputField>();
            Enter("help");
            Enter("test");
            // The submit button with an empty field runs nothing and keeps no history entry.
            DeveloperConsole.Instance.UseCommand();
            EngineHost.Type("x");
            EngineHost.Frame();
            // Up walks from newest to oldest and stops at the oldest: with history [test, help],
            // three presses give test, help, help. Down walks back and ends on the unsubmitted
            // text x, where further presses stay.
            var seen = new[] { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow }
                .Select(k => { Press(k); return input.text; }).ToArray();
            Assert.Equal(new[] { "test", "help", "help", "test", "x", "x" }, seen);

            // A recalled older command moves to the front of the history.
            Press(KeyCode.UpArrow);
            Press(KeyCode.UpArrow);
            // Return submits the recalled help, which then becomes the newest entry, so a single
            // Up press now shows help rather than test.
            Press(KeyCode.Return);
            Press(KeyCode.UpArrow);
            Assert.Equal("help", input.text);

            // Tab completes a prefix to a registered name regardless of case, so HE gives help;
            // text that matches no command is left as typed.
            input.text = "HE";
            Press(KeyCode.Tab);
            Assert.Equal("help", input.text);
            input.text = "zz";
            Press(KeyCode.Tab);
            Assert.Equal("zz", input.text);
        }

        [Fact]
        public void InvalidArgumentsShowHelpAndUnknownCommandsHint()
        {
            Press(KeyCode.BackQuote);
            // Rejected arguments print the error followed by the same two help lines that help
            // test prints. An unknown name prints an error and a hint.
            Enter("test a b");
            Enter("foo");
            Assert.Equal(new[] { "Invalid arguments for command: [test]", "  Only test", "  Only test Only test",
                "Unrecognized command: [foo]", "Type <color=#FFFFFF>HELP</color> to see a list of registered commands" }, Lines().Skip(10));
        }

        [Fact]
        public void RegisteredCommandsRunByAnyCaseUntilUnregistered()
        {
            DeveloperConsole.Register(new Count());
            Press(KeyCode.BackQuote);
            // Matching ignores case, and the command name is stripped, so Execute gets only the
            // words after it.
            Enter("COUNT a b");
            Assert.Equal(new[] { "a", "b" }, Count.LastArgs);

            // Unregister is given new instances, so removal does not depend on the instance that
            // was registered. Each removal prints a gray notice.
            DeveloperConsole.Unregister(new Count());
            DeveloperConsole.Unregister(new Help());
            Enter("count");
            // Runs stays at 1 from COUNT a b, because the plain count after unregistering is
            // reported as unrecognized instead of running.
            Assert.Equal(1, Count.Runs);
            var lines = DeveloperConsole.Instance.GetComponentsInChildren<TMP_Text>().Where(t => t.name == "Line").ToArray();
            Assert.Equal(new[] { "Unregistering command: [count]", "Unregistering command: [help]", "Unrecognized command: [count]" }, lines.Skip(lines.Length - 3).Select(t => t.text));
            Assert.Equal(Color.gray, lines[lines.Length - 3].color);

            // With no help command, rejected arguments show only the error.
            Enter("test a b");
            Assert.Equal("Invalid arguments for command: [test]", Lines().Last());
        }

        [Fact]
        public void PastTheLimitTheOldestLineIsReused()
        {
            Press(KeyCode.BackQuote);
            var first = DeveloperConsole.Instance.GetComponentsInChildren<TMP_Text>().First(t => t.name == "Line");
            for (int i = 0; i < 12; i++)
                Enter("test");
            // Ten start lines plus two per command make 34, which is two past the 32 kept. The two
            // oldest line objects are rewritten with the newest text and moved to the end. The
            // header, which was the third line, is now first, and the object that first held the
            // title now reads test.
            Assert.Equal(32, Lines().Length);
            Assert.Equal("<b>* Developer Console *</b>", Lines()[0]);
            Assert.Equal(new[] { "test", "  It work fine man" }, Lines().Skip(30));
            Assert.Equal("test", first.text);
        }
    }
}
