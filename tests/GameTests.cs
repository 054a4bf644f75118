/*
 * Drives the running Minesweeper game through a shared GameFixture and checks each rule against
 * the board, the game and face states and the physics effect objects. Every test except the first
 * calls Restart, because the "Game" collection gives all tests one fixture and so one game whose
 * state carries over. The tests read the board as a FieldBlock grid indexed [x, y], work out the
 * expected outcome from its values, send mouse or key input through the fixture, and then read the
 * grid and effect lists again. The helpers walk cells row by row, so First picks the topmost, then
 * leftmost, match.
 */
using System.Collections.Generic;
using System.Linq;
using FarseerGames.AdvancedSamplesXNA.EffectScreen;
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using Xunit;
using static MineSweeperChaos.Tests.GameFixture;

namespace MineSweeperChaos.Tests
{
    /// <summary>Each job of the game, played with the mouse and keys in the running game.</summary>
    [Collection("Game")]
    public class GameTests
    {
        /// <summary>
        /// The one fixture shared across the collection; tests reach the game only through it.
        /// </summary>
        private readonly GameFixture g;

        public GameTests(GameFixture fixture)
        {
            g = fixture;
        }

        /// <summary>
        /// Yields every cell row by row: all x for y = 0, then all x for y = 1. Callers that take
        /// First depend on this order.
        /// </summary>
        private static IEnumerable<Point> Cells(FieldBlock[,] board)
        {
            for (int j = 0; j < board.GetLength(1); ++j)
                for (int i = 0; i < board.GetLength(0); ++i)
                    yield return new Point(i, j);
        }

        /// <summary>The cell and its neighbours on the board.</summary>
        private static IEnumerable<Point> Around(FieldBlock[,] board, Point p)
        {
            // Includes p itself, so an inner cell gives 9 points and corner (0,0) gives 4: (0,0),
            // (1,0), (0,1), (1,1).
            return Cells(board).Where(c => System.Math.Abs(c.X - p.X) <= 1 && System.Math.Abs(c.Y - p.Y) <= 1);
        }

        private static bool IsMine(FieldBlock[,] board, Point p)
        {
            return board[p.X, p.Y].value == FieldBlock.FIELD_VALUE_MINE;
        }

        /// <summary>A numbered cell, so that opening it opens it alone.</summary>
        private static Point Number(FieldBlock[,] board, int skip = 0)
        {
            // Skip picks the skip-th numbered cell in row order, so Number(board, 1) is the second
            // one; First throws if there are not enough. A numbered cell is never a mine, so it is
            // also used as a wrong flag.
            return Cells(board).Where(c => board[c.X, c.Y].value >= 1).Skip(skip).First();
        }

        [Fact]
        public void StartsOnHardReadyWithNinetyNineMinesAndRightCounts()
        {
            // Reads the fixture's Start values rather than calling Restart, so this checks the
            // board the game first shows.
            FieldBlock[,] board = g.StartBoard;
            Assert.Equal(30, board.GetLength(0));
            Assert.Equal(16, board.GetLength(1));
            Assert.Equal(99, Cells(board).Count(c => IsMine(board, c)));
            foreach (Point c in Cells(board).Where(c => !IsMine(board, c)))
            {
                // Around includes c, but c is not a mine here, so the count is just its mine
                // neighbours.
                Assert.Equal(Around(board, c).Count(a => IsMine(board, a)), board[c.X, c.Y].value);
            }
            Assert.All(Cells(board), c => Assert.Equal(FieldBlock.FIELD_STATE.CLOSE, board[c.X, c.Y].state));
            Assert.Equal(new Point(498, 317), g.StartBounds.Size);
            Assert.Equal("READY", g.StartState);
            Assert.Equal(99, g.StartRestMines);
        }

        [Fact]
        public void OpeningAZeroFloodsAndStartsPlay()
        {
            g.Restart(HARD);
            FieldBlock[,] board = g.Board();
            Point zero = Cells(board).First(c => board[c.X, c.Y].value == 0);

            // A press let go right of the board, in the frame that the cursor leaves it, opens nothing.
            g.Move(CellPoint(zero));
            // The press begins on the zero cell, so the release that follows is what decides
            // whether anything opens.
            g.Down(1);
            Rectangle bounds = g.On(() => g.Game.Window.ClientBounds);
            // The arguments give an absolute move, then a move of one pixel down and one back up,
            // then a release of button 1.
            Xdo("mousemove", (bounds.X + 492).ToString(), (bounds.Y + 100).ToString(),
                "mousemove_relative", "0", "1", "mousemove_relative", "--", "0", "-1", "mouseup", "1");
            g.Frames(3);
            // The face is back to UP and every cell is still closed, so the release off the board
            // opened nothing.
            Assert.Equal("UP", g.State("smileState"));
            FieldBlock[,] released = g.Board();
            Assert.All(Cells(released), c => Assert.Equal(FieldBlock.FIELD_STATE.CLOSE, released[c.X, c.Y].state));

            g.ClickCell(zero);

            // Models the expected flood with an explicit stack. Every reached cell is added, but
            // only zeros push their neighbours. HashSet.Add returns false on a repeat, so each
            // cell is expanded once and the loop ends.
            HashSet<Point> expected = new HashSet<Point>();
            Stack<Point> todo = new Stack<Point>(new[] { zero });
            while (todo.Count > 0)
            {
                Point p = todo.Pop();
                if (expected.Add(p) && board[p.X, p.Y].value == 0)
                {
                    foreach (Point a in Around(board, p)) todo.Push(a);
                }
            }
            FieldBlock[,] after = g.Board();
            // A cell must be OPEN exactly when the model reached it, so numbered cells on the edge
            // of the flood open and nothing past them does.
            Assert.All(Cells(after), c => Assert.Equal(expected.Contains(c) ? FieldBlock.FIELD_STATE.OPEN : FieldBlock.FIELD_STATE.CLOSE, after[c.X, c.Y].state));
            Assert.Equal("PLAY", g.State("gameState"));
        }

        [Fact]
        public void AMineAfterTheFirstSecondEndsTheGame()
        {
            g.Restart(HARD);
            FieldBlock[,] board = g.Board();
            // A numbered cell is not a mine, so the right-click below places a wrong flag.
            Point wrongFlag = Number(board, 1);
            Point mine = Cells(board).First(c => IsMine(board, c));
            // Opening a number first leaves the READY state. The wait then puts the mine click
            // after gameFinishTimeScore reaches 1.
            g.ClickCell(Number(board));
            g.ClickCell(wrongFlag, 3);
            g.WaitUntil(() => (int)g.F("gameFinishTimeScore") >= 1, 300);
            g.ClickCell(mine);

            Assert.Equal("GAME_OVER", g.State("gameState"));
            Assert.Equal("GAMEOVER", g.State("smileState"));
            FieldBlock[,] after = g.Board();
            Assert.Equal(FieldBlock.FIELD_VALUE_MINE_SELECTED, after[mine.X, mine.Y].value);
            Assert.All(Cells(after).Where(c => IsMine(board, c)), c => Assert.Equal(FieldBlock.FIELD_STATE.OPEN, after[c.X, c.Y].state));
            // The wrong flag is revealed as MINE_MISS, and every real mine is opened.
            Assert.Equal(FieldBlock.FIELD_STATE.OPEN, after[wrongFlag.X, wrongFlag.Y].state);
            Assert.Equal(FieldBlock.FIELD_VALUE_MINE_MISS, after[wrongFlag.X, wrongFlag.Y].value);
        }

        [Fact]
        public void RightClickFlagsAndUnflagsAndTheFreedFlagFalls()
        {
            g.Restart(HARD);
            Point cell = new Point(10, 8);
            g.ClickCell(cell, 3);
            Assert.Equal(FieldBlock.FIELD_STATE.FLAG, g.Board()[cell.X, cell.Y].state);
            Assert.Equal("PLAY", g.State("gameState"));
            Assert.Equal(98, g.RestMines());
            // Single throws unless exactly one flag body exists. The flag is static while its cell
            // is flagged.
            Body flag = g.On(() => g.Effect._flags.Single().Body);
            Assert.True(g.On(() => flag.IsStatic));

            g.ClickCell(cell, 3);
            Assert.Equal(FieldBlock.FIELD_STATE.CLOSE, g.Board()[cell.X, cell.Y].state);
            Assert.Equal(99, g.RestMines());
            float top = g.On(() => flag.Position.Y);
            g.Frames(30);
            // After the unflag the same body must move more than 3 units in Y within 30 frames.
            Assert.True(g.On(() => flag.Position.Y) > top + 3);
        }

        /// <summary>
        /// Holds both buttons together, pressing left then right and releasing right then left,
        /// over one cell.
        /// </summary>
        private void Chord(Point cell)
        {
            g.Move(CellPoint(cell));
            g.Down(1);
            g.Down(3);
            g.Up(3);
            g.Up(1);
        }

        [Fact]
        public void AChordOpensOnlyOnASatisfiedNumberAndItsGrenadeScattersObjects()
        {
            g.Restart(HARD);
            FieldBlock[,] board = g.Board();
            // Needs a number with at least one safe neighbour besides itself, so a chord that
            // works has another cell to open.
            Point number = Cells(board).First(c => board[c.X, c.Y].value >= 1
                && Around(board, c).Count(a => !IsMine(board, a)) > 1);
            List<Point> around = Around(board, number).ToList();
            g.ClickCell(number);
            g.Frames(30);

            Chord(number);
            FieldBlock[,] unsatisfied = g.Board();
            // Only the clicked number is open and no grenade exists, because no mines around it
            // are flagged yet.
            Assert.Equal(1, Cells(unsatisfied).Count(c => unsatisfied[c.X, c.Y].state == FieldBlock.FIELD_STATE.OPEN));
            Assert.Equal(0, g.On(() => g.Effect._grenades.Count));

            // Flags exactly the mines around the number, which satisfies it so the second chord
            // opens every safe neighbour.
            foreach (Point mine in around.Where(a => IsMine(board, a)))
            {
                g.ClickCell(mine, 3);
            }
            Chord(number);
            FieldBlock[,] after = g.Board();
            Assert.All(around.Where(a => !IsMine(board, a)), a => Assert.Equal(FieldBlock.FIELD_STATE.OPEN, after[a.X, a.Y].state));
            Assert.Equal("PLAY", g.State("gameState"));

            // The frame that the grenade goes off, a moving body near it gets a push away from it.
            Vector2 grenade = Vector2.Zero;
            Dictionary<Body, Vector2> velocities = null;
            bool pushed = false;
            // While a grenade exists, the lambda records its position and every body's velocity
            // and returns false. On the first call with no grenade it compares each body's
            // velocity change against that snapshot.
            g.WaitUntil(() =>
            {
                EffectMain effect = g.Effect;
                if (effect._grenades.Count > 0)
                {
                    grenade = effect._grenades.Single().Body.Position;
                    velocities = effect.PhysicsSimulator.BodyList.ToDictionary(b => b, b => b.LinearVelocity);
                    return false;
                }
                // A push is a velocity change longer than 50 with a positive dot product against
                // the body's offset from the grenade, meaning it points away from it.
                pushed = velocities.Any(v => (v.Key.LinearVelocity - v.Value).Length() > 50
                    && Vector2.Dot(v.Key.LinearVelocity - v.Value, v.Key.Position - grenade) > 0);
                return true;
            }, 200);
            Assert.NotNull(velocities);
            Assert.True(pushed);
        }

        [Fact]
        public void OpeningEveryCellButTheMinesClearsTheGame()
        {
            g.Restart(EASY);
            // 81 is the EASY board's 9×9 cell count and caps the loop. Each pass reloads the board
            // and opens the first closed safe cell, and the loop stops once none is left.
            for (int clicks = 0; clicks < 81; ++clicks)
            {
                FieldBlock[,] board = g.Board();
                Point[] closed = Cells(board).Where(c => board[c.X, c.Y].state == FieldBlock.FIELD_STATE.CLOSE && !IsMine(board, c)).ToArray();
                if (closed.Length == 0) break;
                g.ClickCell(closed[0]);
            }
            Assert.Equal("GAME_CLEAR", g.State("gameState"));
            Assert.Equal("GAMECLEAR", g.State("smileState"));
        }

        [Fact]
        public void TheFaceStartsANewGame()
        {
            g.Restart(HARD);
            g.ClickCell(Number(g.Board()));
            // Keeps the old effect object so the restart can be shown to replace it, not reset it.
            EffectMain before = g.On(() => g.Effect);
            Vector2 smile = g.On(() => (Vector2)g.F("game_smile_pos"));
            g.Click(smile + new Vector2(13, 13));

            Assert.Equal("READY", g.State("gameState"));
            Assert.Equal("UP", g.State("smileState"));
            FieldBlock[,] after = g.Board();
            Assert.All(Cells(after), c => Assert.Equal(FieldBlock.FIELD_STATE.CLOSE, after[c.X, c.Y].state));
            Assert.NotSame(before, g.On(() => g.Effect));
            Assert.Equal(0, g.On(() => g.Effect._boxes.Count));
        }

        [Fact]
        public void TheLevelButtonsSwitchBoardMinesAndWindow()
        {
            // Each tuple gives the level, its gameLevel name, board width and height, mine count,
            // and client width and height.
            var levels = new[] { (EASY, "EASY", 9, 9, 10, 162, 205), (NORMAL, "NORMAL", 16, 16, 40, 274, 317), (HARD, "HARD", 30, 16, 99, 498, 317) };
            foreach (var (level, name, width, height, mines, windowWidth, windowHeight) in levels)
            {
                g.Restart(level);
                Assert.Equal(name, g.State("gameLevel"));
                FieldBlock[,] board = g.Board();
                Assert.Equal(new Point(width, height), new Point(board.GetLength(0), board.GetLength(1)));
                Assert.Equal(mines, Cells(board).Count(c => IsMine(board, c)));
                Assert.Equal(mines, g.RestMines());
                Assert.Equal(new Point(windowWidth, windowHeight), g.On(() => g.Game.Window.ClientBounds.Size));
            }
        }

        [Fact]
        public void AnOpenedCellLaunchesABlockOffIt()
        {
            g.Restart(HARD);
            Point cell = Number(g.Board());
            g.ClickCell(cell);
            Body block = g.On(() => g.Effect._boxes.Single().Body);
            // The launched block must get more than 16 units away from this point within the
            // WaitUntil limit.
            Vector2 centre = CellPoint(cell) + new Vector2(3, 3);
            g.WaitUntil(() => Vector2.Distance(block.Position, centre) > 16, 100);
        }

        [Fact]
        public void EveryTenSecondsOpenNumbersAreDugOut()
        {
            g.Restart(HARD);
            FieldBlock[,] board = g.Board();
            g.ClickCell(Cells(board).First(c => board[c.X, c.Y].value == 0));
            FieldBlock[,] before = g.Board();
            g.WaitUntil(() => g.Effect._numbers.Count > 0, 2000);

            FieldBlock[,] after = g.Board();
            // A dug cell keeps its number scaled by -10, so a 3 becomes -30. The count of such
            // cells must equal the number objects.
            Point[] dug = Cells(after).Where(c => before[c.X, c.Y].value >= 1 && after[c.X, c.Y].value == before[c.X, c.Y].value * -10).ToArray();
            Assert.Equal(g.On(() => g.Effect._numbers.Count), dug.Length);
            // numberColor is indexed from 0, so a value of 3 takes numberColor[2].
            Assert.All(dug, c => Assert.Equal(FieldBlock.numberColor[before[c.X, c.Y].value - 1], after[c.X, c.Y].color));
        }

        [Fact]
        public void AMineInTheFirstSecondSurvivesAndBlowsOpenItsSurroundings()
        {
            g.Restart(HARD);
            FieldBlock[,] board = g.Board();
            Point mine = Cells(board).First(c => IsMine(board, c));
            g.ClickCell(mine);
            // Clicked before the first second, the mine becomes MINE_VALUE_BAKUHATUATOTI and the
            // game goes on with one mine effect instead of ending.
            Assert.Equal(FieldBlock.FIELD_VALUE_MINE_BAKUHATUATOTI, g.Board()[mine.X, mine.Y].value);
            Assert.Equal(1, g.On(() => g.Effect._mines.Count));

            g.WaitUntil(() => g.Effect._mines.Count == 0, 300);
            // Two more frames after the mine effect disappears, so the opened cells are read after
            // it is gone.
            g.Frames(2);
            FieldBlock[,] after = g.Board();
            Assert.All(Around(board, mine), a =>
            {
                Assert.Equal(FieldBlock.FIELD_STATE.OPEN, after[a.X, a.Y].state);
                Assert.Equal(new Color(127, 127, 127), after[a.X, a.Y].color);
            });
            // Around includes the clicked mine, so the expected rest count drops by every mine in
            // the 3×3 block, that mine included. With two mines there, it expects 97.
            Assert.Equal(99 - Around(board, mine).Count(a => IsMine(board, a)), g.RestMines());
            Assert.Equal("PLAY", g.State("gameState"));
        }

        [Fact]
        public void ALeftDragMovesAFallingObjectAndOpensNothing()
        {
            g.Restart(HARD);
            Point cell = new Point(12, 6);
            // Flagging then unflagging leaves a freed flag body falling above the cell for the
            // drag to catch.
            g.ClickCell(cell, 3);
            g.ClickCell(cell, 3);
            g.Down(1);
            // The left press over the body creates the pick spring, which the release later
            // removes.
            Assert.NotNull(g.On(() => g.Effect._mousePickSpring));
            Vector2 held = CellPoint(cell) - new Vector2(0, 40);
            g.Move(held);
            g.Frames(80);
            // After 80 frames at the held point, the flag sits within 10 units of the cursor.
            Assert.True(g.On(() => Vector2.Distance(g.Effect._flags.Single().Body.Position, held)) < 10);
            g.Up(1);

            Assert.Null(g.On(() => g.Effect._mousePickSpring));
            FieldBlock[,] after = g.Board();
            Assert.All(Cells(after), c => Assert.Equal(FieldBlock.FIELD_STATE.CLOSE, after[c.X, c.Y].state));
        }

        [Fact]
        public void F1TurnsTheSimulatorViewOnAndOffOncePerPress()
        {
            // Collects four view switches into one array so one assertion can check them all.
            bool[] Views() => g.On(() => new[] { ((FarseerGames.AdvancedSamplesXNA.Components.FrameRateCounter)g.F("frameRateCounter")).View,
                g.Effect.isInfoView, g.Effect.DebugViewEnabled, g.Effect.PhysicsSimulator.EnableDiagnostics });
            Assert.All(Views(), Assert.False);
            bool[] held = null, heldLonger = null;
            // The reads inside the Key callback and the one after it must all be true, so holding
            // F1 does not toggle the views back.
            g.Key("F1", () => { held = Views(); heldLonger = Views(); });
            Assert.All(held.Concat(heldLonger).Concat(Views()), Assert.True);
            g.Key("F1");
            Assert.All(Views(), Assert.False);
        }

        [Fact]
        public void F2DeathlessModeShowsInTheTitleAndSurvivesMines()
        {
            // Deathless mode is switched on before Restart and still holds after it, as the mine
            // click below shows.
            g.Key("F2");
            Assert.Equal("* Mine Sweeper Chaos", g.On(() => g.Game.Window.Title));
            g.Restart(HARD);
            FieldBlock[,] board = g.Board();
            Point mine = Cells(board).First(c => IsMine(board, c));
            g.ClickCell(Number(board));
            g.WaitUntil(() => (int)g.F("gameFinishTimeScore") >= 1, 300);
            g.ClickCell(mine);
            Assert.Equal("PLAY", g.State("gameState"));
            // After the first second the mine still turns to BAKUHATUATOTI and play goes on.
            Assert.Equal(FieldBlock.FIELD_VALUE_MINE_BAKUHATUATOTI, g.Board()[mine.X, mine.Y].value);

            // Pressing F2 again turns the mode off and removes the "* " prefix from the title.
            g.Key("F2");
            Assert.Equal("Mine Sweeper Chaos", g.On(() => g.Game.Window.Title));
        }
    }
}
