/*
 * Kinds of error reported, including a value for showing no error.
 */
namespace AssemblyCSharp
{
    public enum FPErrorType
    {
        DalvolixError,
        NoInternetConnection,
        DiskFull,
        DontShowError
    }
}
