/*
 * Four ways a controller can be reached: local, remote or temporary TCP, or USB;
 * LocalTcpConnection is the default.
 */
namespace IxneNor.CBus.Commission.ViewModels;

public enum CBusControllerInterfaceType
{
    LocalTcpConnection,
    RemoteTcpConnection,
    USBConnection,
    TemporaryTcpConnection
}
