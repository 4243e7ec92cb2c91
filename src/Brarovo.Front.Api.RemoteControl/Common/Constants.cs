/*
 * Shared constants naming the remote service and operation, and bounding operation-name length.
 */
namespace Brarovo.Front.Api.RemoteControl.Common
{
    public static class Constants
    {
        public const string RemoteServiceName = "Brarovo.Front.Api.RemoteControl";
        public const string RemoteOperationName = "Rmt";
        public const int MaxOperationNameLength = 50;
    }
}
