/*
 * Draws the in-game heads-up display: health and mana as rows of icon cells, a sun and moon that
 * cross-fade with the light level, a timed tutorial strip and a bottom message banner. In editor
 * mode it draws the editor's HUD instead. Draw reads player stats and Lighting.lightScalar,
 * advances the tutorial state held in this class's static fields, then calls ShowMessage, which
 * counts down Menu.messageTimer. While a tutorial step is active, Draw zeroes that timer, so no
 * message banner appears. The remaining helpers format numbers and draw progress bars, debug text
 * and shadowed strings.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
#endregion
namespace Coral {
	static class Hud {
		public static string debugText;
		/// <summary>
		/// -1 means no tutorial is running; 0 to 7 select a 48-pixel-high row of the tutorial
		/// texture.
		/// </summary>
		public static int tutorialStep;
		/// <summary>
		/// Accumulates Global.moveAmount; each step lasts 10 units and its strip shows only for the
		/// first 5.
		/// </summary>
		public static float tutorialTimer;
		static Hud() {
			tutorialStep = -1;
			tutorialTimer = 0.0f;
		}
		public static void Draw() {
			//Standard editor buttons.
			if (Global.editorMode) {
				Editor.DrawHud();
				return;
			}
			int y = Camera.titleArea.Top;
			int left = Camera.titleArea.Left;
			Player player = World.player;

			DrawProgressIconic(new Vector2(left, y), Tex.globeHealth, Color.White, player.health, player.healthMax);
			// Right-aligns the mana row, with one 48-pixel cell per 20 mana, so a manaMax of 100
			// starts 240 pixels left of the right edge.
			DrawProgressIconic(new Vector2(Camera.titleArea.Right - (player.manaMax * 48f / 20f), y), Tex.globeMana, Color.White, player.mana, player.manaMax);

			//Moon and sun.
			if (Lighting.lightScalar < 1.0f) {
				// The moon is drawn whenever the light is below full. The sun then goes over it
				// with alpha set by the light level, so a scalar of 0.5 gives a sun at alpha 127.
				Global.spriteBatch.Draw(Tex.sunMoon, new Rectangle(924, Camera.titleArea.Top, 72, 72), new Rectangle(72, 0, 72, 72), Color.White);
			}
			if (Lighting.lightScalar > 0.0f) {
				byte color = (byte) (Lighting.lightScalar * 255.0f);
				Global.spriteBatch.Draw(Tex.sunMoon, new Rectangle(924, Camera.titleArea.Top, 72, 72), new Rectangle(0, 0, 72, 72), new Color((byte) 255, (byte) 255, (byte) 255, color));
			}

			//Scroll through tutorial steps.
			if (Hud.tutorialStep != -1) {
				// Zeroing the message timer keeps ShowMessage from drawing its banner over the
				// tutorial strip.
				Menu.messageTimer = 0.0f;
				if (Hud.tutorialTimer >= 10.0f) {
					Hud.tutorialStep++;
					// Once step 7 has run its time, the tutorial ends. On the call where the step
					// advances, no strip is drawn.
					if (Hud.tutorialStep >= 8) {
						Hud.tutorialStep = -1;
					}
					Hud.tutorialTimer = 0.0f;
				} else {
					int height2 = 72;
					if (Hud.tutorialTimer <= 5.0f) {
						Global.spriteBatch.Draw(Tex.tutorial, new Rectangle(0, Camera.titleArea.Bottom - height2, Camera.screenWidth, height2), new Rectangle(0, Hud.tutorialStep * 48, 1280, 48), Color.White);
					}
					Hud.tutorialTimer += Global.moveAmount;
				}
			}

			//Message
			ShowMessage();
		}
		public static string FormatNumber(int value) {
			string output = "";
			// Gives at most four digits; larger values are capped at 9999. Leading digits are only
			// added when reached, so 42 gives "42", not "0042"; inner zeros stay, so 1005 gives
			// "1005".
			if (value > 9999) {
				return "9999";
			}
			if (value >= 1000) {
				output += (char) ('0' + (value / 1000));
				value %= 1000;
			}
			if (value >= 100 || output.Length > 0) {
				output += (char) ('0' + (value / 100));
				value %= 100;
			}
			if (value >= 10 || output.Length > 0) {
				output += (char) ('0' + (value / 10));
				value %= 10;
			}
			output += (char) ('0' + value);
			return output;
		}
		public static void ShowMessage() {
			if (Menu.messageTimer > 0.0f) {
				// The timer is checked before it is decremented, so the banner is still drawn on
				// the call that takes it to zero or below.
				Menu.messageTimer -= Global.moveAmount;
				Global.spriteBatch.Draw(Tex.white, new Rectangle(-16, Camera.titleArea.Bottom - 40 - 32, 1984, 72), new Color(0, 0, 0, 192));
				Menu.DrawLargeSelector(-16, Camera.titleArea.Bottom - 40 - 32, 1984, 72, new Color(255, 255, 128, 255));
				Menu.DrawTextSpecial(Menu.messageText, new Vector2(960f, Camera.titleArea.Bottom - 40), Menu.messageColor, 1.0f, true);
			}
		}
		public static void DrawDebug() {
			if (Global.editorMode) {
				return;
			}
			// Shows the frame count, the active mob count and the player's onGround and brake
			// values.
			debugText = string.Format("{0} {1} {2} {3}", Global.frames, World.GetActiveMobCount(), World.player.onGround, World.player.brake);
			Global.spriteBatch.DrawString(Global.font1, debugText, new Vector2(50, 50), Color.White);
		}
		public static void DrawProgressBar(int x, int y, int cx, int cy, Color color, float percent, byte alpha) {
			if (percent < 0.0f) { percent = 0.0f; }
			if (percent > 1.0f) { percent = 1.0f; }

			// For example, cx 200 at percent 0.3 gives a 60-pixel coloured part and a 140-pixel
			// grey remainder. The source slices use the same pixel offsets.
			int cx1 = (int) (cx * percent);
			int cx2 = cx - cx1;

			if (percent == 1.0f) { //Full
				Global.spriteBatch.Draw(Tex.progressBar, new Rectangle(x, y, cx, cy), new Color(color.R, color.G, color.B, alpha));
			} else if (percent <= 0.0f) { //Blank
				Global.spriteBatch.Draw(Tex.progressBar, new Rectangle(x, y, cx, cy), new Color((byte) 128, (byte) 128, (byte) 128, alpha));
			} else { //Percent
				Global.spriteBatch.Draw(Tex.progressBar, new Rectangle(x, y, cx1, cy), new Rectangle(0, 0, cx1, 24), new Color(color.R, color.G, color.B, alpha));
				Global.spriteBatch.Draw(Tex.progressBar, new Rectangle(x + cx1, y, cx2, cy), new Rectangle(cx1, 0, cx2, 24), new Color((byte) 128, (byte) 128, (byte) 128, alpha));
			}
			Global.spriteBatch.Draw(Tex.progressBarBorder, new Rectangle(x, y, cx, cy), new Color((byte) 255, (byte) 255, (byte) 255, (byte) 128));  
		}
		public static void DrawProgressIconic(Vector2 position, Texture2D atexture, Color color, float val, float max) {
			int basePositionX, basePositionY;
			int element_cx = 48;
			int element_cy = 48;
			basePositionX = (int) position.X;
			basePositionY = (int) position.Y;
			// Makes one cell per 20 of max and rounds up, so a max of 50 gives three cells, at i =
			// 0, 20 and 40.
			for (float i = 0.0f; i < max; i += 20.0f) {
				if (val >= i + 20.0f) {
					// A full cell uses the filled art at texture x 0–47. An empty cell uses the
					// art at x 48–95.
					Global.spriteBatch.Draw(atexture, new Rectangle(basePositionX, basePositionY, element_cx, element_cy), new Rectangle(0, 0, 48, 48), color);
				} else if (val > i) {
					// With val 30 and i 20, value is 24, so the cell shows 24 pixels of filled art
					// followed by the empty art from x 72.
					int value = (int) ((val - i) * 48 / 20);
					Global.spriteBatch.Draw(atexture, new Rectangle(basePositionX, basePositionY, value, element_cy), new Rectangle(0, 0, value, 48), color);
					Global.spriteBatch.Draw(atexture, new Rectangle(basePositionX + value, basePositionY, element_cx - value, element_cy), new Rectangle(48 + value, 0, 48 - value, 48), color);
				} else {
					Global.spriteBatch.Draw(atexture, new Rectangle(basePositionX, basePositionY, element_cx, element_cy), new Rectangle(48, 0, 48, 48), color);
				}
				basePositionX += element_cx;
			}
		}
		public static void DrawHighlighted(string text, Vector2 position, Color color) {
			// Uses a default scale of 0.9.
			DrawHighlighted(text, position, color, 0.9f);
		}
		public static void DrawHighlighted(string text, Vector2 position, Color color, float scale) {
			// The black shadow is drawn first, offset 2 pixels down and right and using the text's
			// alpha, so the text itself lands on top of it.
			Global.spriteBatch.DrawString(Global.font1, text, position + new Vector2(2, 2), new Color((byte) 0, (byte) 0, (byte) 0, color.A), 0f, new Vector2(0, 0), scale, SpriteEffects.None, 0.5f);
			Global.spriteBatch.DrawString(Global.font1, text, position, color, 0f, new Vector2(0, 0), scale, SpriteEffects.None, 0.5f);
		}

	}
}
