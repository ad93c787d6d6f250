using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Coral.Tests
{
	/// <summary>
	/// The one real game of the test run (its loader and worker threads start once), running its
	/// own loop on a thread of its own. Tests hand their steps to that loop, which runs them during
	/// its Update, on the thread that owns the window and the GL context. Saves go to a fresh
	/// folder.
	/// </summary>
	public class GameFixture
	{
		readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

		/// <summary>
		/// Frames the game has drawn.
		/// </summary>
		static int draws;

		class StepRunner : DrawableGameComponent
		{
			readonly BlockingCollection<Action> work;

			public StepRunner(Game game, BlockingCollection<Action> work) : base(game)
			{
				this.work = work;
			}

			public override void Update(GameTime gameTime)
			{
				Action action;
				if (work.TryTake(out action))
					action();
			}

			public override void Draw(GameTime gameTime)
			{
				draws++;
			}
		}

		public GameFixture()
		{
			FreshStorage();
			Thread thread = new Thread(() =>
			{
				Program.game.Components.Add(new StepRunner(Program.game, work));
				Program.game.Run();
			});
			thread.IsBackground = true;
			thread.Start();

			for (int i = 0; i < 3000 && !Run(() => Tex.loaded); i++)
				Thread.Sleep(10);

			// What the player sees once loading is done, before any test has moved on.
			Frames(2);
			startMenu = Run(() => Menu.active ? Menu.type : MenuType.None);
			startPixel = Run(() =>
			{
				Color[] pixel = new Color[1];
				Program.game.GraphicsDevice.GetBackBufferData(new Rectangle(10, 10, 1, 1), pixel, 0, 1);
				return pixel[0];
			});
		}

		internal MenuType startMenu;
		internal Color startPixel;

		public T Run<T>(Func<T> func)
		{
			T result = default(T);
			Exception error = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			work.Add(() =>
			{
				try { result = func(); }
				catch (Exception e) { error = e; }
				finally { done.Set(); }
			});
			done.Wait();
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
			return result;
		}

		public void Run(Action action)
		{
			Run(() => { action(); return 0; });
		}

		/// <summary>
		/// Waits until the game has updated and drawn this many more frames.
		/// </summary>
		public void Frames(int count)
		{
			int target = Run(() => draws) + count;
			while (Run(() => draws) < target)
			{
			}
		}

		/// <summary>
		/// Points the storage device at a new, empty folder.
		/// </summary>
		public static void FreshStorage()
		{
			Environment.SetEnvironmentVariable("STORAGE_ROOT", Path.Combine(Path.GetTempPath(), "coral-tests-" + Guid.NewGuid().ToString("N")));
		}

		/// <summary>
		/// Leaves the pause menu open for a few frames, as the game does, so the game loop stops
		/// stepping the world and the tail thread has finished its last sweep: the test can then
		/// place the player without the physics moving it meanwhile.
		/// </summary>
		public void Quiet()
		{
			Run(() => Menu.ShowMenu(MenuType.Pause));
			Frames(3);
		}

		/// <summary>
		/// Global.keyboardState as the game loop sets it once a frame, with these keys held.
		/// </summary>
		public static void Hold(params Keys[] keys)
		{
			Global.lastKeyboardState = Global.keyboardState;
			Global.keyboardState = new KeyboardState(keys);
		}

		/// <summary>
		/// Starts play the way the title does for a new player, with fresh stats.
		/// </summary>
		public void StartPlay()
		{
			Run(() =>
			{
				Profile.stats = new Stats();
				Menu.StartGame();
				Menu.CloseMenu();
				Global.victoryTimer = -1;
			});
		}
	}

	[CollectionDefinition("Game")]
	public class GameCollection : ICollectionFixture<GameFixture>
	{
	}
}
