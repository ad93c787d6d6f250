// Stand-in for Microsoft.Xna.Framework.Storage, the console's storage device, which MonoGame does
// not have. The one device is this machine's disk: a container is a folder under the user's data
// folder, or under the folder that the STORAGE_ROOT environment setting names.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
	public class StorageDevice
	{
		public static string Root
		{
			get
			{
				string root = Environment.GetEnvironmentVariable("STORAGE_ROOT");
				if (string.IsNullOrEmpty(root))
					root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SavedGames");
				return root;
			}
		}

		public bool IsConnected { get { return true; } }

		public StorageContainer OpenContainer(string titleName)
		{
			return new StorageContainer(Path.Combine(Root, titleName));
		}
	}

	public class StorageContainer : IDisposable
	{
		public string Path { get; private set; }

		public StorageContainer(string path)
		{
			Path = path;
			Directory.CreateDirectory(path);
		}

		public void Dispose()
		{
		}
	}
}
