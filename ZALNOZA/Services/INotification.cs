/*
 * Declares a single operation that creates a notification from a title and a message.
 */
namespace ZALNOZA.Services
{
    public interface INotification
    {
        void CreateNotification(string title, string message);
    }
}
