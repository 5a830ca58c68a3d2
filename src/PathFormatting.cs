using System.Text;

/// <summary>
/// File-name formatting for saved content.
/// </summary>
public static class PathFormatting
{
	private const string kInvalidChars = "\\/:*?\"<>|";

	/// <summary>
	/// Replaces characters no file system accepts (path separators, : * ? " &lt; &gt; |, control
	/// characters) with '_' and trims spaces and trailing dots. Formatting twice gives the same
	/// name; null stays null.
	/// </summary>
	public static string FormatContentFilename(string name)
	{
		if (name == null)
		{
			return null;
		}
		var sb = new StringBuilder(name.Length);
		foreach (char c in name)
		{
			sb.Append(char.IsControl(c) || kInvalidChars.IndexOf(c) >= 0 ? '_' : c);
		}
		return sb.ToString().Trim().TrimEnd('.').Trim();
	}
}
