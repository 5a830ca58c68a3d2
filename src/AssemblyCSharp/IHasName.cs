/*
 * Exposes a read-only name string.
 */
namespace AssemblyCSharp
{
	public interface IHasName
	{
		string Name { get;}
	}
}
