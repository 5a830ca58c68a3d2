/// <summary>
/// Source revision of the build; null when the build carries none.
/// </summary>
public static class SvnRevision
{
	/// <summary>
	/// Read from the assembly's informational version after a '+' (e.g. "1.0+abc123"), else null.
	/// </summary>
	public static string Value
	{
		get
		{
			var attribute = (System.Reflection.AssemblyInformationalVersionAttribute)System.Attribute.GetCustomAttribute(
				typeof(SvnRevision).Assembly, typeof(System.Reflection.AssemblyInformationalVersionAttribute));
			if (attribute == null || string.IsNullOrEmpty(attribute.InformationalVersion))
			{
				return null;
			}
			int plus = attribute.InformationalVersion.IndexOf('+');
			return plus < 0 || plus == attribute.InformationalVersion.Length - 1 ? null : attribute.InformationalVersion.Substring(plus + 1);
		}
	}
}
