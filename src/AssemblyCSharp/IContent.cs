/*
 * Content item with a readable and settable string identifier.
 */
namespace AssemblyCSharp
{
    public interface IContent
    {
        string Id { get; set; }
    }
}
