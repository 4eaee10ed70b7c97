// Stand-in for the receiving device. It is not the device: it plays the device's side of the
// PIC_READ_* protocol (src/DataTransfer/CmdEnum.cs) on 127.0.0.1, so that a transfer runs for real.
// Frames: byte 0 version, byte 1 command, bytes 2-5 payload length big-endian, bytes 6-7 zero,
// payload from byte 8.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class DeviceStub
{
    public const int DefaultPort = 50000;

    private const byte Version = 0x01;
    private const byte PicReadStart = 0x00;
    private const byte PicReadAccept = 0x01;
    private const byte PicReadReq = 0x02;
    private const byte PicReadAns = 0x03;
    private const byte PicReadEnd = 0x04;
    private const int MaxRequest = 1024;

    private readonly TcpListener mListener;
    private readonly string mOutputFolder;
    private readonly int mAcceptCode;
    private readonly int mEndCode;

    public DeviceStub(int port, string outputFolder, int acceptCode, int endCode)
    {
        mListener = new TcpListener(IPAddress.Loopback, port);
        mOutputFolder = outputFolder;
        mAcceptCode = acceptCode;
        mEndCode = endCode;
    }

    public int Port => ((IPEndPoint)mListener.LocalEndpoint).Port;

    public void Start()
    {
        Directory.CreateDirectory(mOutputFolder);
        mListener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        mListener.Stop();
    }

    private void Serve()
    {
        try
        {
            while (true)
            {
                using (var client = mListener.AcceptTcpClient())
                {
                    client.ReceiveTimeout = 10000;
                    try
                    {
                        Console.WriteLine(Transfer(client.GetStream()));
                    }
                    catch (Exception e) when (e is IOException || e is InvalidDataException)
                    {
                        Console.WriteLine("transfer broken off: " + e.Message);
                    }
                }
            }
        }
        catch (Exception e) when (e is SocketException || e is InvalidOperationException)
        {
            // Stop() closed the listener.
        }
    }

    private string Transfer(NetworkStream stream)
    {
        byte[] payload = ReadFrame(stream, PicReadStart);
        int size = ReadBigEndian(payload, 0, 4);
        WriteFrame(stream, PicReadAccept, BigEndian(mAcceptCode, 4));
        if (mAcceptCode != 0)
        {
            return $"refused a picture of {size} bytes with code {mAcceptCode}";
        }

        var image = new MemoryStream();
        while (image.Length < size)
        {
            WriteFrame(stream, PicReadReq, BigEndian(MaxRequest, 2));
            payload = ReadFrame(stream, PicReadAns);
            int length = ReadBigEndian(payload, 1, 2);
            if (payload[0] != 1 || length == 0)
            {
                throw new InvalidDataException("the request was not answered with data");
            }
            image.Write(payload, 3, length);
        }

        string path = Path.Combine(mOutputFolder, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".jpg");
        if (mEndCode == 0)
        {
            File.WriteAllBytes(path, image.ToArray());
        }
        WriteFrame(stream, PicReadEnd, BigEndian(mEndCode, 4));
        return mEndCode == 0 ? $"received {image.Length} bytes into {path}" : $"received {image.Length} bytes, ended with code {mEndCode}";
    }

    private static byte[] ReadFrame(NetworkStream stream, byte command)
    {
        byte[] header = ReadExactly(stream, 8);
        if (header[1] != command)
        {
            throw new InvalidDataException($"expected command {command}, got {header[1]}");
        }
        return ReadExactly(stream, ReadBigEndian(header, 2, 4));
    }

    private static byte[] ReadExactly(NetworkStream stream, int count)
    {
        byte[] data = new byte[count];
        stream.ReadExactly(data, 0, count);
        return data;
    }

    private static void WriteFrame(NetworkStream stream, byte command, byte[] payload)
    {
        var frame = new byte[8 + payload.Length];
        frame[0] = Version;
        frame[1] = command;
        BigEndian(payload.Length, 4).CopyTo(frame, 2);
        payload.CopyTo(frame, 8);
        stream.Write(frame, 0, frame.Length);
    }

    private static byte[] BigEndian(int value, int size)
    {
        var data = new byte[size];
        for (int i = size - 1; i >= 0; i--, value >>= 8)
        {
            data[i] = (byte)value;
        }
        return data;
    }

    private static int ReadBigEndian(byte[] data, int offset, int size)
    {
        int value = 0;
        for (int i = 0; i < size; i++)
        {
            value = (value << 8) | data[offset + i];
        }
        return value;
    }

    public static void Main(string[] args)
    {
        int port = DefaultPort, acceptCode = 0, endCode = 0;
        string outputFolder = "received";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string value = args[i + 1];
            switch (args[i])
            {
                case "--port": port = int.Parse(value); break;
                case "--out": outputFolder = value; break;
                case "--accept": acceptCode = ParseCode(value); break;
                case "--end": endCode = ParseCode(value); break;
                default: throw new ArgumentException("unknown option " + args[i] + "; options: --port N --out DIR --accept CODE --end CODE");
            }
        }
        var device = new DeviceStub(port, outputFolder, acceptCode, endCode);
        device.Start();
        Console.WriteLine($"device stand-in listening on 127.0.0.1:{device.Port}, writing to {Path.GetFullPath(outputFolder)}");
        Thread.Sleep(Timeout.Infinite);
    }

    private static int ParseCode(string value)
    {
        return value.StartsWith("0x") ? Convert.ToInt32(value.Substring(2), 16) : int.Parse(value);
    }
}
