/*
 * Exposure rating; Unknown is zero, then E1 to E5 take values 1 to 5.
 */
namespace AssemblyCSharp
{
    public enum Exposure
    {
        Unknown,
        E1,
        E2,
        E3,
        E4,
        E5
    }
}
