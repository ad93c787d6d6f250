using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace Coral
{
	/// <summary>
	/// The player's progress and its save on the storage device. The menus only raise
	/// loadRequested and saveRequested; the game loop hands them to Update, which serves each once.
	/// </summary>
	static class Profile
	{
		/// <summary>
		/// Version 2 saves end with primaryControl, which Stats.Read takes only from version 2 on.
		/// </summary>
		public const int version = 2;
		public const string containerName = "Coral";
		public const string fileName = "Profile.dat";

		public static Stats stats = new Stats();
		public static int openVersion = version;

		public static StorageDevice storageDevice = null;

		public static bool loadRequested = false;
		public static bool saveRequested = false;
		public static bool loadSuccess = false;
		public static bool loadFailed = false;
		public static bool storageSelectFail = false;

		public static void Update()
		{
			if (loadRequested)
			{
				Load();
				loadRequested = false;
			}

			if (saveRequested)
			{
				Save();
				saveRequested = false;
			}
		}

		/// <summary>
		/// Asks the guide for a device when there is none or it has gone; storageSelectFail tells
		/// that none was chosen.
		/// </summary>
		public static void ValidateStorage()
		{
			if (storageDevice != null && storageDevice.IsConnected)
				return;

			storageDevice = Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(null, null));
			storageSelectFail = (storageDevice == null);
		}

		/// <summary>
		/// No save on the device is a new player: loadFailed, and the stats stay as constructed.
		/// </summary>
		public static void Load()
		{
			ValidateStorage();
			if (storageSelectFail)
				return;

			using (StorageContainer container = storageDevice.OpenContainer(containerName))
			{
				string filename = Path.Combine(container.Path, fileName);

				if (!File.Exists(filename))
				{
					loadFailed = true;
					return;
				}

				using (BinaryReader reader = new BinaryReader(File.OpenRead(filename)))
				{
					openVersion = reader.ReadInt32();
					stats = new Stats();
					stats.Read(reader);
				}
			}

			loadSuccess = true;
		}

		public static void Save()
		{
			ValidateStorage();
			if (storageSelectFail)
				return;

			using (StorageContainer container = storageDevice.OpenContainer(containerName))
			using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(container.Path, fileName))))
			{
				writer.Write(version);
				stats.Write(writer);
			}

			Menu.ShowMessage("Progress saved.", Color.White, 3);
		}
	}
}
