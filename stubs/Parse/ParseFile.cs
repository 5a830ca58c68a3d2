// Stand-in for the Parse SDK: ParseFile, files kept in the store folder and given a file:// URL.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Parse
{
	/// <summary>A file; saving writes it under the store folder's "files" folder.</summary>
	public class ParseFile
	{
		byte[] data;

		public ParseFile(string name, Stream data)
		{
			Name = name;
			using (var copy = new MemoryStream())
			{
				data.CopyTo(copy);
				this.data = copy.ToArray();
			}
		}

		internal ParseFile(string name, Uri url)
		{
			Name = name;
			Url = url;
		}

		public string Name { get; private set; }

		public Uri Url { get; private set; }

		internal bool IsSaved
		{
			get { return Url != null; }
		}

		public Task SaveAsync()
		{
			return Task.Run(() =>
			{
				lock (ParseStore.Lock)
				{
					SaveLocked();
				}
			});
		}

		internal void SaveLocked()
		{
			if (IsSaved)
			{
				return;
			}
			string stored = Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(Name);
			string path = Path.Combine(ParseStore.FilesFolder, stored);
			File.WriteAllBytes(path, data ?? new byte[0]);
			Name = stored;
			Url = new Uri(Path.GetFullPath(path));
		}
	}
}
