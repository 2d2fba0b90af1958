/*
 * Exercises GameService on a fresh SQLite database. NewGame starts a new data folder, tracks the
 * version, waits for Initialized, then adds the given players in order. The named players fix the
 * pairings: Ann and Cat are women who play only with men, and Bob is a man who plays only with
 * women. So Bob can partner only them, and they only him. The tests cover turn order and pairing,
 * skipping, level bounds and rises, task drawing, participant validation, deletion, and
 * re-importing tasks once per version.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Meltezo.App.Services;
using Spicy.App.Models;
using Spicy.App.Services;
using Xamarin.Essentials;
using Xunit;

namespace Spicy.Tests.Spicy
{
    /// <summary>
    /// The rules of GameService that turns, levels and the start of a game rest on.
    /// </summary>
    public class GameRulesTests
    {
        private static async Task<GameService> NewGame(params (string Name, Gender Gender, bool Men, bool Women)[] players)
        {
            TestSetup.NewDataFolder();
            // Records this launch; the last test shows the task import depends on version
            // tracking.
            VersionTracking.Track();
            var game = new GameService(new SQLiteAsyncDatabase("SpicyData.db"));
            // Setup must finish before participants are added or turns drawn.
            await game.Initialized;
            foreach (var (name, gender, men, women) in players)
            {
                await game.AddParticipant(new Participant { Id = Guid.NewGuid(), Name = name, Gender = gender, PlaysWithMen = men, PlaysWithWomen = women });
            }
            return game;
        }

        private static readonly (string, Gender, bool, bool) Ann = ("Ann", Gender.Female, true, false);
        private static readonly (string, Gender, bool, bool) Bob = ("Bob", Gender.Male, false, true);
        private static readonly (string, Gender, bool, bool) Cat = ("Cat", Gender.Female, true, false);

        [Fact]
        public async Task TurnsPassInListOrderToPartnersWhoPlayWithEachOther()
        {
            var game = await NewGame(Ann, Bob, Cat);
            // Four turns over three players wrap around: Ann, Bob, Cat, then Ann again.
            var turns = Enumerable.Range(0, 4).Select(_ => game.DoNextTurn()).ToList();

            Assert.Equal(new[] { "Ann", "Bob", "Cat", "Ann" }, turns.Select(x => x.DoneBy.Name));
            Assert.All(turns, turn =>
            {
                Assert.NotSame(turn.DoneBy, turn.DoneTo);
                // Each partner's gender must be in the other's PlaysWith list, checked both ways.
                Assert.Contains(turn.DoneTo.Gender, turn.DoneBy.PlaysWith.Value);
                Assert.Contains(turn.DoneBy.Gender, turn.DoneTo.PlaysWith.Value);
            });
            Assert.Equal(new[] { 0, 1, 2, 3 }, game.Turns.Select(x => x.Position));
        }

        [Fact]
        public async Task SkipKeepsThePlayerAndDrawsAnotherTask()
        {
            var game = await NewGame(Ann, Bob);
            var first = game.DoNextTurn();
            // Retrying marks the previous turn Skipped, keeps the same player, draws a different
            // task and becomes CurrentTurn.
            var retry = game.DoRetryTurn();

            Assert.Equal(TurnStatus.Skipped, first.Status);
            Assert.Same(first.DoneBy, retry.DoneBy);
            Assert.NotEqual(first.Task.Id, retry.Task.Id);
            Assert.Same(retry, game.CurrentTurn);
        }

        [Fact]
        public async Task LevelStaysInBoundsAndRisesAfterTwiceAsManyTurnsAsPlayers()
        {
            var game = await NewGame(Ann, Bob);
            // The requested level is clamped into 0 to 2, for both -1 and 5.
            Assert.Equal(0, game.DoChangeLevel(-1).Task.Level);
            Assert.Equal(2, game.DoChangeLevel(5).Task.Level);
            Assert.Equal(2, game.CurrentLevel);

            // A new game starts counting again.
            game.Reset();
            // One turn is taken and then reset, so the count below must start from zero.
            game.DoNextTurn();
            game.Reset();
            var levels = Enumerable.Range(0, 5).Select(_ => game.DoNextTurn().Task.Level).ToArray();
            // With two players the level rises after 2 × 2 = 4 turns: turns one to four are at
            // level 0, the fifth at level 1.
            Assert.Equal(new[] { 0, 0, 0, 0, 1 }, levels);
            Assert.Equal(1, game.CurrentLevel);
        }

        [Fact]
        public async Task TasksAreDrawnAtTheLevelForTheGendersOfBothPlayers()
        {
            var game = await NewGame(("Dan", Gender.Male, true, false), ("Eli", Gender.Male, true, false));
            // Tuple items are evaluated left to right, so CurrentLevel is read after each draw.
            // Retries also advance the level, which must pass through 0, 1 and 2 within thirty
            // draws.
            var draws = Enumerable.Range(0, 30).Select(_ => (game.DoRetryTurn().Task, game.CurrentLevel)).ToList();

            Assert.All(draws, draw => Assert.True(draw.Task.Level == draw.CurrentLevel && draw.Task.CanBeDoneByMen && draw.Task.CanBeDoneToMen, draw.Task.Description));
            Assert.Equal(new[] { 0, 1, 2 }, draws.Select(x => x.CurrentLevel).Distinct());
        }

        [Fact]
        public async Task ValidateParticipantsNeedsTwoPlayersEachWithAPossiblePartner()
        {
            var game = await NewGame(Ann);
            // One player fails the minimum-count rule.
            Assert.Equal("Participants: Not enough participants. Must have at least 2 to play the game.", game.ValidateParticipants().AllErrors());

            await game.AddParticipant(new Participant { Id = Guid.NewGuid(), Name = "Dan", Gender = Gender.Male, PlaysWithMen = true });
            // Ann wants men, but Dan wants only men, so neither has a partner. The errors come in
            // participant order, joined by newlines, and DoNextTurn returns null while invalid.
            Assert.Equal("Ann: Has no potential matching partners." + Environment.NewLine + "Dan: Has no potential matching partners.",
                game.ValidateParticipants().AllErrors());
            Assert.Null(game.DoNextTurn());

            await game.DeleteParticipant(game.GetParticipantByName("Dan"));
            // Bob plays with women and Ann with men, so the pair is valid.
            await game.AddParticipant(new Participant { Id = Guid.NewGuid(), Name = "Bob", Gender = Gender.Male, PlaysWithWomen = true });
            Assert.True(game.ValidateParticipants().IsValid);
        }

        [Fact]
        public async Task DeleteAllParticipantsEmptiesTheListAndTheStoreAndEndsTheGame_EvenWhenAlreadyEmpty()
        {
            var game = await NewGame(Ann, Bob);
            game.DoNextTurn();

            await game.DeleteAllParticipants();
            // A second call on an already empty list must not throw.
            await game.DeleteAllParticipants();

            Assert.Equal(0, game.ParticipantsCount);
            Assert.Null(game.CurrentTurn);
            // A new repository over a new database object reads the table itself, proving the rows
            // were deleted from the store.
            Assert.Equal(0, await new SQLiteRepository<Participant>(new SQLiteAsyncDatabase("SpicyData.db")).Query.CountAsync());
        }

        [Fact]
        public async Task TasksAreImportedAgainOnlyOnTheFirstLaunchOfAVersion()
        {
            var game = await NewGame();
            var database = new SQLiteAsyncDatabase("SpicyData.db");
            var tasks = new SQLiteRepository<GameTask>(database);
            var imported = await tasks.Query.CountAsync();
            // The first launch imports every entry of Tasks.json.
            Assert.Equal(JArrayLength(), imported);
            // Removing the level-2 tasks shows whether a relaunch imports them again.
            var removed = await database.Connection.ExecuteAsync("DELETE FROM GameTask WHERE Level = ?", 2);

            async Task<int> Launch()
            {
                VersionTracking.Track();
                await new GameService(database).Initialized;
                return await tasks.Query.CountAsync();
            }

            // A relaunch of the same version leaves the reduced count.
            Assert.Equal(imported - removed, await Launch());
            // Overwriting the stored version list makes the next Track treat the running version
            // as a first launch, so the full set returns.
            Preferences.Set("VersionTracking.Versions", "0.9");
            Assert.Equal(imported, await Launch());
        }

        /// <summary>
        /// Counts the entries in the Tasks.json copied beside the test binaries.
        /// </summary>
        private static int JArrayLength() =>
            Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Tasks.json"))).Count;
    }
}
