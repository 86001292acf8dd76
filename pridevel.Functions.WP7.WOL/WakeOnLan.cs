using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace pridevel.Functions.WP7.WOL
{
    /// <summary>
    /// Sends out a magic packet/ wake-on-LAN. This class only works over UDP.
    /// </summary>
    public class WakeOnLan : IDisposable
    {
        /// <summary>
        /// This event is static, so every instance shares it.
        /// </summary>
        private static ManualResetEvent _readyEvent = new ManualResetEvent( false );
        // wait for max. 3 seconds
        private const int TIMEOUT = 3000;

        private Socket _socket;

        /// <summary>
        /// Constructs the WOL packet sender.
        /// </summary>
        public WakeOnLan() {
            // UDP per default
            _socket = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp );
        }

        ~WakeOnLan() {
            Dispose();
        }

        /// <summary>
        /// Sends out a WOL packet to a PC with the specified MacAddress.
        /// </summary>
        /// <param name="computer"></param>
        /// <param name="port"></param>
        /// <param name="macAddress"></param>
        public void SendSignal( string computer, int port, string macAddress ) {
            if (_socket != null) {
                // parse IP address
                var hostAddress = IPAddress.Parse( computer );
                // the mac address is passed as a string, split to get bytes
                var mac = macAddress.Split( ':', '-' );
                var macData = new byte[ mac.Length ];
                // Each part between ':' or '-' is read as hex, so "1A" becomes 26. A part above FF
                // throws OverflowException, and a non-hex part throws FormatException.
                for (int i = 0; i < mac.Length; i++)
                    macData[ i ] = Convert.ToByte( Convert.ToUInt32( mac[ i ], 16 ) );

                // create sender
                SocketAsyncEventArgs sender = new SocketAsyncEventArgs() { RemoteEndPoint = new IPEndPoint( hostAddress, port ) };

                // event handler called when sent is complete
                sender.Completed += ( sd, args ) => { _readyEvent.Set(); };

                // create the magic packet to send
                var bytes = MagicPacket( macData );
                // The whole packet goes out as a single datagram.
                sender.SetBuffer( bytes, 0, bytes.Length );

                // SendSignal the packet; a send that completes at once raises no Completed event
                _readyEvent.Reset();
                if (!_socket.SendToAsync( sender ))
                    _readyEvent.Set();
                _readyEvent.WaitOne( TIMEOUT );
                if (sender.SocketError != SocketError.Success)
                    throw new SocketException( (int)sender.SocketError );
            }
            else
                throw new InvalidOperationException( "Socket is not initialized." );
        }

        /// <summary>
        /// Construct the magic packet.
        /// 6 times byte 0xFF (synchronisation stream) + 16 times the target MAC
        /// </summary>
        /// <param name="macAddress">The MAC address of the target computer.</param>
        /// <returns></returns>
        private byte[] MagicPacket( byte[] macAddress ) {
            // 102 bytes is 6 sync bytes plus 16 copies of a 6-byte address (6 + 16 × 6). Only the
            // first six address bytes are copied, so fewer than six throws
            // IndexOutOfRangeException and extra bytes are ignored.
            var bytes = new byte[ 102 ];
            for (int i = 0; i < 6; i++)
                bytes[ i ] = 0xFF;
            // The loop starts at 1 so the first copy lands at offset 6, right after the sync
            // bytes. The last copy fills offsets 96 to 101.
            for (int i = 1; i <= 16; i++)
                for (int j = 0; j < 6; j++)
                    bytes[ i * 6 + j ] = macAddress[ j ];
            return bytes;
        }

        public void Dispose() {
            _socket.Close();
            _socket.Dispose();
        }
    }
}
