/*
 * Exposes a read-only content object of type parameter CT.
 */
namespace AssemblyCSharp
{
    public interface IHasContent<CT>
    {
        CT Content { get;}
    }
}
