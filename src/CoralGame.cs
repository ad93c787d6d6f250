using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Coral
{
	/// <summary>
	/// The game: it owns the device, the content and the audio engine, and calls the static
	/// parts once a frame. The game draws in 1920x1080 coordinates, scaled to the window by
	/// Camera.viewportScale.
	/// </summary>
	class CoralGame : Game
	{
		public const int windowWidth = 1280;
		public const int windowHeight = 720;

		public CoralGame()
		{
			Global.graphics = new GraphicsDeviceManager(this);
			Global.graphics.PreferredBackBufferWidth = windowWidth;
			Global.graphics.PreferredBackBufferHeight = windowHeight;
			Camera.viewportScale = (float)windowWidth / Camera.screenWidth;
			Content.RootDirectory = "Content";

			// The workers loop forever; as background threads they end with the game.
			if (Global.threaded)
			{
				Global.particleThread.IsBackground = true;
				Global.tailThread.IsBackground = true;
				Global.particleThread.Start();
				Global.tailThread.Start();
			}
			Tex.loaderThread.IsBackground = true;
		}

		protected override void LoadContent()
		{
			Global.spriteBatch = new SpriteBatch(GraphicsDevice);
			Global.font1 = Content.Load<SpriteFont>("Font");

			Global.audioEngine = new AudioEngine("Content/Coral.xgs");
			Global.waveBank = new WaveBank(Global.audioEngine, "Content/Sounds.xwb");
			Global.soundBank = new SoundBank(Global.audioEngine, "Content/Sounds.xsb");
			Global.musicWaveBank = new WaveBank(Global.audioEngine, "Content/Music.xwb");
			Global.musicSoundBank = new SoundBank(Global.audioEngine, "Content/Music.xsb");

			Tex.LoadContent(Content);
			Music.LoadContent();
			Lighting.Initialize();

			Menu.ShowMenu(MenuType.Title);
		}

		protected override void Update(GameTime gameTime)
		{
			Global.moveAmount = (float)gameTime.ElapsedGameTime.TotalSeconds;
			Global.lastKeyboardState = Global.keyboardState;
			Global.keyboardState = Keyboard.GetState();

			Global.audioEngine.Update();
			Global.Update();
			Profile.Update();

			if (Menu.active)
				Menu.Update();
			else
				World.Update();

			Camera.Update();

			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			// The shadow map renders to its own target, so it comes before the scene.
			Lighting.CreateShadowMap();

			GraphicsDevice.Clear(Color.Black);

			if (Menu.DrawWorld() && Tex.loaded)
			{
				// The background is a fifth larger than the screen and slides across that margin
				// as the view scrolls over the map.
				float x, y;
				Camera.GetScrollPosition(out x, out y);
				Global.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Camera.GetViewportMatrix());
				Global.spriteBatch.Draw(Tex.background, new Rectangle(-(int)(x * 384), -(int)(y * 216), Camera.screenWidth + 384, Camera.screenHeight + 216), Color.White);
				Global.spriteBatch.End();

				Global.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Camera.GetTransformationMatrix());
				World.Draw();
				Global.spriteBatch.End();

				Lighting.Draw();
			}

			Global.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Camera.GetViewportMatrix());
			if (Menu.active)
				Menu.Draw();
			else
				Hud.Draw();
			if (Global.debug)
				Hud.DrawDebug();
			Global.spriteBatch.End();

			Global.frameCounter++;

			base.Draw(gameTime);
		}

		public void ExitGame()
		{
			Exit();
		}
	}
}
