using System;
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
			graphics = new GraphicsDeviceManager(this);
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
