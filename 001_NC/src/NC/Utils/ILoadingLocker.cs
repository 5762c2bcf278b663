namespace NC.Utils
{
    /// <summary>
    /// Lets the loading screen wait until an object is ready.
    /// </summary>
    public interface ILoadingLocker
    {
        /// <summary>
        /// used by the loading scene to see if we need to hide loading?
        /// </summary>
        bool IsReadyForLoading();
    }
}
