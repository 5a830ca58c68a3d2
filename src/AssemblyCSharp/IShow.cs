namespace AssemblyCSharp
{
    /// <summary>
    /// When implemented, means that the object can be shown or hidden
    /// </summary>
    public interface IShow
    {
        /// <summary>
        /// on defaults to true, so Show() shows and Show(false) hides.
        /// </summary>
        void Show(bool on = true);
    }
}
