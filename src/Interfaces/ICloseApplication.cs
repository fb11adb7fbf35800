namespace Bellario.Interfaces
{
    /// <summary>
    /// Closes the app; each platform registers its own implementation in the DependencyService.
    /// </summary>
    public interface ICloseApplication
    {
        void closeApplication();
    }
}
