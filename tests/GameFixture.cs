using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using FarseerGames.AdvancedSamplesXNA.EffectScreen;
using Microsoft.Xna.Framework;
using Xunit;

namespace MineSweeperChaos.Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Runs one Game1 for all the tests on a thread of its own, as Program runs it, and feeds it
    /// real mouse and key input with xdotool on the display that the tests run on (xvfb-run).
    /// Its state is read through reflection on the game's thread, between two frames.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public const int EASY = 0, NORMAL = 1, HARD = 2;

        /// <summary>Runs the queued reads at the start of a frame, each on a later frame than the one before it.</summary>
        private class Probe : GameComponent
        {
            public ConcurrentQueue<Action> Actions = new ConcurrentQueue<Action>();

            public Probe(Game game) : base(game) { }

            public override void Update(GameTime gameTime)
            {
                for (int n = Actions.Count; n > 0 && Actions.TryDequeue(out Action action); --n)
                {
                    action();
                }
            }
        }

        private Probe _probe;
        private Thread _thread;
        private Exception _gameFailure;

        public Game1 Game;
        public FieldBlock[,] StartBoard;
        public Rectangle StartBounds;
        public string StartState;
        public int StartRestMines;

        public GameFixture()
        {
            _thread = new Thread(() =>
            {
                try
                {
                    Game = new Game1();
                    _probe = new Probe(Game);
                    Game.Components.Add(_probe);
                    Game.Run();
                    Game.Dispose();
                }
                catch (Exception e)
                {
                    _gameFailure = e;
                }
            });
            _thread.Start();
            while (_probe == null && _gameFailure == null)
            {
                Thread.Sleep(10);
            }
            StartBoard = Board();
            StartBounds = On(() => Game.Window.ClientBounds);
            StartState = State("gameState");
            StartRestMines = RestMines();
        }

        public T On<T>(Func<T> read)
        {
            T result = default(T);
            Exception failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                _probe?.Actions.Enqueue(() =>
                {
                    try { result = read(); }
                    catch (Exception e) { failure = e; }
                    done.Set();
                });
                if (_gameFailure != null || !done.Wait(TimeSpan.FromSeconds(20)))
                {
                    throw new Exception("The game stopped answering.", _gameFailure);
                }
            }
            if (failure != null)
            {
                throw new Exception("Reading the game failed.", failure);
            }
            return result;
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                On(() => 0);
            }
        }

        /// <summary>Waits, a frame at a time, until the condition holds on the game's thread.</summary>
        public void WaitUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; !On(condition); ++i)
            {
                Assert.True(i < maxFrames, "The game did not get there in time.");
            }
        }

        /// <summary>A field of Game1. Only on the game's thread: inside On or WaitUntil.</summary>
        public object F(string name)
        {
            return typeof(Game1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Game);
        }

        /// <summary>The physics screen. Only on the game's thread.</summary>
        public EffectMain Effect
        {
            get { return (EffectMain)F("effect"); }
        }

        public string State(string name)
        {
            return On(() => F(name).ToString());
        }

        public int RestMines()
        {
            return On(() => (int)F("game_init_mines") - ((int)F("setFlagCounter") + Effect._flags.Count(flag => flag.Body.IsStatic)));
        }

        /// <summary>A copy of the cells of the board in play.</summary>
        public FieldBlock[,] Board()
        {
            return On(() =>
            {
                FieldBlock[,] blocks = (FieldBlock[,])F("fieldBlock");
                Point size = (Point)F("game_field");
                FieldBlock[,] cells = new FieldBlock[size.X, size.Y];
                for (int i = 0; i < size.X; ++i)
                {
                    for (int j = 0; j < size.Y; ++j)
                    {
                        cells[i, j] = new FieldBlock { state = blocks[i, j].state, value = blocks[i, j].value, color = blocks[i, j].color };
                    }
                }
                return cells;
            });
        }

        public static void Xdo(params string[] args)
        {
            using (Process process = Process.Start("xdotool", args))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// Puts the pointer at a point of the game window. The game sees a jump of the pointer
        /// while a button is held only through the motion that follows it, so a 1 px step there
        /// and back follows the jump.
        /// </summary>
        public void Move(Vector2 point)
        {
            Rectangle bounds = On(() => Game.Window.ClientBounds);
            Xdo("mousemove", ((int)point.X + bounds.X).ToString(), ((int)point.Y + bounds.Y).ToString(),
                "mousemove_relative", "0", "1", "mousemove_relative", "--", "0", "-1");
            Frames(2);
        }

        public void Down(int button)
        {
            Xdo("mousedown", button.ToString());
            Frames(3);
        }

        public void Up(int button)
        {
            Xdo("mouseup", button.ToString());
            Frames(3);
        }

        /// <summary>
        /// A click as a user makes it. A left press that catches a falling object drags it instead,
        /// so the click is made again once the object has gone by.
        /// </summary>
        public void Click(Vector2 point, int button = 1)
        {
            Move(point);
            for (int attempt = 0; ; ++attempt)
            {
                Down(button);
                bool caught = On(() => Effect._mousePickSpring != null);
                Up(button);
                if (!caught)
                {
                    return;
                }
                Assert.True(attempt < 20, "Falling objects kept covering the point.");
                Frames(20);
            }
        }

        /// <summary>A point inside the cell, off its centre.</summary>
        public static Vector2 CellPoint(Point cell)
        {
            return new Vector2(9 + cell.X * 16 + 5, 52 + cell.Y * 16 + 5);
        }

        public void ClickCell(Point cell, int button = 1)
        {
            Click(CellPoint(cell), button);
        }

        /// <summary>A key pressed and held for a few frames, with the pointer over the window.</summary>
        public void Key(string key, Action whileHeld = null)
        {
            Move(new Vector2(100, 30));
            Xdo("keydown", key);
            Frames(3);
            whileHeld?.Invoke();
            Xdo("keyup", key);
            Frames(3);
        }

        /// <summary>Starts a new game with the level button left of the face.</summary>
        public void Restart(int level)
        {
            Vector2 smile = On(() => (Vector2)F("game_smile_pos"));
            Click(new Vector2(smile.X - 7, 15 + 9 * level));
        }

        public void Dispose()
        {
            if (_gameFailure == null)
            {
                On(() => { Game.Exit(); return 0; });
            }
            _thread.Join();
        }
    }
}
