/*
 * Runs a Minesweeper board on the XNA game loop and adds a physics object to a separate effect
 * screen for each reveal, flag, blown mine, chord and dug number. ReadyMine sets the level's size,
 * mine count and screen layout, lays mines and neighbour counts into the shared fieldBlock grid,
 * and replaces the physics screen. Update turns mouse and key edges into presses, chords, flags
 * and openings through FieldOpen, then applies blast positions that the effect screen lists in
 * _mineExplodedVecs, and tests for a clear. Draw paints board, counters and face from the same
 * grid, and while playing it also advances the timer and digs numbers out of open cells every ten
 * seconds. LoadContent must call ReadyMine before the first frame, since Update and Draw use
 * effect and the level fields without checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using FarseerGames.AdvancedSamplesXNA.ScreenSystem;
using FarseerGames.AdvancedSamplesXNA.Components;
using FarseerGames.AdvancedSamplesXNA.EffectScreen;

namespace MineSweeperChaos
{
    /// <summary>
    /// Holds all game state in fields that Update, Draw, FieldOpen and ReadyMine read and change in
    /// turn; the moving objects live in the effect screen's lists.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Size of the fieldBlock array, matching the largest level (HARD is 30 by 16); smaller
        /// levels use only the top-left part bounded by game_field.
        /// </summary>
        private const int MAXFIELD_X = 30;
        private const int MAXFIELD_Y = 16;
        /// <summary>
        /// Mine counts per level. ReadyMine places exactly this many, and its retry loop ends
        /// because each count is below the cell count: 10 of 81, 40 of 256, 99 of 480.
        /// </summary>
        private const int MINES_EASY = 10;      //  10
        private const int MINES_NORMAL = 40;    //  40
        private const int MINES_HARD = 99;      //  99
        /// <summary>
        /// Pixel side of one square cell; every screen-to-cell conversion divides by it and every
        /// cell-to-screen conversion multiplies by it.
        /// </summary>
        private const int FIELD_BLOCK_SIZE = 16;
        /// <summary>
        /// Side of the square hit box of the face button, measured from game_smile_pos; tests use
        /// the inclusive range pos to pos + 25.
        /// </summary>
        private const int SMILE_BUTTON_SIZE = 26;

        /// <summary>
        /// Board sizes as columns (X) by rows (Y), copied into game_field by ReadyMine.
        /// </summary>
        private Point FIELD_EASY    = new Point(9, 9);
        private Point FIELD_NORMAL  = new Point(16, 16);
        private Point FIELD_HARD    = new Point(30, 16);

        /// <summary>
        /// Top-left pixel of the face button per level; the three level buttons are hit-tested and
        /// lit a few pixels to its left.
        /// </summary>
        private Vector2 SMILE_POS_EASY      = new Vector2(68, 12);
        private Vector2 SMILE_POS_NORMAL    = new Vector2(124, 12);
        private Vector2 SMILE_POS_HARD      = new Vector2(236, 12);

        /// <summary>
        /// Top-left pixel of the leftmost of the three timer digits per level.
        /// </summary>
        private Vector2 TIMER_POS_EASY      = new Vector2(107, 13);
        private Vector2 TIMER_POS_NORMAL    = new Vector2(219, 13);
        private Vector2 TIMER_POS_HARD      = new Vector2(443, 13); 

        /// <summary>
        /// Horizontal step between counter digits; the level-button hit test in Update also uses it
        /// as a vertical pixel offset.
        /// </summary>
        private const int NUMBER_SIZE_WIDTH = 13;

        /// <summary>
        /// Pixel of the top-left corner of cell (0,0). A mouse at (100, 80) maps to cell
        /// ((100-9)/16, (80-52)/16) = (5, 1).
        /// </summary>
        private Vector2 FIELD_ZERO_POS      = new Vector2(9, 52);
        /// <summary>
        /// Top-left pixel of the leftmost remaining-mines digit.
        /// </summary>
        private Vector2 REST_MINES_POS      = new Vector2(14, 13);

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Level fields set together by ReadyMine; game_field bounds every board loop and every
        /// on-board rectangle test.
        /// </summary>
        private Point game_field;
        private Vector2 game_smile_pos;
        private Vector2 game_timer_pos;
        private int game_init_mines;
        /// <summary>
        /// Mines accounted for apart from standing flags: each blown mine and each unopened mine
        /// caught in a blast adds one. ReadyMine sets it back to 0.
        /// </summary>
        private int setFlagCounter = 0;
        /// <summary>
        /// TotalGameTime at the moment the game went from READY to PLAY.
        /// </summary>
        private TimeSpan gameStartTimeLine;
        /// <summary>
        /// Whole seconds played, refreshed by Draw while PLAY and left unchanged after the game
        /// ends. It also gates losing: while it is 0, until Draw has counted one full second, a
        /// mine or wrong flag explodes or reopens instead of ending the game.
        /// </summary>
        private int gameFinishTimeScore = 0;
        /// <summary>
        /// Tens digit of the timer seen at the last PLAY draw; a change of it triggers a dig.
        /// </summary>
        private int lastTenplaceNumber = 0;
        /// <summary>
        /// Set from a frame with both buttons held and cleared when the cursor leaves the board or
        /// the press ends; it drives the chord in Update and the pressed-neighbour look in Draw.
        /// </summary>
        private bool isAroundPress = false; 

        /// <summary>
        /// Allocated at full size once; LoadContent fills it and ReadyMine re-inits every cell, so
        /// leftovers of a larger level never show on a smaller one.
        /// </summary>
        private FieldBlock[,] fieldBlock = new FieldBlock[MAXFIELD_X, MAXFIELD_Y];
        /// <summary>
        /// One generator shared by mine layout, digging and the cursor nudge in FieldOpen.
        /// </summary>
        private Random rand = new Random();

        //  Ready, Play, GameOver, GameClear
        private enum GAME_STATE { READY, PLAY, GAME_OVER, GAME_CLEAR };
        private enum GAME_LEVEL { EASY, NORMAL, HARD };
        /// <summary>
        /// UP is idle, DOWN means the face is held, SURPRISE means the left button is held on the
        /// board, and the last two are end faces.
        /// </summary>
        private enum SMILE_STATE { UP, DOWN, SURPRISE, GAMEOVER, GAMECLEAR }

        /// <summary>
        /// Level of the first game, started from LoadContent.
        /// </summary>
        private GAME_LEVEL init_game_level = GAME_LEVEL.HARD;

        /// <summary>
        /// Mouse snapshot taken in Update and reused by Draw for the pressed cell and the chord
        /// highlight.
        /// </summary>
        private MouseState mouseState;
        /// <summary>
        /// Either button down this frame and the frame before; comparing the two gives press and
        /// release edges.
        /// </summary>
        private bool nowMouseButtonPushed;
        private bool lastMouseButtonPushed;

        /// <summary>
        /// Edge detection for F1; isSimulatorView toggles the frame counter and the physics
        /// screen's info and debug views.
        /// </summary>
        private bool nowViewKeyPushed;
        private bool lastViewKeyPushed;
        private bool isSimulatorView;

        /// <summary>
        /// Edge detection for F2; isDeathlessMode keeps mines and wrong flags from ending the game
        /// and marks the window title.
        /// </summary>
        private bool nowDebugKeyPushed;
        private bool lastDebugKeyPushed;
        private bool isDeathlessMode = false;

        /// <summary>
        /// Component that hosts the physics screen, so base.Update and base.Draw run it.
        /// </summary>
        private ScreenManager _screenManager;
        /// <summary>
        /// Physics screen replaced on each ReadyMine; Game1 adds blocks, flags, mines, grenades and
        /// numbers to its lists and reads blast positions back from it.
        /// </summary>
        private EffectMain effect;

        /// <summary>
        /// Drawable component shown only in simulator view.
        /// </summary>
        private FrameRateCounter frameRateCounter;

        /// <summary>
        /// Background of the current level; its size also sets the window size in ReadyMine.
        /// </summary>
        private Texture2D background_texture;
        private Texture2D background_easy;
        private Texture2D background_normal;
        private Texture2D background_hard;

        /// <summary>
        /// Cell images for revealed numbers, mine states, and open, closed and flagged cells.
        /// </summary>
        private Texture2D field_number_1;
        private Texture2D field_number_2;
        private Texture2D field_number_3;
        private Texture2D field_number_4;
        private Texture2D field_number_5;
        private Texture2D field_number_6;
        private Texture2D field_number_7;
        private Texture2D field_number_8;
        private Texture2D field_bomb_black;
        private Texture2D field_bomb_red;
        private Texture2D field_bomb_miss;
        private Texture2D field_open;
        private Texture2D field_close;
        private Texture2D field_flag;

        /// <summary>
        /// Counter digit images for DrawNumber; number_minus is drawn for any value outside 0 to 9.
        /// </summary>
        private Texture2D number_0;
        private Texture2D number_1;
        private Texture2D number_2;
        private Texture2D number_3;
        private Texture2D number_4;
        private Texture2D number_5;
        private Texture2D number_6;
        private Texture2D number_7;
        private Texture2D number_8;
        private Texture2D number_9;
        private Texture2D number_minus;

        /// <summary>
        /// Face images, one per SMILE_STATE.
        /// </summary>
        private Texture2D smile_up;
        private Texture2D smile_down;
        private Texture2D smile_surprise;
        private Texture2D smile_gameover;
        private Texture2D smile_gameclear;

        /// <summary>
        /// Marker drawn over the level button of the current level.
        /// </summary>
        private Texture2D button_active;

        /// <summary>
        /// Current face, game phase and level; phase and face are reset by ReadyMine.
        /// </summary>
        private SMILE_STATE smileState;
        private GAME_STATE gameState;
        private GAME_LEVEL gameLevel;

		public Game1()
		{
			// Components added here are updated in base.Update and drawn in base.Draw, after this
			// class's own sprite batch has ended.
			graphics = new GraphicsDeviceManager(this);

			this.IsMouseVisible = true;
			graphics.IsFullScreen = false;

			_screenManager = new ScreenManager(this);
			this.Components.Add(_screenManager);

			graphics.SynchronizeWithVerticalRetrace = false;
			// A fixed 10 ms step with vsync off asks for 100 updates per second; the window size
			// is set later by ReadyMine from the background.
			this.TargetElapsedTime = new TimeSpan(0, 0, 0, 0, 10);
			this.IsFixedTimeStep = true;

			frameRateCounter = new FrameRateCounter(_screenManager);
			// DrawOrder 101 places the counter after drawable components with a lower order, such
			// as the screen manager if it keeps a default order.
			frameRateCounter.DrawOrder = 101;
			this.Components.Add(frameRateCounter);

            //      画面サイズは背景サイズで行う。
		}

		protected override void Initialize()
		{
			// Commits the constructor's graphics settings before base.Initialize, which goes on to
			// call LoadContent.
			graphics.ApplyChanges();

			base.Initialize();
		}

		/// <summary>
		/// Loads every texture, then builds the cells and starts the first game. The order matters:
		/// ReadyMine reads the background's size and calls init on every cell, so both must exist
		/// first.
		/// </summary>
		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);

            background_easy = Content.Load<Texture2D>("Content/Game/background_easy");
            background_normal = Content.Load<Texture2D>("Content/Game/background_normal");
            background_hard = Content.Load<Texture2D>("Content/Game/background_hard");

            field_number_1 = Content.Load<Texture2D>("Content/Game/field_number_1");
            field_number_2 = Content.Load<Texture2D>("Content/Game/field_number_2");
            field_number_3 = Content.Load<Texture2D>("Content/Game/field_number_3");
            field_number_4 = Content.Load<Texture2D>("Content/Game/field_number_4");
            field_number_5 = Content.Load<Texture2D>("Content/Game/field_number_5");
            field_number_6 = Content.Load<Texture2D>("Content/Game/field_number_6");
            field_number_7 = Content.Load<Texture2D>("Content/Game/field_number_7");
            field_number_8 = Content.Load<Texture2D>("Content/Game/field_number_8");
            field_bomb_black = Content.Load<Texture2D>("Content/Game/field_bomb_black");
            field_bomb_red = Content.Load<Texture2D>("Content/Game/field_bomb_red");
            field_bomb_miss = Content.Load<Texture2D>("Content/Game/field_bomb_miss");
            field_open = Content.Load<Texture2D>("Content/Game/field_open");
            field_close = Content.Load<Texture2D>("Content/Game/field_close");
            field_flag = Content.Load<Texture2D>("Content/Game/field_flag");

            number_0 = Content.Load<Texture2D>("Content/Game/number_0");
            number_1 = Content.Load<Texture2D>("Content/Game/number_1");
            number_2 = Content.Load<Texture2D>("Content/Game/number_2");
            number_3 = Content.Load<Texture2D>("Content/Game/number_3");
            number_4 = Content.Load<Texture2D>("Content/Game/number_4");
            number_5 = Content.Load<Texture2D>("Content/Game/number_5");
            number_6 = Content.Load<Texture2D>("Content/Game/number_6");
            number_7 = Content.Load<Texture2D>("Content/Game/number_7");
            number_8 = Content.Load<Texture2D>("Content/Game/number_8");
            number_9 = Content.Load<Texture2D>("Content/Game/number_9");
            number_minus = Content.Load<Texture2D>("Content/Game/number_minus");

            smile_up = Content.Load<Texture2D>("Content/Game/smile_up");
            smile_down = Content.Load<Texture2D>("Content/Game/smile_down");
            smile_surprise = Content.Load<Texture2D>("Content/Game/smile_surprise");
            smile_gameover = Content.Load<Texture2D>("Content/Game/smile_gameover");
            smile_gameclear = Content.Load<Texture2D>("Content/Game/smile_gameclear");
            button_active = Content.Load<Texture2D>("Content/Game/button_active");
            
            // Every slot of the 30 by 16 array gets a FieldBlock, even when the level is smaller,
            // because ReadyMine inits all of them.
            for (int i = 0; i < MAXFIELD_X; ++i)
            {
                for (int j = 0; j < MAXFIELD_Y; ++j)
                {
                    fieldBlock[i, j] = new FieldBlock();
                }
            }

            gameLevel = init_game_level;
            isDeathlessMode = false;
            // Creates the first physics screen, which Update and Draw use without a null check.
            ReadyMine(gameLevel);
		}

		protected override void UnloadContent()
		{
		}

		protected override void Update(GameTime gameTime)
		{
			// Components update first, so whatever the effect screen adds to _mineExplodedVecs in
			// this step is already there when the blast step below drains the list in the same
			// frame.
			base.Update(gameTime);

            // Saving the last state before reading the new one gives edges: now and not last is a
            // press, last and not now is a release.
            lastMouseButtonPushed = nowMouseButtonPushed;
            mouseState = Mouse.GetState();
            nowMouseButtonPushed = (mouseState.LeftButton == ButtonState.Pressed || mouseState.RightButton == ButtonState.Pressed);

            // Integer division truncates toward zero, so pixels up to 15 left of or above the
            // board also give 0. Every use of this cell below sits inside a test that the cursor
            // is on the board.
            Point fieldMousePos = new Point((mouseState.X - (int)FIELD_ZERO_POS.X) / FIELD_BLOCK_SIZE, (mouseState.Y - (int)FIELD_ZERO_POS.Y) / FIELD_BLOCK_SIZE);

            KeyboardState ks = Keyboard.GetState();

            //  視覚化モードの切り替え（単一 F1キー）
            lastViewKeyPushed = nowViewKeyPushed;
            nowViewKeyPushed = (ks.IsKeyDown(Keys.F1));
            //  このとき　kn.IsKeyDown(Keys.F1) は、実行中に一定期間押され続けるので連続で二回起動することが有る（失敗）。
            if (nowViewKeyPushed && !lastViewKeyPushed)
            {
                isSimulatorView = !isSimulatorView;
            }

            // Applied every frame, so the counter and the physics screen's views and diagnostics
            // follow the toggle above.
            frameRateCounter.View = isSimulatorView;
            effect.isInfoView = isSimulatorView;
            effect.DebugViewEnabled = isSimulatorView;
            effect.PhysicsSimulator.EnableDiagnostics = isSimulatorView;

            //  不死身モードの切り替え（単一 F2キー）
            lastDebugKeyPushed = nowDebugKeyPushed;
            nowDebugKeyPushed = (ks.IsKeyDown(Keys.F2));
            if (nowDebugKeyPushed && !lastDebugKeyPushed)
            {
                isDeathlessMode = !isDeathlessMode;
            }
 
            // While a button stays held, leaving the face drops DOWN and leaving the board drops
            // SURPRISE, so a release elsewhere neither restarts nor opens a cell.
            if (nowMouseButtonPushed && lastMouseButtonPushed)  //  playstate の中に入れては駄目です（２回出る）
            {
                if (smileState == SMILE_STATE.DOWN)
                {
                    if (game_smile_pos.X <= mouseState.X && mouseState.X <= game_smile_pos.X + SMILE_BUTTON_SIZE - 1
                        && game_smile_pos.Y <= mouseState.Y && mouseState.Y <= game_smile_pos.Y + SMILE_BUTTON_SIZE - 1)
                    { }
                    else
                    {
                        smileState = SMILE_STATE.UP;
                    }
                }

                if (smileState == SMILE_STATE.SURPRISE)
                {
                    if (FIELD_ZERO_POS.X <= mouseState.X && mouseState.X <= FIELD_ZERO_POS.X + game_field.X * FIELD_BLOCK_SIZE - 1
                        && FIELD_ZERO_POS.Y <= mouseState.Y && mouseState.Y <= FIELD_ZERO_POS.Y + game_field.Y * FIELD_BLOCK_SIZE - 1)
                    { }
                    else
                    {
                        smileState = SMILE_STATE.UP;
                    }
                }
            }
            // Both buttons held over two frames starts a chord.
            if (nowMouseButtonPushed && lastMouseButtonPushed && mouseState.LeftButton == ButtonState.Pressed && mouseState.RightButton == ButtonState.Pressed)
            {
                isAroundPress = true;
            }
            else
            {
                //  左　または　右　の押しっぱなしのとき
                if (FIELD_ZERO_POS.X <= mouseState.X && mouseState.X <= FIELD_ZERO_POS.X + game_field.X * FIELD_BLOCK_SIZE - 1
                    && FIELD_ZERO_POS.Y <= mouseState.Y && mouseState.Y <= FIELD_ZERO_POS.Y + game_field.Y * FIELD_BLOCK_SIZE - 1)
                {
                    // The chord fires on the release frame after a chord press, or on each frame
                    // that exactly one button is still held after it; the XOR picks out the
                    // one-button case.
                    if ((!nowMouseButtonPushed && lastMouseButtonPushed && isAroundPress)
                     || (nowMouseButtonPushed && lastMouseButtonPushed && (mouseState.LeftButton == ButtonState.Pressed) ^ (mouseState.RightButton == ButtonState.Pressed) && isAroundPress))
                    {
                        // Only an open numbered cell, 1 to 8, can be chorded.
                        if (fieldBlock[fieldMousePos.X, fieldMousePos.Y].state == FieldBlock.FIELD_STATE.OPEN
                            && 1 <= fieldBlock[fieldMousePos.X, fieldMousePos.Y].value && fieldBlock[fieldMousePos.X, fieldMousePos.Y].value <= 8)
                        {
                            // Counts known mines in the 3x3: flags plus open cells that are mines
                            // or blast spots. The centre is an open number, so it never counts.
                            // Example: a 2 beside one flag and one blown mine gives count 2, and
                            // the rest open.
                            int count = 0;
                            bool openFlag = false;
                            foreach (Point pos in getAround9PosList(fieldMousePos))
                            {
                                if (fieldBlock[pos.X, pos.Y].state == FieldBlock.FIELD_STATE.FLAG
                                    || (fieldBlock[pos.X, pos.Y].state == FieldBlock.FIELD_STATE.OPEN
                                        && (fieldBlock[pos.X, pos.Y].value == FieldBlock.FIELD_VALUE_MINE_BAKUHATUATOTI
                                        || fieldBlock[pos.X, pos.Y].value == FieldBlock.FIELD_VALUE_MINE)))
                                {
                                    count++;
                                }
                            }
                            // When the marks match the number, each closed neighbour goes through
                            // FieldOpen with its usual mine handling. Opened cells are no longer
                            // CLOSE, so later frames of the same chord open nothing more.
                            if (count == fieldBlock[fieldMousePos.X, fieldMousePos.Y].value)
                            {
                                //  周囲に爆弾以外の開いていないブロックがあれば、表示する。
                                foreach (Point pos in getAround9PosList(fieldMousePos))
                                {
                                    if (fieldBlock[pos.X, pos.Y].state == FieldBlock.FIELD_STATE.CLOSE)
                                    {
                                        FieldOpen(pos);
                                        openFlag = true;
                                    }
                                }
                                // A grenade at the cursor spawns only when the chord opened
                                // something; its timeout is handed to the physics screen.
                                if (openFlag)
                                {
                                    Grenade grenade = new Grenade(new Vector2(mouseState.X, mouseState.Y), effect.PhysicsSimulator);
                                    grenade.Load();
                                    grenade.OnTimeout += new Grenade.TimeoutDelegate(effect.Grenade_OnTimeout);
                                    effect._grenades.Add(grenade);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other button state over the board ends the chord.
                        isAroundPress = false;
                    }
                }
                else
                {
                    // Leaving the board also ends the chord.
                    isAroundPress = false;
                }
            }
            // Press edge. It is ignored while effect._mousePickSpring is set, so that press does
            // not act on the board or buttons.
            if (nowMouseButtonPushed && !lastMouseButtonPushed)
            {
                if (effect._mousePickSpring == null)
                {
                    //  LEVEL 変更
                    if (game_smile_pos.X - 9 <= mouseState.X && mouseState.X <= game_smile_pos.X - 4)
                    {
                        if (NUMBER_SIZE_WIDTH <= mouseState.Y && mouseState.Y <= NUMBER_SIZE_WIDTH + 5)
                        {
                            ReadyMine(GAME_LEVEL.EASY);
                        }
                        else if (NUMBER_SIZE_WIDTH * 2 - 4 <= mouseState.Y && mouseState.Y <= NUMBER_SIZE_WIDTH * 2 - 4 + 5)
                        {
                            ReadyMine(GAME_LEVEL.NORMAL);
                        }
                        else if (NUMBER_SIZE_WIDTH * 2 + 5 <= mouseState.Y && mouseState.Y <= NUMBER_SIZE_WIDTH * 2 + 5 + 5)
                        {
                            ReadyMine(GAME_LEVEL.HARD);
                        }
                    }

                    // Pressing the face only shows DOWN; the restart waits for the release.
                    if (game_smile_pos.X <= mouseState.X && mouseState.X <= game_smile_pos.X + SMILE_BUTTON_SIZE - 1
                        && game_smile_pos.Y <= mouseState.Y && mouseState.Y <= game_smile_pos.Y + SMILE_BUTTON_SIZE - 1)
                    {
                        smileState = SMILE_STATE.DOWN;
                    }
                    else if ((gameState == GAME_STATE.READY || gameState == GAME_STATE.PLAY)
                        && (FIELD_ZERO_POS.X <= mouseState.X && mouseState.X <= FIELD_ZERO_POS.X + game_field.X * FIELD_BLOCK_SIZE - 1
                            && FIELD_ZERO_POS.Y <= mouseState.Y && mouseState.Y <= FIELD_ZERO_POS.Y + game_field.Y * FIELD_BLOCK_SIZE - 1))
                    {
                        // Left shows the surprised face; the cell opens on release.
                        if (mouseState.LeftButton == ButtonState.Pressed)
                        {
                            smileState = SMILE_STATE.SURPRISE;
                        }
                        else if (mouseState.RightButton == ButtonState.Pressed)
                        {
                            // A right click on a closed cell flags it and drops a flag object at
                            // the cursor. A right click in READY also starts the clock, with the
                            // score at 0.
                            if (fieldBlock[fieldMousePos.X, fieldMousePos.Y].state == FieldBlock.FIELD_STATE.CLOSE)
                            {
                                //  ready に　flag は置けない（初めの一手になった時点で GAMSTATEが READY から PLAY に変わるので、
                                //  mouseState.state が close に戻って、ブロックに flag をかけることはできる）
                                if (gameState == GAME_STATE.READY)
                                {
                                    gameState = GAME_STATE.PLAY;
                                    gameStartTimeLine = gameTime.TotalGameTime;
                                    gameFinishTimeScore = (int)(gameTime.TotalGameTime - gameStartTimeLine).TotalSeconds;
                                }
                                fieldBlock[fieldMousePos.X, fieldMousePos.Y].state = FieldBlock.FIELD_STATE.FLAG;
                                // The flag is a physics object; the remaining-mines counter counts
                                // those still static.
                                ObjectFlag flag = new ObjectFlag(new Vector2(mouseState.X, mouseState.Y));
                                flag.Load(_screenManager.GraphicsDevice, effect.PhysicsSimulator, _screenManager.ContentManager);
                                effect._flags.Add(flag);
                            }
                            else if (fieldBlock[fieldMousePos.X, fieldMousePos.Y].state == FieldBlock.FIELD_STATE.FLAG)
                            {
                                // Removing a flag frees its physics body to fall rather than
                                // deleting it. The body stays in effect._flags, but the rest-mine
                                // counter counts only the flags still standing.
                                fieldBlock[fieldMousePos.X, fieldMousePos.Y].state = FieldBlock.FIELD_STATE.CLOSE;
                                for (int i = 0; i < effect._flags.Count; ++i)
                                {
                                    // A flag is matched to this cell by mapping its current
                                    // position back through FIELD_ZERO_POS and FIELD_BLOCK_SIZE,
                                    // so a flag that has moved off its cell is not matched.
                                    if (fieldMousePos.X == (int)((effect._flags[i]._position.X - FIELD_ZERO_POS.X) / FIELD_BLOCK_SIZE)
                                     && fieldMousePos.Y == (int)((effect._flags[i]._position.Y - FIELD_ZERO_POS.Y) / FIELD_BLOCK_SIZE))
                                    {
                                        effect._flags[i].Body.ClearForce();
                                        effect._flags[i].Body.IsStatic = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (!nowMouseButtonPushed && lastMouseButtonPushed)
            {
                // Releasing on the face while it shows DOWN restarts the current level.
                if (smileState == SMILE_STATE.DOWN
                 && game_smile_pos.X <= mouseState.X && mouseState.X <= game_smile_pos.X + SMILE_BUTTON_SIZE - 1
                 && game_smile_pos.Y <= mouseState.Y && mouseState.Y <= game_smile_pos.Y + SMILE_BUTTON_SIZE - 1)
                {
                    ReadyMine(gameLevel);
                }
                else if (smileState == SMILE_STATE.SURPRISE && mouseState.LeftButton == ButtonState.Released)
                {
                    // The release ends the press wherever it happens, also off the board when the
                    // cursor left it in the same frame.
                    smileState = SMILE_STATE.UP;
                    if (gameState == GAME_STATE.READY || gameState == GAME_STATE.PLAY)
                    {
                        if (FIELD_ZERO_POS.X <= mouseState.X && mouseState.X <= FIELD_ZERO_POS.X + game_field.X * FIELD_BLOCK_SIZE - 1
                            && FIELD_ZERO_POS.Y <= mouseState.Y && mouseState.Y <= FIELD_ZERO_POS.Y + game_field.Y * FIELD_BLOCK_SIZE - 1)
                        {
                            // The first left release on the board starts the clock. The score
                            // stays 0 until Draw counts a full second, so a mine hit now explodes
                            // instead of ending the game.
                            if (gameState == GAME_STATE.READY)
                            {
                                gameState = GAME_STATE.PLAY;
                                gameStartTimeLine = gameTime.TotalGameTime;
                                gameFinishTimeScore = (int)(gameTime.TotalGameTime - gameStartTimeLine).TotalSeconds;
                            }
                            // Both tests run, but a closed cell opened by the first is no longer
                            // FLAG, so at most one branch acts.
                            if (fieldBlock[fieldMousePos.X, fieldMousePos.Y].state == FieldBlock.FIELD_STATE.CLOSE)
                            {
                                FieldOpen(fieldMousePos);
                            }
                            // Left-releasing on a flag opens it through FieldOpen: a mine under it
                            // blows, and a non-mine under it ends the game outside deathless mode
                            // and the first second.
                            if (fieldBlock[fieldMousePos.X, fieldMousePos.Y].state == FieldBlock.FIELD_STATE.FLAG)
                            {
                                for (int i = 0; i < effect._flags.Count; ++i)
                                {
                                    if (fieldMousePos.X == (int)((effect._flags[i]._position.X - FIELD_ZERO_POS.X) / FIELD_BLOCK_SIZE)
                                     && fieldMousePos.Y == (int)((effect._flags[i]._position.Y - FIELD_ZERO_POS.Y) / FIELD_BLOCK_SIZE))
                                    {
                                        effect._flags[i].Body.IsStatic = false; //  クリックして物理演算で落下した時に、flagの重さで無理に落下させようとして動かなくなる時が有ったので、対策。
                                    }
                                }
                                FieldOpen(fieldMousePos);
                            }
                        }
                    }
                }
            }

            // Each exploded mine position is turned back into a cell, and its 3x3 area is forced
            // open and darkened. A closed or flagged mine in that area adds to setFlagCounter, so
            // the rest-mine counter stays right once a flag on it falls and no longer counts. A
            // cell caught by several blasts is halved again each time.
            for (int idx = 0; idx < effect._mineExplodedVecs.Count; ++idx)
            {
                // Maps the blast pixel back to a cell; a cell off the board gives an empty
                // neighbour list, so nothing changes.
                Point explodedPos = new Point((int)((effect._mineExplodedVecs[idx].X - FIELD_ZERO_POS.X) / FIELD_BLOCK_SIZE),
                                          (int)((effect._mineExplodedVecs[idx].Y - FIELD_ZERO_POS.Y) / FIELD_BLOCK_SIZE));
                foreach (Point pos in getAround9PosList(explodedPos))
                {
                    //  地雷だったものが、順番に、open になる。
                    if (fieldBlock[pos.X, pos.Y].state != FieldBlock.FIELD_STATE.OPEN && fieldBlock[pos.X, pos.Y].value == FieldBlock.FIELD_VALUE_MINE)
                    {
                        setFlagCounter++;
                    }
                    fieldBlock[pos.X, pos.Y].state = FieldBlock.FIELD_STATE.OPEN;
                    // Halving happens once per blast; see DecreaseHalfColorValue for the numbers.
                    fieldBlock[pos.X, pos.Y].color = DecreaseHalfColorValue(fieldBlock[pos.X, pos.Y].color);
                    for (int i = 0; i < effect._flags.Count; ++i)
                    {
                        if (pos.X == (int)((effect._flags[i]._position.X - FIELD_ZERO_POS.X) / FIELD_BLOCK_SIZE)
                         && pos.Y == (int)((effect._flags[i]._position.Y - FIELD_ZERO_POS.Y) / FIELD_BLOCK_SIZE))
                        {
                            effect._flags[i].Body.IsStatic = false; //  地雷だったものが、open になって、当たり判定がなくなると、物理演算で落下する。
                        }
                    }
                }
                // RemoveAt with idx-- keeps the index on the next entry, so the whole list is
                // drained in one frame.
                effect._mineExplodedVecs.RemoveAt(idx--);
            }

            //  地雷以外が全て state_open or 地雷が state_close or state_flag なら GAME_CLEAR.
            if (gameState != GAME_STATE.GAME_OVER && gameState != GAME_STATE.GAME_CLEAR)
            {
                // Only a CLOSE non-mine cell holds the clear back, so a flagged cell never does.
                // The test also runs in READY but fails there, since every non-mine cell starts
                // closed.
                bool gameClear = true;
                for (int i = 0; i < game_field.X; ++i)
                {
                    for (int j = 0; j < game_field.Y; ++j)
                    {
                        if (fieldBlock[i, j].state == FieldBlock.FIELD_STATE.CLOSE && fieldBlock[i, j].value != FieldBlock.FIELD_VALUE_MINE)
                        {
                            gameClear = false;
                        }
                        
                    }
                }
                if (gameClear)
                {
                    // The clear stops the timer, because Draw updates the score only in PLAY, and
                    // makes Draw show a flag on every closed cell.
                    smileState = SMILE_STATE.GAMECLEAR;
                    gameState = GAME_STATE.GAME_CLEAR;
                }
            }
        }

        /// <summary>
        /// Returns the cell and those of its eight neighbours that lie on the board, in the order
        /// centre, top-left, top, top-right, left, right, bottom-left, bottom, bottom-right. Each
        /// test also requires p itself to be on the board, so an outside p gives an empty list.
        /// Example: p = (0, 0) gives (0,0), (1,0), (0,1), (1,1). Callers see the centre too: chords
        /// and floods skip it because it is open, and blasts open it.
        /// </summary>
        private List<Point> getAround9PosList(Point p)
        {
            List<Point> aroundList = new List<Point>();

            //  中心位置
            if (p.X >= 0 && p.Y >= 0 && (p.X + 1) <= game_field.X && (p.Y + 1) <= game_field.Y)
            {
                aroundList.Add(new Point(p.X, p.Y));
            }

            //  左上
            if (p.X > 0 && p.Y > 0 && (p.X + 1) <= game_field.X && (p.Y + 1) <= game_field.Y)
            {
                aroundList.Add(new Point(p.X - 1, p.Y - 1));
            }

            //  真上
            if (p.X >= 0 && p.Y > 0 && (p.X + 1) <= game_field.X && (p.Y + 1) <= game_field.Y)
            {
                aroundList.Add(new Point(p.X, p.Y - 1));
            }

            //  右上
            if (p.X >= 0 && p.Y > 0 && (p.X + 1) < game_field.X && (p.Y + 1) <= game_field.Y)
            {
                aroundList.Add(new Point(p.X + 1, p.Y - 1));
            }

            //  左
            if (p.X > 0 && p.Y >= 0 && (p.X + 1) <= game_field.X && (p.Y + 1) <= game_field.Y)
            {
                aroundList.Add(new Point(p.X - 1, p.Y));
            }

            //  右
            if (p.X >= 0 && p.Y >= 0 && (p.X + 1) < game_field.X && (p.Y + 1) <= game_field.Y)
            {
                aroundList.Add(new Point(p.X + 1, p.Y));
            }

            //  左下
            if (p.X > 0 && p.Y >= 0 && (p.X + 1) <= game_field.X && (p.Y + 1) < game_field.Y)
            {
                aroundList.Add(new Point(p.X - 1, p.Y + 1));
            }

            //  真下
            if (p.X >= 0 && p.Y >= 0 && (p.X + 1) <= game_field.X && (p.Y + 1) < game_field.Y)
            {
                aroundList.Add(new Point(p.X, p.Y + 1));
            }

            //  右下
            if (p.X >= 0 && p.Y >= 0 && (p.X + 1) < game_field.X && (p.Y + 1) < game_field.Y)
            {
                aroundList.Add(new Point(p.X + 1, p.Y + 1));
            }
            return aroundList;
        }
        
        /// <summary>
        /// Halves R, G and B by integer division, so 255 becomes 127 and 127 becomes 63. The
        /// three-channel constructor sets alpha to full.
        /// </summary>
        private Color DecreaseHalfColorValue(Color c)
        {
            return new Color((byte)(c.R / 2), (byte)(c.G / 2), (byte)(c.B / 2));
        }

        /// <summary>
        /// Draws the open tile over cell (i, j) so it looks pressed during a chord.
        /// </summary>
        private void DrawPressedBlock(int i, int j)
        {
            Vector2 position = FIELD_ZERO_POS + new Vector2(i * FIELD_BLOCK_SIZE, j * FIELD_BLOCK_SIZE);
            spriteBatch.Draw(field_open, position, Color.White);
        }

		/// <summary>
		/// Paints in one sprite batch: background, level marker, cells, pressed cell, counters,
		/// face and chord highlight. Components, the physics screen among them, draw in base.Draw
		/// after End, so their objects appear over the board. While PLAY it also advances the score
		/// and digs numbers, so both follow draw frames, not updates.
		/// </summary>
		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(Color.CornflowerBlue);

			spriteBatch.Begin();

			//	背景
            spriteBatch.Draw(background_texture, Vector2.Zero, Color.White);

            //  LEVEL変更ボタン点灯
            switch (gameLevel)
            {
                // The marker sits 10 pixels left of the face and 0, 9 or 18 pixels below its top,
                // over the strip the level hit test in Update uses.
                case GAME_LEVEL.EASY: spriteBatch.Draw(button_active, game_smile_pos + new Vector2(-10, 0), Color.White); break;     
                case GAME_LEVEL.NORMAL: spriteBatch.Draw(button_active, game_smile_pos + new Vector2(-10, 9), Color.White); break;     
                case GAME_LEVEL.HARD: spriteBatch.Draw(button_active, game_smile_pos + new Vector2(-10, 18), Color.White); break;     
            }

			//	フィールドブロック
			for (int i = 0; i < game_field.X; ++i)
			{
				for (int j = 0; j < game_field.Y; ++j)
				{
					Vector2 position = FIELD_ZERO_POS + new Vector2(i * FIELD_BLOCK_SIZE, j * FIELD_BLOCK_SIZE);

                    // After a clear every closed cell holds a mine, so it is shown flagged.
                    if (fieldBlock[i, j].state == FieldBlock.FIELD_STATE.CLOSE)
                    {
                        //  クリア時に地雷の位置にフラグを表示する。
                        if (gameState == GAME_STATE.GAME_CLEAR)
                        {
                            spriteBatch.Draw(field_flag, position, Color.White);
                        }
                        else
                        {
                            spriteBatch.Draw(field_close, position, Color.White);
                        }
                    }

                    else if (fieldBlock[i, j].state == FieldBlock.FIELD_STATE.OPEN)
                    {
                        switch (fieldBlock[i, j].value)
                        {
                            // An open plain mine is one revealed at game over or by a blast; it is
                            // drawn as a dim open tile.
                            case FieldBlock.FIELD_VALUE_MINE:                           spriteBatch.Draw(field_open, position, Color.DimGray); break;
                            case FieldBlock.FIELD_VALUE_MINE_MISS:                      spriteBatch.Draw(field_bomb_miss, position, fieldBlock[i, j].color); break;
                            case FieldBlock.FIELD_VALUE_MINE_SELECTED:                  spriteBatch.Draw(field_bomb_red, position, fieldBlock[i, j].color); break;
                            case FieldBlock.FIELD_VALUE_MINE_BAKUHATUATOTI:             spriteBatch.Draw(field_bomb_black, position, fieldBlock[i, j].color); break;    
                            case FieldBlock.FIELD_VALUE_NOTHING:                        spriteBatch.Draw(field_open, position, fieldBlock[i, j].color); break;    
                            case 1:                                                     spriteBatch.Draw(field_number_1, position, fieldBlock[i, j].color); break;     
                            case 2:                                                     spriteBatch.Draw(field_number_2, position, fieldBlock[i, j].color); break;    
                            case 3:                                                     spriteBatch.Draw(field_number_3, position, fieldBlock[i, j].color); break;
                            case 4:                                                     spriteBatch.Draw(field_number_4, position, fieldBlock[i, j].color); break;
                            case 5:                                                     spriteBatch.Draw(field_number_5, position, fieldBlock[i, j].color); break;
                            case 6:                                                     spriteBatch.Draw(field_number_6, position, fieldBlock[i, j].color); break;
                            case 7:                                                     spriteBatch.Draw(field_number_7, position, fieldBlock[i, j].color); break;
                            case 8:                                                     spriteBatch.Draw(field_number_8, position, fieldBlock[i, j].color); break;
                            // Dug cells hold their number times -10, so 3 becomes -30, and show as
                            // a blank open tile in the colour the dig set.
                            case -10:                                                   spriteBatch.Draw(field_open, position, fieldBlock[i, j].color); break;
                            case -20:                                                   spriteBatch.Draw(field_open, position, fieldBlock[i, j].color); break;
                            case -30:                                                   spriteBatch.Draw(field_open, position, fieldBlock[i, j].color); break;
                            case -40:                                                   spriteBatch.Draw(field_open, position, fieldBlock[i, j].color); break;
                            case -50:                                                   spriteBatch.Draw(field_open, position, fieldBlock[i, j].color); break;
                            case -60:                                                   spriteBatch.Draw(field_open, position, fieldBlock[i, j].color); break;
                            case -70:                                                   spriteBatch.Draw(field_open, position, fieldBlock[i, j].color); break;
                            case -80:                                                   spriteBatch.Draw(field_open, position, fieldBlock[i, j].color); break;
                        }
                    }
                    else if (fieldBlock[i, j].state == FieldBlock.FIELD_STATE.FLAG)
                    {
                        // A flagged cell is drawn as a grey closed tile; no flag image is drawn
                        // here.
                        spriteBatch.Draw(field_close, position, Color.LightGray);
                    }
				}
			}

            // The pressed look follows the cursor cell with no bounds check. This relies on Update
            // dropping SURPRISE once the cursor leaves the board or the button is let go.
            if (smileState == SMILE_STATE.SURPRISE)
            {
                int i = (int)((mouseState.X - FIELD_ZERO_POS.X) / FIELD_BLOCK_SIZE);
                int j = (int)((mouseState.Y - FIELD_ZERO_POS.Y) / FIELD_BLOCK_SIZE);
                Vector2 position = FIELD_ZERO_POS + new Vector2(i * FIELD_BLOCK_SIZE, j * FIELD_BLOCK_SIZE);
                if (fieldBlock[i, j].state == FieldBlock.FIELD_STATE.CLOSE)
                {
                    spriteBatch.Draw(field_open, position, Color.White);
                }
            }

            //  不死身モード時のチェック（不正挿入防止）
            if (isDeathlessMode)
            {
                Window.Title = "* Mine Sweeper Chaos";
            }
            else
            {
                Window.Title = "Mine Sweeper Chaos";
            }

            //  残り地雷
            // A flag counts while it stands on the board. Once its body is let fall, it marks no cell.
            int restMine = game_init_mines - (setFlagCounter + effect._flags.Count(flag => flag.Body.IsStatic));
            // Three digits of the absolute value: 92 gives 0, 9, 2.
            DrawNumber(REST_MINES_POS + new Vector2(0 * NUMBER_SIZE_WIDTH, 0), Math.Abs(restMine) / 100);
            DrawNumber(REST_MINES_POS + new Vector2(1 * NUMBER_SIZE_WIDTH, 0), Math.Abs(restMine) % 100 / 10);
            DrawNumber(REST_MINES_POS + new Vector2(2 * NUMBER_SIZE_WIDTH, 0), Math.Abs(restMine) % 10);
            // A negative count also draws the minus image at the first position, e.g. -7 gives
            // minus, 0, 7; below -99 the minus image is drawn at all three.
            if (restMine < 0)
            {
                DrawNumber(REST_MINES_POS + new Vector2(0 * NUMBER_SIZE_WIDTH, 0), -1);
            }
            if (restMine < -99)
            {
                DrawNumber(REST_MINES_POS + new Vector2(0 * NUMBER_SIZE_WIDTH, 0), -1);
                DrawNumber(REST_MINES_POS + new Vector2(1 * NUMBER_SIZE_WIDTH, 0), -1);
                DrawNumber(REST_MINES_POS + new Vector2(2 * NUMBER_SIZE_WIDTH, 0), -1);
            }
            //  タイマー
            if (gameState == GAME_STATE.READY)
            {
                DrawNumber(game_timer_pos + new Vector2(0 * NUMBER_SIZE_WIDTH, 0), 0);
                DrawNumber(game_timer_pos + new Vector2(1 * NUMBER_SIZE_WIDTH, 0), 0);
                DrawNumber(game_timer_pos + new Vector2(2 * NUMBER_SIZE_WIDTH, 0), 0);
            }
            else if (gameState == GAME_STATE.PLAY)
            {
                gameFinishTimeScore = (int)(gameTime.TotalGameTime - gameStartTimeLine).TotalSeconds;   //  秒数に変更するのはここ

                //  10秒間ごとに数字を掘り出す（十の位が変わったかどうかで判定する）
                if (lastTenplaceNumber != gameFinishTimeScore % 100 / 10)
                {
                    List<Point> diggingList = new List<Point>();
                    //  ランダムでリストに入れて行く
                    for (int i = 0; i < game_field.X; ++i)
                    {
                        for (int j = 0; j < game_field.Y; ++j)
                        {
                            // Candidates are open cells with value 1 or more; dug cells are
                            // negative, so none is picked twice across digs.
                            if (fieldBlock[i, j].state == FieldBlock.FIELD_STATE.OPEN
                             && 1 <= fieldBlock[i, j].value)
                            {
                                //  openの値が負の地雷・爆死周りはdigging対象から外す。
                                diggingList.Add(new Point(i, j));
                            }
                        }
                    }

                    // Digs 1 to 10 cells, or fewer when fewer candidates exist.
                    int diggingCount = (rand.Next(10)+1);
                    while(diggingCount-- > 0 && diggingList.Count > 0)
                    {
                        int diggingIndex = rand.Next(diggingList.Count);
                        // The loose number spawns at the tile's centre.
                        Vector2 diggingScreenPos = FIELD_ZERO_POS + new Vector2(diggingList[diggingIndex].X * FIELD_BLOCK_SIZE + FIELD_BLOCK_SIZE / 2, diggingList[diggingIndex].Y * FIELD_BLOCK_SIZE + FIELD_BLOCK_SIZE / 2);
                        // The loose number takes the cell's value before the value is negated
                        // below.
                        ObjectNumber number = new ObjectNumber(diggingScreenPos);
                        number.Load(fieldBlock[diggingList[diggingIndex].X, diggingList[diggingIndex].Y].value, _screenManager.GraphicsDevice, effect.PhysicsSimulator, _screenManager.ContentManager);
                        effect._numbers.Add(number);

                        //  色を設定
                        fieldBlock[diggingList[diggingIndex].X, diggingList[diggingIndex].Y].color = new Color(
                            (byte)(FieldBlock.numberColor[(fieldBlock[diggingList[diggingIndex].X, diggingList[diggingIndex].Y].value - 1)].R * (fieldBlock[diggingList[diggingIndex].X, diggingList[diggingIndex].Y].color.R / 255.0f)),
                            (byte)(FieldBlock.numberColor[(fieldBlock[diggingList[diggingIndex].X, diggingList[diggingIndex].Y].value - 1)].G * (fieldBlock[diggingList[diggingIndex].X, diggingList[diggingIndex].Y].color.G / 255.0f)),
                            (byte)(FieldBlock.numberColor[(fieldBlock[diggingList[diggingIndex].X, diggingList[diggingIndex].Y].value - 1)].B * (fieldBlock[diggingList[diggingIndex].X, diggingList[diggingIndex].Y].color.B / 255.0f)));
                        
                        //  掘られた値に変更
                        fieldBlock[diggingList[diggingIndex].X, diggingList[diggingIndex].Y].value = fieldBlock[diggingList[diggingIndex].X, diggingList[diggingIndex].Y].value * -10;  //  値を負に変更

                        //  掘った場所は掘れないので、掘ったリストから除外する
                        diggingList.RemoveAt(diggingIndex);

                    }
                }
                // Stored each PLAY frame, so only the next change of the tens digit digs again.
                lastTenplaceNumber = gameFinishTimeScore % 100 / 10;

                // From 1000 seconds on the hundreds value is 10 or more, which DrawNumber shows as
                // the minus image.
                DrawNumber(game_timer_pos + new Vector2(0 * NUMBER_SIZE_WIDTH, 0), gameFinishTimeScore / 100);
                DrawNumber(game_timer_pos + new Vector2(1 * NUMBER_SIZE_WIDTH, 0), (gameFinishTimeScore % 100) / 10);
                DrawNumber(game_timer_pos + new Vector2(2 * NUMBER_SIZE_WIDTH, 0), gameFinishTimeScore % 10);
            }
            else if (gameState == GAME_STATE.GAME_OVER || gameState == GAME_STATE.GAME_CLEAR)
            {
                // After the game ends the last score stays on the timer.
                DrawNumber(game_timer_pos + new Vector2(0 * NUMBER_SIZE_WIDTH, 0), gameFinishTimeScore / 100);
                DrawNumber(game_timer_pos + new Vector2(1 * NUMBER_SIZE_WIDTH, 0), (gameFinishTimeScore % 100) / 10);
                DrawNumber(game_timer_pos + new Vector2(2 * NUMBER_SIZE_WIDTH, 0), gameFinishTimeScore % 10);
            }

			//	表情
            switch (smileState)
            {
                case SMILE_STATE.UP: spriteBatch.Draw(smile_up, game_smile_pos, Color.White); break;     
                case SMILE_STATE.DOWN: spriteBatch.Draw(smile_down, game_smile_pos, Color.White); break;     
                case SMILE_STATE.SURPRISE: spriteBatch.Draw(smile_surprise, game_smile_pos, Color.White); break;     
                case SMILE_STATE.GAMEOVER: spriteBatch.Draw(smile_gameover, game_smile_pos, Color.White); break;     
                case SMILE_STATE.GAMECLEAR: spriteBatch.Draw(smile_gameclear, game_smile_pos, Color.White); break;     
            }

            //  同時押しブロック表示
            if (isAroundPress)
            {
                // The highlight needs a game in progress; the cell is recomputed from the Update
                // snapshot and bounds-checked here before indexing.
                if (gameState == GAME_STATE.READY || gameState == GAME_STATE.PLAY)
                {
                    Point fieldMousePos = new Point((mouseState.X - (int)FIELD_ZERO_POS.X) / FIELD_BLOCK_SIZE, (mouseState.Y - (int)FIELD_ZERO_POS.Y) / FIELD_BLOCK_SIZE);
                    if (fieldMousePos.X >= 0 && fieldMousePos.Y >= 0 && (fieldMousePos.X + 1) <= game_field.X && (fieldMousePos.Y + 1) <= game_field.Y
                        && fieldBlock[fieldMousePos.X, fieldMousePos.Y].state == FieldBlock.FIELD_STATE.OPEN
                        && 1 <= fieldBlock[fieldMousePos.X, fieldMousePos.Y].value && fieldBlock[fieldMousePos.X, fieldMousePos.Y].value <= 8)
                    {
                        // Closed neighbours of an open numbered cell are drawn pressed while the
                        // chord lasts.
                        foreach (Point pos in getAround9PosList(fieldMousePos))
                        {
                            if (fieldBlock[pos.X, pos.Y].state == FieldBlock.FIELD_STATE.CLOSE)
                            {
                                DrawPressedBlock(pos.X, pos.Y);
                            }
                        }
                    }
                }
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws one digit image for 0 to 9; any other value, negative or 10 and up, draws
        /// number_minus.
        /// </summary>
        private void DrawNumber(Vector2 drawPosition, int number)
        {
            switch (number)
            {
                case 0: spriteBatch.Draw(number_0, drawPosition, Color.White); break;
                case 1: spriteBatch.Draw(number_1, drawPosition, Color.White); break;
                case 2: spriteBatch.Draw(number_2, drawPosition, Color.White); break;
                case 3: spriteBatch.Draw(number_3, drawPosition, Color.White); break;
                case 4: spriteBatch.Draw(number_4, drawPosition, Color.White); break;
                case 5: spriteBatch.Draw(number_5, drawPosition, Color.White); break;
                case 6: spriteBatch.Draw(number_6, drawPosition, Color.White); break;
                case 7: spriteBatch.Draw(number_7, drawPosition, Color.White); break;
                case 8: spriteBatch.Draw(number_8, drawPosition, Color.White); break;
                case 9: spriteBatch.Draw(number_9, drawPosition, Color.White); break;
                default: spriteBatch.Draw(number_minus, drawPosition, Color.White); break;
            }
        }

        //  一マスを開く
        //  p: 開くマスの配列位置
        private void FieldOpen(Point p)
        {
            // Acts only in PLAY; the callers in Update set PLAY before the first opening, and
            // after a loss or clear any further call does nothing.
            if (this.gameState == GAME_STATE.PLAY)
            {
                // A flagged cell reaches this branch only through a direct left release; floods
                // and chords open only CLOSE cells.
                if (fieldBlock[p.X, p.Y].state == FieldBlock.FIELD_STATE.FLAG)
                {
                    //  爆弾のflag
                    if (fieldBlock[p.X, p.Y].value == FieldBlock.FIELD_VALUE_MINE)
                    {
                        fieldBlock[p.X, p.Y].value = FieldBlock.FIELD_VALUE_MINE_BAKUHATUATOTI;     //  寸前の地雷を描画
                        fieldBlock[p.X, p.Y].state = FieldBlock.FIELD_STATE.OPEN;

                        // The blown mine counts toward the remaining total in place of its flag,
                        // whose body the click let fall.
                        setFlagCounter += 1;    //  爆弾を置く場所が分かっている状態なので、残りの地雷に含めていい。

                        //  物理演算（爆破）
                        ObjectMine mine = new ObjectMine(new Vector2(FIELD_ZERO_POS.X + p.X * FIELD_BLOCK_SIZE + FIELD_BLOCK_SIZE / 2, FIELD_ZERO_POS.Y + p.Y * FIELD_BLOCK_SIZE + FIELD_BLOCK_SIZE / 2), effect.PhysicsSimulator);
                        // The mine object sits at the cell's centre pixel, and its OnTimeout is
                        // handed to effect.Mine_OnTimeout.
                        mine.Load(_screenManager.GraphicsDevice, effect.PhysicsSimulator, _screenManager.ContentManager);
                        mine.OnTimeout += new ObjectMine.TimeoutDelegate(effect.Mine_OnTimeout);
                        effect._mines.Add(mine);
                    }
                    //  地雷でない場所のflag
                    else
                    {
                        // A wrong flag ends the game unless deathless mode is on or the first
                        // second is still running.
                        if (!isDeathlessMode && gameFinishTimeScore > 0)
                        {
                            fieldBlock[p.X, p.Y].value = FieldBlock.FIELD_VALUE_MINE_MISS;
                            smileState = SMILE_STATE.GAMEOVER;
                            gameState = GAME_STATE.GAME_OVER;

                            // Game-over reveal: closed mines open, flagged mines stay flagged, and
                            // flags on non-mines become miss marks.
                            for (int i = 0; i < game_field.X; ++i)
                            {
                                for (int j = 0; j < game_field.Y; ++j)
                                {
                                    if (fieldBlock[i, j].value == FieldBlock.FIELD_VALUE_MINE && fieldBlock[i, j].state == FieldBlock.FIELD_STATE.CLOSE)
                                    {
                                        fieldBlock[i, j].state = FieldBlock.FIELD_STATE.OPEN;
                                    }
                                    else if (fieldBlock[i, j].value != FieldBlock.FIELD_VALUE_MINE && fieldBlock[i, j].state == FieldBlock.FIELD_STATE.FLAG)
                                    {
                                        fieldBlock[i, j].state = FieldBlock.FIELD_STATE.OPEN;
                                        fieldBlock[i, j].value = FieldBlock.FIELD_VALUE_MINE_MISS;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Otherwise the flag is dropped and the cell is opened again as a
                            // plain closed cell, which takes the branch below; the recursion is
                            // one level deep because the cell is no longer FLAG.
                            fieldBlock[p.X, p.Y].state = FieldBlock.FIELD_STATE.CLOSE;
                            FieldOpen(p);
                        }
                    }
                }
                else
                {
                    // Set OPEN first, so the flood below never recurses back into this cell.
                    fieldBlock[p.X, p.Y].state = FieldBlock.FIELD_STATE.OPEN;

                    //  ゲームオーバー条件に入る。
                    if (fieldBlock[p.X, p.Y].value == FieldBlock.FIELD_VALUE_MINE)
                    {
                        //  isDeathlessMode または開始直後は、地雷を爆破させてゲームを続けられる
                        if (!isDeathlessMode && gameFinishTimeScore > 0)
                        {
                            // The hit mine is marked as the selected one, then the same reveal as
                            // for a wrong flag follows.
                            fieldBlock[p.X, p.Y].value = FieldBlock.FIELD_VALUE_MINE_SELECTED;
                            smileState = SMILE_STATE.GAMEOVER;
                            gameState = GAME_STATE.GAME_OVER;

                            for (int i = 0; i < game_field.X; ++i)
                            {
                                for (int j = 0; j < game_field.Y; ++j)
                                {
                                    if (fieldBlock[i, j].value == FieldBlock.FIELD_VALUE_MINE && fieldBlock[i, j].state == FieldBlock.FIELD_STATE.CLOSE)
                                    {
                                        fieldBlock[i, j].state = FieldBlock.FIELD_STATE.OPEN;
                                    }
                                    else if (fieldBlock[i, j].value != FieldBlock.FIELD_VALUE_MINE && fieldBlock[i, j].state == FieldBlock.FIELD_STATE.FLAG)
                                    {
                                        fieldBlock[i, j].state = FieldBlock.FIELD_STATE.OPEN;
                                        fieldBlock[i, j].value = FieldBlock.FIELD_VALUE_MINE_MISS;
                                    }
                                }
                            }
                        }
                        else
                        {
                            fieldBlock[p.X, p.Y].value = FieldBlock.FIELD_VALUE_MINE_BAKUHATUATOTI; //  起爆地雷
                            // The blown mine counts as found for the remaining-mines counter.
                            setFlagCounter += 1;

                            //  物理演算（シミュレーション開始）
                            ObjectMine mine = new ObjectMine(new Vector2(FIELD_ZERO_POS.X + p.X * FIELD_BLOCK_SIZE + FIELD_BLOCK_SIZE / 2, FIELD_ZERO_POS.Y + p.Y * FIELD_BLOCK_SIZE + FIELD_BLOCK_SIZE / 2), effect.PhysicsSimulator);
                            mine.Load(_screenManager.GraphicsDevice, effect.PhysicsSimulator, _screenManager.ContentManager);
                            mine.OnTimeout += new ObjectMine.TimeoutDelegate(effect.Mine_OnTimeout);
                            effect._mines.Add(mine);
                        }
                    }
                    //  物理演算（ブロックを散らばらせる処理）
                    else
                    {
                        // Each revealed non-mine cell spawns one block at its centre, with the
                        // cursor position passed to Load as a second point; a flood that opens 40
                        // cells spawns 40 blocks.
                        Vector2 position = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);

                        if (FIELD_ZERO_POS.X + p.X * FIELD_BLOCK_SIZE + FIELD_BLOCK_SIZE / 2 == (int)position.X
                            && FIELD_ZERO_POS.Y + p.Y * FIELD_BLOCK_SIZE + FIELD_BLOCK_SIZE / 2 == (int)position.Y)
                        {
                            int x = Mouse.GetState().X + ((rand.Next(2) == 0) ? -1 : 1);
                            int y = Mouse.GetState().Y + ((rand.Next(2) == 0) ? -1 : 1);
                            position = new Vector2(x, y);   //  マウスカーソルがブロック中心位置に重なっている場合は、位置をずらす(distanceがゼロ以上になる)
                        }
                        ObjectBlock block = new ObjectBlock(new Vector2(FIELD_ZERO_POS.X + p.X * FIELD_BLOCK_SIZE + FIELD_BLOCK_SIZE / 2, FIELD_ZERO_POS.Y + p.Y * FIELD_BLOCK_SIZE + FIELD_BLOCK_SIZE / 2));
                        block.Load(_screenManager.GraphicsDevice, effect.PhysicsSimulator, _screenManager.ContentManager, position);
                        effect._boxes.Add(block);

                    }
                    // Flood fill: a cell with no neighbouring mines opens each closed neighbour,
                    // recursing through further empty cells. It ends because each call sets its
                    // cell OPEN first and only CLOSE cells are entered, and flagged cells stop it.
                    if (fieldBlock[p.X, p.Y].value == FieldBlock.FIELD_VALUE_NOTHING)
                    {
                        foreach (Point pos in getAround9PosList(p))
                        {
                            if (fieldBlock[pos.X, pos.Y].state == FieldBlock.FIELD_STATE.CLOSE)
                            {
                                FieldOpen(pos);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts a new game at glevel: sets the level fields and window size, clears and mines the
        /// board, fills the counts, resets counters and face, and replaces the physics screen.
        /// Called from LoadContent, the level buttons and a release on the face.
        /// </summary>
        private void ReadyMine(GAME_LEVEL glevel)
        {
            gameLevel = glevel;
            switch (gameLevel)
            {
                case GAME_LEVEL.EASY:
                    game_field = FIELD_EASY;
                    game_init_mines = MINES_EASY;
                    game_smile_pos = SMILE_POS_EASY;
                    game_timer_pos = TIMER_POS_EASY;
                    background_texture = background_easy;
                    break;
                case GAME_LEVEL.NORMAL:
                    game_field = FIELD_NORMAL;
                    game_init_mines = MINES_NORMAL;
                    game_smile_pos = SMILE_POS_NORMAL;
                    game_timer_pos = TIMER_POS_NORMAL;
                    background_texture = background_normal;
                    break;
                case GAME_LEVEL.HARD:
                    game_field = FIELD_HARD;
                    game_init_mines = MINES_HARD;
                    game_smile_pos = SMILE_POS_HARD;
                    game_timer_pos = TIMER_POS_HARD;
                    background_texture = background_hard;
                    break;
            }
            //  画面サイズ初期設定
            graphics.PreferredBackBufferWidth = background_texture.Width;
            graphics.PreferredBackBufferHeight = background_texture.Height;
            graphics.ApplyChanges();
            // All 30 by 16 cells are reset, not only the level's area, so no values remain from a
            // larger level.
            for (int i = 0; i < MAXFIELD_X; ++i)
            {
                for (int j = 0; j < MAXFIELD_Y; ++j)
                {
                    fieldBlock[i, j].init();
                }
            }

            //  地雷設定
            int minesCounter = 0;
            // Retry loop: a random cell is used only while it still holds FIELD_VALUE_NOTHING, so
            // repeated picks are retried and exactly game_init_mines cells become mines.
            while (minesCounter < game_init_mines)
            {
                int idxX = rand.Next(game_field.X);
                int idxY = rand.Next(game_field.Y);
                if (fieldBlock[idxX, idxY].value == FieldBlock.FIELD_VALUE_NOTHING)     //  FIELD_VALUE_NOTHING 以外の状態の時は、mine- +1 しない
                {
                    fieldBlock[idxX, idxY].value = FieldBlock.FIELD_VALUE_MINE;
                    minesCounter++;
                }
            }
            // Each mine calls increment() once on each in-bounds neighbour whose value is not
            // below FIELD_VALUE_NOTHING, so a cell beside three mines gets three increments.
            for (int i = 0; i < game_field.X; ++i)   //  width
            {
                for (int j = 0; j < game_field.Y; ++j)   //  height
                {
                    //  地雷周囲に +1 するヴァージョン
                    if (fieldBlock[i, j].value == FieldBlock.FIELD_VALUE_MINE)
                    {
                        if (i - 1 >= 0 && j - 1 >= 0 && fieldBlock[i - 1, j - 1].value >= FieldBlock.FIELD_VALUE_NOTHING)     //  現在位置から左上
                        {
                            fieldBlock[i - 1, j - 1].increment();
                        }
                        if (j - 1 >= 0 && fieldBlock[i, j - 1].value >= FieldBlock.FIELD_VALUE_NOTHING)                       //  現在位置の直上
                        {
                            fieldBlock[i, j - 1].increment();
                        }
                        if (i + 1 < game_field.X && j - 1 >= 0 && fieldBlock[i + 1, j - 1].value >= FieldBlock.FIELD_VALUE_NOTHING)     //  現在位置の右上
                        {
                            fieldBlock[i + 1, j - 1].increment();
                        }
                        if (i - 1 >= 0 && fieldBlock[i - 1, j].value >= FieldBlock.FIELD_VALUE_NOTHING)                       //  現在位置から左
                        {
                            fieldBlock[i - 1, j].increment();
                        }
                        if (i + 1 < game_field.X && fieldBlock[i + 1, j].value >= FieldBlock.FIELD_VALUE_NOTHING)             //  現在位置から右
                        {
                            fieldBlock[i + 1, j].increment();
                        }
                        if (i - 1 >= 0 && j + 1 < game_field.Y && fieldBlock[i - 1, j + 1].value >= FieldBlock.FIELD_VALUE_NOTHING)     //  現在位置から左下
                        {
                            fieldBlock[i - 1, j + 1].increment();
                        }
                        if (j + 1 < game_field.Y && fieldBlock[i, j + 1].value >= FieldBlock.FIELD_VALUE_NOTHING)             //  現在位置から直下
                        {
                            fieldBlock[i, j + 1].increment();
                        }
                        if (i + 1 < game_field.X && j + 1 < game_field.Y && fieldBlock[i + 1, j + 1].value >= FieldBlock.FIELD_VALUE_NOTHING)     //  現在位置から右下
                        {
                            fieldBlock[i + 1, j + 1].increment();
                        }
                    }
                }
            }
            // READY keeps the timer at 000 until the first click.
            gameState = GAME_STATE.READY;
            smileState = SMILE_STATE.UP;

            //  flag
            setFlagCounter = 0;

            //  タイム数値切り替え
            lastTenplaceNumber = 0;

            //  物理演算領域初期設定
            if (effect != null)
            {
                // Skipped on the first call from LoadContent, when no screen exists yet.
                _screenManager.RemoveScreen(effect);
            }
            // The physics screen is rebuilt on every restart, so every falling block, flag, mine,
            // number and grenade from the last game goes with the old screen. The rest-mine
            // counter reads the standing flags in effect._flags, which restart with the new screen.
            // Update and Draw both use effect without a null check, so LoadContent must call this
            // method before the first frame.
            effect = new EffectMain();
            _screenManager.AddScreen(effect);
            

        }
	}
}
