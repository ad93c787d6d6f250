using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Coral
{
	/// <summary>
	/// Shown after the game has crashed: the exception's type, message and stack trace as text,
	/// until the player closes the window.
	/// </summary>
	class ExceptionGame : Game
	{
		Exception exception;
		GraphicsDeviceManager graphics;
		SpriteBatch spriteBatch;
		SpriteFont font;

		public ExceptionGame(Exception e)
		{
			exception = e;
			// MonoGame (DesktopGL) deletes the disposed game's GL context on this game's first
			// frame, after its window and display are gone, which crashes; it is left undeleted.
			((List<IntPtr>)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			graphics = new GraphicsDeviceManager(this);
			graphics.PreferredBackBufferWidth = CoralGame.windowWidth;
			graphics.PreferredBackBufferHeight = CoralGame.windowHeight;
			Content.RootDirectory = "Content";
		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);
			font = Content.Load<SpriteFont>("Font");
			font.DefaultCharacter = '?';
		}

		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(Color.DarkBlue);
			spriteBatch.Begin();
			spriteBatch.DrawString(font, exception.ToString(), new Vector2(16, 16), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
			spriteBatch.End();
			base.Draw(gameTime);
		}
	}
}
