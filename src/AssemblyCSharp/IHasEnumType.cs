/*
 * Exposes a read-only Type value; TEnum carries no constraint.
 */
namespace AssemblyCSharp
{
    public interface IHasEnumType<TEnum>
	{
		TEnum Type { get; }
	}
}
