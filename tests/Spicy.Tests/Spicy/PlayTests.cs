/*
 * Drives the game's screens with text commands through PhoneHost and checks the screen text each
 * command returns. Each test calls Started to get a running host, then Run to feed it commands.
 * Line and Timer pull single labelled lines out of that screen text. Tests reach the game service
 * through Splat's locator to shorten a turn's duration, so timer waits stay short. Everything
 * written to the console, including sound cues, is captured in one buffer for the sound test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConsoleHost;
using Spicy.App.Services;
using Splat;
using Xunit;

namespace Spicy.Tests.Spicy
{
    /// <summary>
    /// The game's screens, played through the console host as a user would, on a fresh data folder each.
    /// </summary>
    public class PlayTests : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can put the real console back after the test has redirected it.
        /// </summary>
        private readonly TextWriter _console = Console.Out;
        /// <summary>
        /// Receives all console output during a test; the sound test looks here for "Sound:" lines
        /// and clears it between checks.
        /// </summary>
        private readonly StringWriter _output = new StringWriter();

        /// <summary>
        /// Every host a test starts, a restarted one included, so Dispose can release each of them.
        /// </summary>
        private readonly List<PhoneHost> _hosts = new List<PhoneHost>();

        public PlayTests()
        {
            // A new folder here means no players or settings stored by an earlier test are seen;
            // Console and the environment variable are process-wide, which is why TestSetup turns
            // off parallel test runs.
            TestSetup.NewDataFolder();
            Console.SetOut(_output);
        }

        public void Dispose()
        {
            _hosts.ForEach(x => x.Dispose());
            Console.SetOut(_console);
        }

        /// <summary>
        /// The data folder only changes in the constructor, so a second call within one test acts
        /// as a restart that reads what the first host saved.
        /// </summary>
        private PhoneHost Started(params string[] commands)
        {
            var host = new PhoneHost();
            _hosts.Add(host);
            host.Start();
            Run(host, commands);
            return host;
        }

        /// <summary>
        /// Runs the commands in order and gives the last screen.
        /// </summary>
        private static string Run(PhoneHost host, params string[] commands)
        {
            // Stays null when no commands are given.
            string screen = null;
            foreach (var command in commands) screen = host.Execute(command);
            return screen;
        }

        /// <summary>
        /// Single throws unless exactly one line matches, so a missing or repeated line fails the
        /// test; for example, "Entry EntryName" picks out "Entry EntryName: " from an empty form.
        /// </summary>
        private static string Line(string screen, string start) =>
            screen.Split(Environment.NewLine).Single(x => x.StartsWith(start));

        /// <summary>
        /// Parses the text after ": " on the timer label, so "Label LabelTimer: 9.5" gives 9.5.
        /// </summary>
        private static double Timer(string screen) => double.Parse(Line(screen, "Label LabelTimer").Split(": ")[1]);

        /// <summary>
        /// Fox starts with women on; the two toggles leave her playing with men only, and Bear is a
        /// man who plays with women, so the pair can match and Start is enabled.
        /// </summary>
        private static readonly string[] TwoPlayersInGame =
        {
            "tap StartGameButton", "type EntryName Fox", "toggle SwitchPlaysWithMale", "toggle SwitchPlaysWithFemale",
            "tap ButtonSaveAndAdd", "type EntryName Bear", "pick PickerGender Man", "tap ButtonSave", "tap ButtonStart"
        };

        [Fact]
        public void StartScreenGoesStraightToAddPlayerWhileThereAreNoPlayers()
        {
            // With no commands, the host is left on the start screen.
            var host = Started();
            var screen = host.Execute("show");
            Assert.Contains("Label: A NAUGHTY PARTY GAME", screen);
            Assert.Contains("Button StartGameButton: LET'S BE NAUGHTY!", screen);
            Assert.StartsWith("== Add player ==", host.Execute("tap StartGameButton"));
        }

        [Fact]
        public void AddPlayerSavesAndGoesBackOrClearsTheFormForAnother()
        {
            var host = Started("tap StartGameButton");
            var screen = Run(host, "type EntryName Fox", "toggle SwitchPlaysWithMale", "tap ButtonSaveAndAdd");
            Assert.StartsWith("== Add player ==", screen);
            // Save-and-add resets the form: an empty name and switches back to their defaults.
            Assert.Equal("Entry EntryName: ", Line(screen, "Entry EntryName"));
            Assert.Equal("Switch SwitchPlaysWithMale: off", Line(screen, "Switch SwitchPlaysWithMale"));

            screen = Run(host, "type EntryName Bear", "pick PickerGender Man", "tap ButtonSave");
            Assert.StartsWith("== ParticipantsPage ==", screen);
            // A single toggle of the male switch gives "Men and Women", so a new player already
            // plays with women and is a Woman unless picked otherwise.
            Assert.Contains("[0] Fox | Woman | Men and Women", screen);
            Assert.Contains("[1] Bear | Man | Women only", screen);
        }

        [Fact]
        public void AddPlayerShowsEachBrokenRuleUnderItsFieldAndSavesNothing()
        {
            // Fox is saved, then the form is reopened, so typing Fox again clashes with a stored
            // name.
            var host = Started("tap StartGameButton", "type EntryName Fox", "tap ButtonSave", "tap ToolbarItemAdd");

            // Saving with an empty name shows the required-name error.
            Assert.Equal("Error EntryName: Name is required.", Line(host.Execute("tap ButtonSave"), "Error EntryName"));
            var screen = host.Execute("type EntryName Fox");
            Assert.Equal("Error EntryName: There is already a participant with this name registered.", Line(screen, "Error EntryName"));
            Assert.Contains("Button ButtonSave: Save (disabled)", screen);

            // The female switch goes off while the male switch was never on, leaving no gender, so
            // both switch errors appear.
            screen = Run(host, "type EntryName Bear", "toggle SwitchPlaysWithFemale");
            Assert.DoesNotContain("Error EntryName", screen);
            Assert.Contains("Error ErrorLabelPlaysWithMale: Must play with at least one gender to be in the game.", screen);
            Assert.Contains("Error ErrorLabelPlaysWithFemale: Must play with at least one gender to be in the game.", screen);
            Assert.Contains("Button ButtonSaveAndAdd: Save and add another (disabled)", screen);

            // Going back without saving keeps Bear out of the list.
            screen = host.Execute("back");
            Assert.DoesNotContain("Bear", screen);
        }

        [Fact]
        public void PlayersAreRemovedOnlyAfterYesAndAreKeptAcrossARestart()
        {
            var host = Started("tap StartGameButton", "type EntryName Fox", "tap ButtonSaveAndAdd", "type EntryName Bear", "tap ButtonSave");

            // Tapping a row only asks; the player stays until the alert is accepted.
            Assert.Contains("Alert: Confirm: Are you sure you want to remove the player Fox? [YES/NO]", host.Execute("tap ListViewParticipants 0"));
            Assert.Contains("[0] Fox | Woman | Women only", host.Execute("cancel"));
            var screen = Run(host, "tap ListViewParticipants 0", "accept");
            Assert.DoesNotContain("Fox", screen);
            Assert.Contains("[0] Bear | Woman | Women only", screen);

            // Same data folder, so Bear must still be listed after the restart.
            var restarted = Started("tap StartGameButton");
            Assert.Contains("[0] Bear | Woman | Women only", restarted.Execute("show"));
        }

        [Fact]
        public void StartNeedsPlayersWhoCanPairAndContinueGoesBackToTheSameTurn()
        {
            var host = Started("tap StartGameButton", "type EntryName Fox", "tap ButtonSave");
            var screen = Run(host, "tap ToolbarItemAdd", "back");
            // The shortage message must appear once, not repeated per player.
            Assert.Single(screen.Split(Environment.NewLine), x => x.Contains("Not enough participants. Must have at least 2 to play the game."));
            Assert.Contains("Button ButtonStart: Start new game (disabled)", screen);
            Assert.DoesNotContain("ButtonContinue", screen);

            // Fox and Bear both play with women only, and Fox is a woman, so neither has a
            // partner.
            screen = Run(host, "tap ToolbarItemAdd", "type EntryName Bear", "pick PickerGender Man", "tap ButtonSave");
            Assert.Contains("Fox: Has no potential matching partners.", screen);
            Assert.Contains("Bear: Has no potential matching partners.", screen);

            // Fox is removed and re-added playing with men only, which makes the pair valid.
            screen = Run(host, "tap ListViewParticipants 0", "accept", "tap ToolbarItemAdd", "type EntryName Fox",
                "toggle SwitchPlaysWithMale", "toggle SwitchPlaysWithFemale", "tap ButtonSave", "tap ButtonStart");
            Assert.StartsWith("== SPICY GAME ==", screen);
            // The turn is captured as doer, task and receiver, to compare after Continue.
            var turn = Line(screen, "Label LabelDoneBy") + Line(screen, "Label LabelGameTask") + Line(screen, "Label LabelDoneTo");

            Assert.Contains("Button ButtonContinue: Continue game", host.Execute("back"));
            screen = host.Execute("tap ButtonContinue");
            Assert.Equal(turn, Line(screen, "Label LabelDoneBy") + Line(screen, "Label LabelGameTask") + Line(screen, "Label LabelDoneTo"));
        }

        [Fact]
        public void GameTimesTheTurnPassesItOnAndChangesTaskAndLevel()
        {
            var host = Started(TwoPlayersInGame);
            var screen = host.Execute("show");
            Assert.Contains("Label LabelCurrentLevel: Naughtiness level: Platonic", screen);
            Assert.Contains("Label LabelDoneBy: Fox", screen);
            Assert.Contains("Label LabelDoneTo: Bear", screen);
            // A fresh turn's timer starts somewhere between 5 and 50 seconds.
            Assert.InRange(Timer(screen), 5, 50);

            // Shortened through the shared service so the waits below finish quickly.
            Locator.Current.GetService<IGameService>().CurrentTurn.Duration = TimeSpan.FromSeconds(10);
            Assert.Contains("Button ButtonPause", host.Execute("tap ButtonStart"));
            screen = host.Execute("tap ButtonPause");
            var paused = Timer(screen);
            Assert.Contains("Button ButtonStart", screen);
            // While paused, a second of waiting leaves the timer unchanged.
            Assert.Equal(paused, Timer(host.Execute("wait 1")));
            screen = host.Execute("tap TapRecognizerTimer");
            Assert.Contains("Button ButtonPause", screen);
            // Tapping the timer resumes it, and the test expects it to have dropped by more than a
            // tenth of a second.
            Assert.InRange(Timer(screen), 0, paused - 0.1);
            screen = host.Execute("wait 6");
            Assert.Contains("Button ButtonNext: Next", screen);
            // Once the timer reaches zero, the Next button appears.
            Assert.Equal(0, Timer(screen));

            // Next swaps the roles, so Bear now acts on Fox.
            screen = host.Execute("tap ButtonNext");
            Assert.Contains("Label LabelDoneBy: Bear", screen);
            Assert.Contains("Label LabelDoneTo: Fox", screen);
            var task = Line(screen, "Label LabelGameTask");
            // A swipe replaces the task but keeps the same doer.
            screen = host.Execute("swipe GestureRecognizerTask");
            Assert.Contains("Label LabelDoneBy: Bear", screen);
            Assert.NotEqual(task, Line(screen, "Label LabelGameTask"));

            Assert.Contains("Naughtiness level: Soft", host.Execute("tap ButtonLevelUp"));
            screen = host.Execute("swipe GestureRecognizerLevelUp");
            Assert.Contains("Naughtiness level: Hard", screen);
            // Hard is the top level, so the up button is disabled there.
            Assert.Contains("ImageButton ButtonLevelUp: arrow_right_white_24.png (disabled)", screen);
            Assert.Contains("Naughtiness level: Soft", host.Execute("swipe GestureRecognizerLevelDown"));
            Assert.Contains("Naughtiness level: Platonic", host.Execute("tap ButtonLevelDown"));
        }

        [Fact]
        public void TimeUpSoundPlaysUnlessSwitchedOffInSettings()
        {
            var host = Started(TwoPlayersInGame);
            var game = Locator.Current.GetService<IGameService>();
            game.CurrentTurn.Duration = TimeSpan.FromSeconds(1);
            Run(host, "tap ButtonStart", "wait 1");
            // The time-up sound is shown as a console line, caught in _output.
            Assert.Contains("Sound: timesup.mp3", _output.ToString());
            // Cleared so the checks below only see new output.
            _output.GetStringBuilder().Clear();
            // Opening and saving settings alone plays no sound.
            Run(host, "tap ToolbarItemSettings", "tap ButtonSave");
            Assert.DoesNotContain("Sound:", _output.ToString());

            Run(host, "tap ButtonNext", "tap ToolbarItemSettings", "toggle SwitchPlayTimeOutSound", "tap ButtonSave");
            // Set again after Next because the new turn has its own duration.
            game.CurrentTurn.Duration = TimeSpan.FromSeconds(1);
            Assert.Contains("Button ButtonNext: Next", Run(host, "tap ButtonStart", "wait 1"));
            Assert.DoesNotContain("Sound:", _output.ToString());
        }

        [Fact]
        public void SettingsPausesTheTurnAndSavingKeepsTheSwitchAndGoesBack()
        {
            var host = Started(TwoPlayersInGame);
            var game = Locator.Current.GetService<IGameService>();
            // Long enough that the turn is still running when settings open.
            game.CurrentTurn.Duration = TimeSpan.FromSeconds(30);
            var turn = Line(host.Execute("tap ButtonStart"), "Label LabelGameTask");

            var screen = host.Execute("tap ToolbarItemSettings");
            Assert.StartsWith("== Settings ==", screen);
            Assert.Contains("Switch SwitchPlayTimeOutSound: on", screen);
            // Opening settings pauses the running turn.
            Assert.Equal(App.Models.TurnStatus.Paused, game.CurrentTurn.Status);

            screen = Run(host, "toggle SwitchPlayTimeOutSound", "tap ButtonSave");
            Assert.StartsWith("== SPICY GAME ==", screen);
            Assert.Equal(turn, Line(screen, "Label LabelGameTask"));
            // Start rather than Pause shows the turn is still paused after coming back.
            Assert.Contains("Button ButtonStart", screen);

            var restarted = Started("tap StartGameButton", "tap ButtonStart", "tap ToolbarItemSettings");
            // The switch turned off before the restart is read back from the saved settings.
            Assert.Contains("Switch SwitchPlayTimeOutSound: off", restarted.Execute("show"));
        }
    }
}
