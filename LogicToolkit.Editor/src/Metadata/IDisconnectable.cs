/*
 * Implemented by anything that can be disconnected on request.
 */
namespace Metadata
{
    internal interface IDisconnectable
    {
        void Disconnect();
    }
}
