/*
 * Declares on and off states for a monitor and a client.
 */
namespace Structures
{
    public enum Status
    {
        MonitorOn,
        MonitorOff,
        ClientOn,
        ClientOff
    }
}
