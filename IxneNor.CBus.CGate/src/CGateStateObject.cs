using System.Net.Sockets;
using System.Text;

using IxneNor.CBus.Models;

namespace IxneNor.CBus.CGate.CommandApi;

/// <summary>
/// Per-receive state for an asynchronous socket read: the socket, a 256-byte buffer and the text
/// assembled so far.
/// </summary>
public class CGateStateObject : BaseModel
{
    // Size of receive buffer.  
    public const int BufferSize = 256;

    // Client socket.  
    public Socket? WorkSocket { get; set; }

    // Receive buffer.  
    public byte[] Buffer { get; set; } = new byte[BufferSize];

    // Received data string.  
    public StringBuilder Builder { get; } = new();
}
