/*
 * Three-level write contract; EventViewerHelper implements it without letting writer exceptions
 * escape.
 */
namespace Brarovo.Front.Api.IxleMex.Common.Interfaces
{
    public interface IEventViewerHelper
    {
        void WriteError(string message);
        void WriteWarning(string message);
        void WriteInfo(string message);
    }
}
