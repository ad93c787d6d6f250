/*
 * Holds one player's progression: level, food, currencies, skill ranks, keys, activated map
 * points, an explored-map bitmap and lifetime counters. LevelUp grants skill points, which
 * UpgradeSkill spends and DowngradeSkill refunds at rank times 5. Write and Read must keep the
 * same field order and types, and Read uses Profile.openVersion to decide whether the trailing
 * primaryControl flag is present. SetAutoMap and CheckAutoMap pack a 128x128 grid, each cell
 * covering 4x4 tiles, into one bit per cell.
 */
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Coral
{
	class Stats
	{
		public const int maxKeys = 8;
		public const int maxActivated = 256;
		public const int maxSkills = 16;
		public const int showSkills = 2;
		public const int maxAutoMap = 128 * 128 / 8; // max map size (128x128) / 8 (bits per byte) = 2048
		public int index = -1;
		public int level = 1;
		public int skillPoints;
		public int food;
		public int coins;
		public int amulets;
		public int maxHealth;
		public int maxMana;
		public int maxTail;
		public bool wings;
		public int coinsTotal;
		public int coinsSpent;
		public int dirtDestroyed;
		public int powerUpsTotal;
		public int deaths;
		public int enemiesKilled;
		public int spawnX = 214;
		public int spawnY = 282;
		public bool primaryControl = true;
		public bool[] hasKey = new bool[maxKeys];
		/// <summary>
		/// Stored as short, with -1 marking a free slot; slots are filled from the front.
		/// </summary>
		public short[] activatedX = new short[maxActivated];
		public short[] activatedY = new short[maxActivated];
		public int[] skillRank = new int[maxSkills];
		public int[] skillFloor = new int[maxSkills];  // Cannot deskill base skills such as Armor and Health.
		public byte[] autoMap = new byte[maxAutoMap];

		public Stats()
		{
			for (int i = 0; i < maxSkills; ++i)
			{
				// Every skill starts at rank 1 and cannot be downgraded below that.
				skillRank[i] = 1;
				skillFloor[i] = 1;
			}
			for (int i = 0; i < maxKeys; ++i)
				hasKey[i] = false;
			for (int i = 0; i < maxActivated; ++i)
			{
				activatedX[i] = -1;
				activatedY[i] = -1;
			}
			for (int i = 0; i < maxAutoMap; ++i)
				autoMap[i] = 0;
		}

		public void RegisterActivated(int x, int y)
		{
			// Duplicates are caught before a free slot is taken. Once all 256 slots are used, new
			// points are silently dropped.
			for (int i = 0; i < maxActivated; ++i)
			{
				if (activatedX[i] == x && activatedY[i] == y) return;
				if (activatedX[i] == -1)
				{
					activatedX[i] = (short)x;
					activatedY[i] = (short)y;
					return;
				}
			}
		}

		public bool IsActivated(int x, int y)
		{
			for (int i = 0; i < maxActivated; ++i)
				if (activatedX[i] == x && activatedY[i] == y) return true;
			return false;
		}

		public int GetFoodNeeded()
		{
			// Food needed is 8 times the level up to level 3, then stays at 32.
			switch(level)
			{
				case 1:
					return 8;
				case 2:
					return 16;
				case 3:
					return 24;
				default:
					return 32;
			}
		}

		public void LevelUp()
		{
			// Leftover food carries over; for example, 10 food at level 1 leaves 2 food at level
			// 2.
			food -= GetFoodNeeded();
			level++;
			skillPoints += 5;
		}

		public float GetMaxHealth()
		{
			return 10;
		}

		// Cost for next upgrade.
		public int GetNextRankCost(Skills skill)
		{
			// Rank 1 costs 5 to raise, and rank 4 costs 20, so going from rank 1 to the cap of 5
			// costs 50 in total.
			int cost = (this.skillRank[(int)skill]) * 5;
			return cost;
		}

		public int GetMaxRank(Skills skill)
		{
			return 5;
		}

		public bool UpgradeSkill(Skills skill)
		{
			int cost = 0;
			//get cost
			cost = GetNextRankCost(skill);
			
			// Cost is checked before the rank cap, and either failure leaves the points untouched.
			if (cost > skillPoints)
				return false;

			if (skillRank[(int)skill] >= GetMaxRank(skill)) { return false; }
			skillRank[(int)skill]++;
			skillPoints -= cost;
			
			return true;
		}

		public bool DowngradeSkill(Skills skill)
		{
			int rank = this.skillRank[(int)skill];
			int cost = 0;
			if (rank <= skillFloor[(int)skill]) // Catch skills that shouldn't be downgraded.
				return false;

			skillRank[(int)skill]--;
			//get cost
			cost = (skillRank[(int)skill]) * 5;
			skillPoints += cost;
			return true;
		}

		public void Write(BinaryWriter stream)
		{
			// Seven zero ints pad the layout. With them the record is 3238 bytes, and Read must
			// consume exactly the same sequence.
			int temp = 0; // Used for null bytes.
			stream.Write(level);
			stream.Write(food);
			stream.Write(coins);
			stream.Write(skillPoints);
			for (int i = 0; i < maxSkills; ++i)
				stream.Write(skillRank[i]);
			for (int i = 0; i < maxActivated; ++i)
			{
				stream.Write(activatedX[i]);
				stream.Write(activatedY[i]);
			}
			for (int i = 0; i < maxKeys; ++i)
				stream.Write(hasKey[i]);
			for (int i = 0; i < maxAutoMap; ++i)
				stream.Write(autoMap[i]);
			stream.Write(coinsSpent);
			stream.Write(coinsTotal);
			stream.Write(dirtDestroyed);
			stream.Write(powerUpsTotal);
			stream.Write(deaths);
			stream.Write(enemiesKilled);
			stream.Write(spawnX);
			stream.Write(spawnY);
			stream.Write(amulets);
			stream.Write(maxHealth);
			stream.Write(maxMana);
			stream.Write(maxTail);
			stream.Write(wings);
			stream.Write(temp);
			stream.Write(temp);
			stream.Write(temp);
			stream.Write(temp);
			stream.Write(temp);
			stream.Write(temp);
			stream.Write(temp);
			stream.Write(primaryControl);
		}

		public void Read(BinaryReader stream)
		{
			level = stream.ReadInt32();
			food = stream.ReadInt32();
			coins = stream.ReadInt32();
			skillPoints = stream.ReadInt32();
			for (int i = 0; i < maxSkills; ++i)
				skillRank[i] = stream.ReadInt32();
			for (int i = 0; i < maxActivated; ++i)
			{
				activatedX[i] = stream.ReadInt16();
				activatedY[i] = stream.ReadInt16();
			}
			for (int i = 0; i < maxKeys; ++i)
				hasKey[i] = stream.ReadBoolean();
			for (int i = 0; i < maxAutoMap; ++i)
				autoMap[i] = stream.ReadByte();
			coinsSpent = stream.ReadInt32();
			coinsTotal = stream.ReadInt32();
			dirtDestroyed = stream.ReadInt32();
			powerUpsTotal = stream.ReadInt32();
			deaths = stream.ReadInt32();
			enemiesKilled = stream.ReadInt32();
			spawnX = stream.ReadInt32();
			spawnY = stream.ReadInt32();
			amulets = stream.ReadInt32();
			maxHealth = stream.ReadInt32();
			maxMana = stream.ReadInt32();
			maxTail = stream.ReadInt32();
			wings = stream.ReadBoolean();
			// Discards the seven padding ints written by Write.
			stream.ReadInt32();
			stream.ReadInt32();
			stream.ReadInt32();
			stream.ReadInt32();
			stream.ReadInt32();
			stream.ReadInt32();
			stream.ReadInt32();
			// Saves from profile versions before 2 end at the padding, so primaryControl falls
			// back to true for them.
			if (Profile.openVersion >= 2)
				primaryControl = stream.ReadBoolean();
			else
				primaryControl = true;
		}

		public void ResetCampaign()
		{
			// Coins, keys, activated points, the auto-map and the counters survive a campaign
			// reset.
			level = 1;
			food = 0;
			skillPoints = 0;
			for (int i = 0; i < maxSkills; ++i)
				skillRank[i] = skillFloor[i] = 1;
		}

		public void AllKeys()
		{
			for (int i = 0; i < maxKeys; ++i)
				hasKey[i] = true;
		}

		public void SetAutoMap (int x, int y)
		{
			// Each map cell covers 4x4 tiles, and 16 bytes hold one row of 128 cells. For example,
			// tile (100,40) maps to cell (25,10), which is byte 3 + 160 = 163, bit 1.
			x = x / 4;
			y = y / 4;
			if (x < 0 || y < 0 || x >= 128 || y >= 128) return;
			int byteId = (x / 8) + (y * 16);
			int bitId = x % 8;
			autoMap[byteId] |= (byte)(1 << bitId);
		}

		public bool CheckAutoMap(int x, int y)
		{
			// Uses the same packing as SetAutoMap, and coordinates outside the grid read as
			// unexplored.
			x = x / 4;
			y = y / 4;
			if (x < 0 || y < 0 || x >= 128 || y >= 128) return false;
			int byteId = (x / 8) + (y * 16);
			int bitId = x % 8;
			if ((autoMap[byteId] & (byte)(1 << bitId)) != 0)
				return true;
			return false;
		}
	}
}
