/*
 * Frames and runs an image upload over TCP. CmdEnum maps protocol command bytes to named
 * instances. Command packs or unpacks one frame: a version byte, a command byte, a four-byte
 * payload length, two zero bytes, then the payload. ImageTransfer connects, sends PIC_READ_START
 * with the image size, waits for PIC_READ_ACCEPT, and answers each PIC_READ_REQ with a slice of
 * the image until PIC_READ_END arrives. Incoming bytes collect in mReadData, which is shared
 * across reads and split into frames by GetOneCommandData. Progress and the final
 * Result/ErrorStatus pair go out through MyCallbackEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DataTransfer
{
    /// <summary>
    /// Each instance pairs a protocol command byte with a length value. The instances are the
    /// static fields at the end of the class, and FromCmd finds one by its byte.
    /// </summary>
    public class CmdEnum : Enumeration<CmdEnum>
    {
        /// <summary>
        /// コマンドデータ格納
        /// </summary>
        public byte Cmd { get; private set; }
        public int Length { get; private set; }

        // コンストラクタも private である必要
        private CmdEnum(string name, byte cmd, int length) : base(name)
        {
            (Cmd, Length) = (cmd, length);
        }

        /// <summary>
        /// コマンドからEnumに変換
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static CmdEnum FromCmd(byte value)
        {
            // Single throws when no entry in Values() has this byte, or when more than one does,
            // so an unknown command byte surfaces as an exception. Command.Analyzer catches it.
            return Values().Single(r => r.Cmd.Equals(value));
        }

        /// <summary>
        /// FromCmd relies on exactly one match per byte, so the command bytes 0x00 to 0x04 must
        /// stay distinct.
        /// </summary>
        public static readonly CmdEnum PIC_READ_START = new CmdEnum("PIC_READ_START", 0x00, 4);
        public static readonly CmdEnum PIC_READ_ACCEPT = new CmdEnum("PIC_READ_ACCEPT", 0x01, 4);
        public static readonly CmdEnum PIC_READ_REQ = new CmdEnum("PIC_READ_REQ", 0x02, 2);
        public static readonly CmdEnum PIC_READ_ANS = new CmdEnum("PIC_READ_ANS", 0x03, 3);
        public static readonly CmdEnum PIC_READ_END = new CmdEnum("PIC_READ_END", 0x04, 4);
    }

    /// <summary>
    /// Holds one frame's fields. Fill it either with Analyzer from received bytes or with one of
    /// the Builder overloads, then read it back with the getters or serialize it with GetBytes. A
    /// fresh instance has no command and no data, so a Builder call must come before GetBytes.
    /// </summary>
    internal class Command
    {
        private const string TAG = "Command";

        private byte mVersion = 0x00;
        private CmdEnum mCommand;
        private int mLength = 0;
        private byte[] mData;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Command(byte version = 0x01)
        {
            mVersion = version;
        }

        /// <summary>
        /// コマンドの解析
        /// </summary>
        /// <param name="cmdData"></param>
        public void Analyzer(byte[] cmdData)
        {
            // Any exception, such as an unknown command byte from FromCmd, is swallowed. Fields
            // assigned before the failure keep their new values: after a bad command byte,
            // mVersion is updated while mCommand and mLength keep their old values.
            try
            {
                // Frames shorter than the 8-byte header are ignored entirely and leave every field
                // unchanged.
                if (cmdData.Length >= 8)
                {
                    mVersion = cmdData[0];
                    mCommand = CmdEnum.FromCmd(cmdData[1]);
                    // Bytes 2 to 5 hold the payload length. Bytes 6 and 7 are the zero padding
                    // that GetBytes writes, and they are skipped.
                    mLength = cmdData.Skip(2).Take(4).ToArray().ToInt32(0, Endian.Big);
                    // mData is replaced only when bytes follow the header, so an 8-byte frame
                    // leaves it as it was. Everything after the header is taken as payload,
                    // whatever the length field says.
                    if (cmdData.Length > 8)
                    {
                        mData = cmdData.Skip(8).Take(cmdData.Length - 8).ToArray().TryReverse(Endian.Big);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// コマンドの生成
        /// </summary>
        /// <param name="cmd">コマンド</param>
        /// <param name="cmdData">格納データ</param>
        public void Builder(CmdEnum cmd, byte[] cmdData)
        {
            mCommand = cmd;
            // The payload is a fresh copy of cmdData passed through TryReverse with Endian.Big.
            // mLength keeps the caller's array length.
            mData = cmdData.ToArray().TryReverse(Endian.Big);
            mLength = cmdData.Length;
        }

        /// <summary>
        /// コマンドの生成
        /// </summary>
        /// <param name="cmd">コマンド</param>
        /// <param name="data">格納データ</param>
        public void Builder(CmdEnum cmd, int data)
        {
            mCommand = cmd;
            // The int becomes its four BitConverter bytes and goes through TryReverse(Endian.Big),
            // the same call Analyzer applies to incoming payloads. For PIC_READ_START this payload
            // carries the image size.
            mData = BitConverter.GetBytes(data).TryReverse(Endian.Big);

            mLength = mData.Length;
        }

        /// <summary>
        /// コマンドの生成
        /// </summary>
        /// <param name="ans">応答</param>
        /// <param name="size">データサイズ</param>
        /// <param name="data">格納データ</param>
        public void Builder(bool ans, short size, byte[] data)
        {
            // Always builds a PIC_READ_ANS payload: one status byte (1 for true, 0 for false), two
            // size bytes, then the data. For example, ans true, size 3 and a 3-byte array give a
            // 6-byte payload, which GetBytes turns into a 14-byte frame.
            mCommand = CmdEnum.PIC_READ_ANS;
            List<byte> l = new List<byte>
            {
                (byte)(ans ? 1 : 0)
            };
            // The size bytes come from the short parameter, not from data, so the caller must pass
            // the count it actually sends. ImageTransfer passes the chunk length.
            l.AddRange(BitConverter.GetBytes(size).TryReverse(Endian.Big));
            if (data != null)
            {
                // Image bytes go through TryReverse with Endian.Little, unlike the size field.
                // Null data sends only the three status and size bytes.
                l.AddRange(data.TryReverse(Endian.Little));
            }
            mData = l.ToArray();
            mLength = l.Count;
        }

        /// <summary>
        /// コマンドの取得
        /// </summary>
        /// <returns>生成したコマンド</returns>
        public byte[] GetBytes()
        {
            // Lays out the 8-byte header followed by mData. A PIC_READ_START built from an int
            // gives version, 0x00, four length bytes, two zero bytes and a 4-byte payload: 12
            // bytes in all.
            List<byte> cmdData = new List<byte>
            {
                mVersion,
                mCommand.Cmd
            };
            // The length field is recomputed from mData.Length, so mLength has no effect on the
            // output. GetOneCommandData and Analyzer read this field back with ToInt32(0,
            // Endian.Big).
            cmdData.AddRange(BitConverter.GetBytes(mData.Length).TryReverse(Endian.Big));
            // Bytes 6 and 7 are zero padding; receivers skip them by starting the payload at
            // offset 8.
            cmdData.Add(0);
            cmdData.Add(0);
            cmdData.AddRange(mData);

            return cmdData.ToArray();
        }

        /// <summary>
        /// コマンドを取得する
        /// </summary>
        /// <returns>コマンド</returns>
        public CmdEnum GetCommand()
        {
            return (mCommand);
        }

        /// <summary>
        /// 格納データ長を取得する
        /// </summary>
        /// <returns></returns>
        public int GetLength()
        {
            return (mLength);
        }

        /// <summary>
        /// 格納データを取得する
        /// </summary>
        /// <returns>格納データ</returns>
        public byte[] GetData()
        {
            return (mData);
        }
    }

    /// <summary>
    /// One instance runs one upload. Start calls the base TaskStart, Worker overrides the base's
    /// work method, and DoDispose closes the socket.
    /// </summary>
    public class ImageTransfer : TaskWorker
    {
        private const string TAG = "ImageTransfer";
        private const byte ProtocolVersion = 0x01;

        /// <summary>
        /// Four zero bytes. An ACCEPT or END payload equal to this means success; any other payload
        /// is looked up among the ErrorStatus codes.
        /// </summary>
        public readonly byte[] DATA_OK = new byte[4];

        /// <summary>
        /// Every loop in the worker checks this. Cancelling the token ends connection retries,
        /// waits and the transfer at the next iteration, and the status reached so far is then
        /// reported.
        /// </summary>
        private bool IsActive => !mCancelToken.IsCancellationRequested;

        private System.Net.Sockets.TcpClient mTcpClient;
        /// <summary>
        /// Receive buffer shared between successive GetOneCommandData calls. It is created only
        /// once a connection succeeds, and between calls it may hold the start of the next frame.
        /// </summary>
        private List<byte> mReadData;

        private readonly List<byte> mImageData;
        private readonly string mAddress;
        private readonly int mPort;
        /// <summary>
        /// All three timeouts are milliseconds. mTimeoutConnect bounds each connect attempt and the
        /// whole retry loop, mTimeoutOkNg bounds the wait for PIC_READ_ACCEPT, and mTimeoutTransfer
        /// bounds the wait for each message during transfer.
        /// </summary>
        private readonly int mTimeoutConnect;
        private readonly int mTimeoutOkNg;
        private readonly int mTimeoutTransfer;

        public ImageTransfer(byte[] imageData, string address, int port, int timeoutConnect, int timeoutOkNg, int timeoutTransfer)
            : base(TAG)
        {
            // new List<byte>(null) throws ArgumentNullException, so a null image is rejected here.
            // Worker copies this list again before sending, so this copy is never consumed.
            mImageData = new List<byte>(imageData);
            mAddress = address;
            mPort = port;
            mTimeoutConnect = timeoutConnect;
            mTimeoutOkNg = timeoutOkNg;
            mTimeoutTransfer = timeoutTransfer;
        }

        public event MyEventHandler MyCallbackEvent;
        public delegate void MyEventHandler(MyEventArgs e);
        /// <summary>
        /// Type records which constructor built the instance. Progress events fill only Progress,
        /// and Result events fill only Result and ErrorStatus; the other properties stay at their
        /// defaults.
        /// </summary>
        public class MyEventArgs : EventArgs
        {
            public CallBackType Type { get; private set; }
            public int Progress { get; private set; }
            public Result Result { get; private set; }
            public ErrorStatus ErrorStatus { get; private set; }

            public MyEventArgs(int progress)
            {
                Type = CallBackType.Progress;
                Progress = progress;
            }
            public MyEventArgs(Result result, ErrorStatus errorStatus)
            {
                Type = CallBackType.Result;
                Result = result;
                ErrorStatus = errorStatus;
            }
        }

        /// <summary>
        /// 非同期開始
        /// </summary>
        public void Start()
        {
            TaskStart();
        }

        protected override void DoDispose()
        {
            // Closing ignores errors, and clearing the reference turns a later close into a no-op.
            TcpClientSafeClose();
            mTcpClient = null;
        }

        private void TcpClientSafeClose()
        {
            try
            {
                if (mTcpClient != null)
                {
                    // The stream is closed only while connected, since GetStream throws on a
                    // client that is not connected.
                    if (mTcpClient.Connected)
                    {
                        mTcpClient.GetStream().Close();
                    }
                    mTcpClient.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 非同期処理
        /// </summary>
        protected override void Worker()
        {
            // Progress 0 is raised synchronously before anything else. The starting pair, Error
            // with Etc, is what gets reported if a later step fails without setting another
            // status.
            var sw = new System.Diagnostics.Stopwatch();
            SetProgress(0);
            var resultStatus = Result.Error;
            var errorStatus = ErrorStatus.Etc;
            Command command;

            // An empty image stops the worker with an exception before any connection is attempted
            // or any result event is raised.
            if (mImageData == null || mImageData.Count == 0)
            {
                throw new ArgumentNullException("画像データが不正です");
            }

            mTcpClient = null;

            if (mAddress != null)
            {
                System.Net.IPAddress address = null;
                try
                {
                    // A literal IP address is used directly. Otherwise the name is resolved by DNS
                    // and its first address is taken; lookup failures are swallowed and leave
                    // address null.
                    if (!System.Net.IPAddress.TryParse(mAddress, out address))
                    {
                        System.Net.IPAddress[] addr = System.Net.Dns.GetHostAddresses(mAddress);

                        if (addr.Length > 0)
                        {
                            address = addr[0];
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Retries until connected, cancelled, or mTimeoutConnect has elapsed in total.
                // Each attempt can itself wait up to mTimeoutConnect, so one timed-out attempt
                // already ends the loop. With a null address no attempt is made, and the loop
                // spins until the timeout.
                sw.Restart();
                while (IsActive)
                {
                    try
                    {
                        if (address != null)
                        {
                            mTcpClient = new System.Net.Sockets.TcpClient();
                            if (!mTcpClient.ConnectAsync(address, mPort).Wait(mTimeoutConnect))
                            {
                                TcpClientSafeClose();
                                mTcpClient = null;
                            }
                            else
                            {
                                // The receive buffer is created fresh for each successful
                                // connection, before GetOneCommandData first uses it.
                                mReadData = new List<byte>();
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        TcpClientSafeClose();
                        mTcpClient = null;
                    }
                    if (sw.ElapsedMilliseconds > mTimeoutConnect)
                    {
                        TcpClientSafeClose();
                        mTcpClient = null;
                        break;
                    }
                }
            }

            // No client here means address resolution failed, every connection attempt failed, or
            // the worker was cancelled before connecting. All of these report NoResponse1.
            if (mTcpClient == null)
            {
                resultStatus = Result.NoResponse1;
            }

            if (IsActive && mTcpClient != null)
            {
                try
                {
                    if (mTcpClient != null)
                    {
                        // Socket timeouts follow the current phase: mTimeoutOkNg for the
                        // handshake, then mTimeoutTransfer once the upload is accepted.
                        mTcpClient.ReceiveTimeout = mTimeoutOkNg;
                        mTcpClient.SendTimeout = mTimeoutOkNg;
                    }
                    int ImageSize = mImageData.Count;
                    // ImageData is the consumable copy, with sent chunks removed from its front.
                    // ImageSize keeps the original count for progress.
                    var ImageData = new List<byte>(mImageData);

                    // Both the client and the communicator are disposed when this block exits, on
                    // every break path and on exceptions.
                    using (mTcpClient)
                    using (TcpCommunicator ctrl = new TcpCommunicator(mTcpClient))
                    {
                        try
                        {
                            // One Receive runs before the first command is sent; its result and
                            // any exception are discarded.
                            ctrl.Receive();
                        }
                        catch(Exception)
                        {
                        }

                        command = new Command(ProtocolVersion);
                        command.Builder(CmdEnum.PIC_READ_START, ImageSize);
                        // PIC_READ_START送信
                        ctrl.Send(command.GetBytes());

                        // PIC_READ_ACCEPT受信待ち
                        sw.Restart();
                        // The stopwatch starts once for this loop, so mTimeoutOkNg bounds the
                        // whole wait for an accept, not each read.
                        while (IsActive)
                        {
                            var cmdData = GetOneCommandData(ctrl, mTimeoutOkNg);

                            if (cmdData.Length > 0)
                            {
                                command = new Command(ProtocolVersion);
                                command.Analyzer(cmdData);
                                // Any command other than PIC_READ_ACCEPT ends the handshake with
                                // the status still Error, so the transfer phase is skipped.
                                if (command.GetCommand() != CmdEnum.PIC_READ_ACCEPT)
                                {
                                    break;
                                }
                                else
                                {
                                    // An all-zero payload accepts the upload. Any other payload is
                                    // matched against each ErrorStatus code, giving Transfer plus
                                    // that status; an unmatched payload leaves Error with Etc.
                                    if (DATA_OK.SequenceEqual(command.GetData()))
                                    {
                                        resultStatus = Result.Ok;
                                        break;
                                    }
                                    else
                                    {
                                        errorStatus = ErrorStatus.Etc;
                                        foreach (var e in Enumeration<ErrorStatus>.Values())
                                        {
                                            if(e.Code != null && e.Code.SequenceEqual(command.GetData()))
                                            {
                                                resultStatus = Result.Transfer;
                                                errorStatus = e;
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                }
                            }

                            if (sw.ElapsedMilliseconds > mTimeoutOkNg)
                            {
                                resultStatus = Result.NoResponse1;
                                break;
                            }
                        }
                        // PIC_READ_ACCEPTを受信して正常受信を、サーバーに伝えて、画像データ送信開始
                        if (IsActive && resultStatus == Result.Ok)
                        {
                            if (mTcpClient != null)
                            {
                                mTcpClient.ReceiveTimeout = mTimeoutTransfer;
                                mTcpClient.SendTimeout = mTimeoutTransfer;
                            }

                            // Transfer also serves as the status for a failure inside this phase.
                            // Only PIC_READ_END with DATA_OK changes it to Complete, and a message
                            // timeout changes it to NoResponse2.
                            resultStatus = Result.Transfer;

                            while (IsActive)
                            {
                                // Restarted on every iteration, so mTimeoutTransfer applies to the
                                // gap between messages, not to the whole upload.
                                sw.Restart();

                                var cmdData = GetOneCommandData(ctrl, mTimeoutTransfer);

                                if (cmdData.Length > 0)
                                {
                                    command = new Command(ProtocolVersion);
                                    command.Analyzer(cmdData);
                                    if (command.GetCommand() == CmdEnum.PIC_READ_REQ)
                                    {
                                        // A request must carry exactly two bytes, the size the
                                        // server wants. Any other length ends the transfer with
                                        // Transfer and Etc.
                                        if (command.GetData().Length == 2)
                                        {
                                            Int32 dataLength = command.GetData().ToShort();
                                            // Requests of up to 1024 bytes are served. A larger
                                            // request gets a negative answer (status 0, size 0, no
                                            // data), and the loop waits for the next request.
                                            if (dataLength <= 1024)
                                            {
                                                if (ImageData.Count > 0)
                                                {
                                                    // The chunk is the smaller of the requested size and
                                                    // what remains. With ImageSize 2500 and three
                                                    // 1024-byte requests, 1024, 1024 and then 452 bytes
                                                    // are sent. That leaves 1476, 452 and then 0,
                                                    // reported as progress 41, 82 and 100.
                                                    byte[] temp = ImageData.Take(Math.Min(dataLength, ImageData.Count)).ToArray();
                                                    short writeLength = (short)temp.Length;

                                                    command = new Command(ProtocolVersion);
                                                    command.Builder(true, writeLength, temp);
                                                    ctrl.Send(command.GetBytes());

                                                    ImageData.RemoveRange(0, writeLength);
                                                    // The progress task is not awaited, so handlers run
                                                    // on the thread pool and may finish out of order
                                                    // with each other or with the final result event.
                                                    SetProgressAsync(100 - (int)((ImageData.Count / (ImageSize * 1f)) * 100f));
                                                }
                                                else
                                                {
                                                    // Once the image is used up, further requests get a
                                                    // positive answer with size 0 and no data.
                                                    command = new Command(ProtocolVersion);
                                                    command.Builder(true, 0, null);
                                                    ctrl.Send(command.GetBytes());
                                                }
                                            }
                                            else
                                            {
                                                command = new Command(ProtocolVersion);
                                                command.Builder(false, 0, null);
                                                ctrl.Send(command.GetBytes());
                                            }
                                        }
                                        else
                                        {
                                            resultStatus = Result.Transfer;
                                            errorStatus = ErrorStatus.Etc;
                                            break;
                                        }
                                    }
                                    else if (command.GetCommand() == CmdEnum.PIC_READ_END)
                                    {
                                        // PIC_READ_END with an all-zero payload is the only path
                                        // to Complete. A non-zero payload is matched to an
                                        // ErrorStatus as in the handshake, and the status stays
                                        // Transfer either way.
                                        if (DATA_OK.SequenceEqual(command.GetData()))
                                        {
                                            resultStatus = Result.Complete;
                                            break;
                                        }
                                        else
                                        {
                                            errorStatus = ErrorStatus.Etc;
                                            foreach (var e in Enumeration<ErrorStatus>.Values())
                                            {
                                                if (e.Code != null && e.Code.SequenceEqual(command.GetData()))
                                                {
                                                    resultStatus = Result.Transfer;
                                                    errorStatus = e;
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Any command other than REQ or END during transfer ends
                                        // it with Transfer and Etc.
                                        errorStatus = ErrorStatus.Etc;
                                        break;
                                    }
                                }

                                if (sw.ElapsedMilliseconds > mTimeoutTransfer)
                                {
                                    resultStatus = Result.NoResponse2;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            sw.Reset();

            // Reported on every path that reaches here, including cancellation and swallowed
            // exceptions. The task is started but not awaited, so Worker can return before the
            // handlers run.
            SetResultAsync(resultStatus, errorStatus);
        }

        /// <summary>
        /// データ受信
        /// </summary>
        /// <param name="timeout">受信のタイムアウト(ms)</param>
        /// <returns>受信データ</returns>
        private byte[] GetOneCommandData(TcpCommunicator tcpCom, int timeout)
        {
            // Returns the first complete frame at the front of mReadData, or an empty array on
            // timeout, cancellation or an exception. Bytes beyond that frame stay buffered for the
            // next call. For example, with 20 bytes buffered and a length field of 4, the first 12
            // bytes are returned and 8 remain.
            List<byte> retData = new List<byte>();
            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                while (IsActive)
                {
                    // Receive is polled repeatedly; null or empty reads just fall through to the
                    // frame and timeout checks.
                    var buffData = tcpCom.Receive();
                    if (buffData != null && buffData.Length > 0)
                    {
                        mReadData.AddRange(buffData);
                    }
                    // 先頭ブロックから有効とする
                    if (mReadData.Count >= 8)
                    {
                        // The frame is taken to start at offset 0 of the buffer. The header's
                        // length field plus 8 gives the whole frame size.
                        int dataLength = mReadData.Skip(2).Take(4).ToArray().ToInt32(0, Endian.Big);

                        if (mReadData.Count >= 8 + dataLength)
                        {
                            retData = mReadData.Take(8 + dataLength).ToList<byte>();
                            mReadData.RemoveRange(0, 8 + dataLength);
                            break;
                        }
                    }
                    // The timeout counts from the start of this call, across all reads.
                    if (sw.ElapsedMilliseconds > timeout)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                sw.Stop();
            }

            return retData.ToArray();
        }

        private void SetProgress(int progress)
        {
            // Handlers run on the calling thread; the Async variants wrap this call in Task.Run.
            MyCallbackEvent?.Invoke(new MyEventArgs(progress));
        }

        public async System.Threading.Tasks.Task SetProgressAsync(int progress)
        {
            await System.Threading.Tasks.Task.Run(() => SetProgress(progress));
        }

        private void SetResult(Result result, ErrorStatus errorStatus)
        {
            MyCallbackEvent?.Invoke(new MyEventArgs(result, errorStatus));
        }

        public async System.Threading.Tasks.Task SetResultAsync(Result result, ErrorStatus errorStatus)
        {
            await System.Threading.Tasks.Task.Run(() => SetResult(result, errorStatus));
        }
    }
}
