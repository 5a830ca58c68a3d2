// Stand-in for the Standalone File Browser (SFB): the dialogs answer with the paths a setting holds.
namespace SFB
{
	public struct ExtensionFilter
	{
		public string Name;
		public string[] Extensions;

		public ExtensionFilter(string filterName, params string[] filterExtensions)
		{
			Name = filterName;
			Extensions = filterExtensions;
		}
	}

	/// <summary>No window opens: each dialog returns NextPaths (empty, as when cancelled, unless set).</summary>
	public static class StandaloneFileBrowser
	{
		/// <summary>What the next dialogs answer; set by the host or a test.</summary>
		public static string[] NextPaths = new string[0];

		static string[] Answer()
		{
			return NextPaths == null ? new string[0] : (string[])NextPaths.Clone();
		}

		public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
		{
			return Answer();
		}

		public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
		{
			return Answer();
		}

		public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
		{
			return Answer();
		}

		public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
		{
			string[] paths = Answer();
			return paths.Length > 0 ? paths[0] : "";
		}
	}
}
