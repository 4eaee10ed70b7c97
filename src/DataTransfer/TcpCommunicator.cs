/*
 * Sends and receives over a TcpClient that is already connected. Send writes the whole array to
 * the stream. Receive polls the socket briefly and returns what one read yields, so an empty
 * result means either that nothing arrived yet or that the peer closed.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace DataTransfer
{
    /// <summary>
    /// 接続済みの TcpClient で送受信する。
    /// </summary>
    public class TcpCommunicator : IDisposable
    {
        private const int PollMilliseconds = 10;
        private const int ReceiveBufferSize = 8192;

        private readonly Socket mSocket;
        private readonly NetworkStream mStream;

        public TcpCommunicator(TcpClient client)
        {
            mSocket = client.Client;
            mStream = client.GetStream();
        }

        public void Send(byte[] data)
        {
            mStream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// 届いているデータを返す。短い待ちの間に何も届かなければ空の配列を返す。
        /// </summary>
        public byte[] Receive()
        {
            // Poll takes microseconds, so 10 ms becomes 10000; on a timeout no read is attempted.
            if (!mSocket.Poll(PollMilliseconds * 1000, SelectMode.SelectRead))
            {
                return new byte[0];
            }
            byte[] buffer = new byte[ReceiveBufferSize];
            int length = mStream.Read(buffer, 0, buffer.Length);
            if (length == 0)
            {
                // 相手が切断した: もう何も届かないので、空回りしないよう待ってから返す
                Thread.Sleep(PollMilliseconds);
            }
            // Trims the 8192-byte buffer to the bytes actually read. A zero-length read gives an
            // empty array, the same as a poll timeout.
            Array.Resize(ref buffer, length);
            return buffer;
        }

        public void Dispose()
        {
            mStream.Dispose();
        }
    }
}
