using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Coral
{
	/// <summary>
	/// The front of the heroine, drawn over tail segments 0 to 3 in place of their scales: the
	/// torso, the head and the arms. Parts 0 and 1 are the upper arms, which Player turns; parts 2
	/// and 3 are the lower arms hanging from them.
	/// </summary>
	class Body
	{
		public const int maxPart = 4;

		public Part[] part = new Part[maxPart];
		public int numPart = 0;

		public bool flip = false;
		public float baseRotation = 0;
		public Vector2 anchor = Vector2.Zero;
		public float animateWings = Player.showTargetSetpoint;

		public void Reset()
		{
			numPart = 0;
		}

		public void SetFlip(bool aflip)
		{
			flip = aflip;
		}

		public void CreatePlayerBody()
		{
			// Part 0 is turned half a circle by Part.Update, so its sprite runs from the shoulder
			// the other way. Render pass 0 is behind the torso, pass 1 in front of it. The arms
			// turn at up to 480 degrees a second, so a raise shows within the second it lasts.
			AddPart(Tex.bodyArm, -1, new Vector2(36, 8), new Vector2(4, 8), 1);
			AddPart(Tex.bodyArm, -1, new Vector2(4, 8), new Vector2(36, 8), 0);
			AddPart(Tex.bodyArmLower, 0, new Vector2(4, 6), new Vector2(36, 6), 1);
			AddPart(Tex.bodyArmLower, 1, new Vector2(4, 6), new Vector2(36, 6), 0);
		}

		public void AddPart(Texture2D texture, int anchorTo, Vector2 anchorBasePos, Vector2 massBasePos, int renderPass)
		{
			Part apart = new Part();
			apart.index = numPart;
			apart.body = this;
			apart.texture = texture;
			apart.anchorTo = anchorTo;
			apart.anchorBasePos = anchorBasePos;
			apart.massBasePos = massBasePos;
			apart.renderPass = renderPass;
			apart.seekRotation = 90;
			apart.rotationSpeed = 8;
			apart.Init();
			part[numPart++] = apart;
		}

		/// <summary>
		/// Follows the head of the tail: the shoulders sit between segments 0 and 1, and the body
		/// faces along segments 3 to 0. The lower arms carry on from the upper arms with the elbows
		/// bent 30 degrees toward the head.
		/// </summary>
		public void Update()
		{
			Segment[] segment = World.player.tail.segment;

			anchor = (segment[0].position + segment[1].position) / 2;
			baseRotation = Global.FastArcTan(segment[0].position - segment[3].position);

			for (int i = 0; i < numPart; i++)
			{
				if (i == 2)
					part[i].seekRotation = (part[0].rotation + 180 + 30) % 360;
				if (i == 3)
					part[i].seekRotation = (part[1].rotation + 360 - 30) % 360;
				part[i].Update();
			}
		}

		public void Draw()
		{
			Update();

			Segment[] segment = World.player.tail.segment;
			Color color = World.player.GetFreezeColor(segment[1].frost);

			DrawParts(0);
			if (Global.body)
			{
				DrawTorso(Tex.bodyBot, segment[3], color);
				DrawTorso(Tex.bodyMid, segment[2], color);
				DrawTorso(Tex.bodyBelly, segment[2], color);
				DrawTorso(Tex.bodyTop, segment[1], color);
				DrawTorso(World.player.dead ? Tex.bodyHeadDead : Tex.bodyHead, segment[0], color);
			}
			DrawParts(1);

			if (Global.debug)
			{
				for (int i = 0; i < numPart; i++)
					part[i].DrawDebug();
			}
		}

		public void DrawParts(int pass)
		{
			for (int i = 0; i < numPart; i++)
			{
				if (part[i].renderPass == pass)
					part[i].Draw();
			}
		}

		/// <summary>
		/// The sprites stand upright at direction 90, so each turns by its segment's direction less
		/// 90, negated because angles run counter-clockwise on screen.
		/// </summary>
		public void DrawTorso(Texture2D texture, Segment seg, Color color)
		{
			Global.spriteBatch.Draw(texture, seg.position, null, color, -(seg.direction - 90) * (float)Math.PI / 180f, new Vector2(texture.Width / 2, texture.Height / 2), 1f, flip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0);
		}

		/// <summary>
		/// The wing texture holds four square frames side by side; animateWings (0 to 1) runs
		/// through them once per flap.
		/// </summary>
		public void DrawWings(Vector2 position, float direction)
		{
			int size = Tex.playerWings.Height;
			int frame = (int)(animateWings * 4) % 4;

			Global.spriteBatch.Draw(Tex.playerWings, position, new Rectangle(frame * size, 0, size, size), Color.White, -(direction - 90) * (float)Math.PI / 180f, new Vector2(size / 2, size / 2), 2f, SpriteEffects.None, 0);
		}
	}
}
