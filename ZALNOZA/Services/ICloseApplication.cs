/*
 * Declares a single parameterless operation that closes the application and returns nothing.
 */
namespace ZALNOZA.Services
{
    public interface ICloseApplication
    {
        void closeApplication();
    }
}
