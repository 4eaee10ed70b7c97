/*
 * xUnit tests that run ImageTransfer against a local DeviceStub or a hand-written socket peer, and
 * check result codes, received bytes and progress events. Send wraps one transfer in a
 * TaskCompletionSource fed by the callback, with a ten-second limit. SendToDevice adds a fresh
 * DeviceStub on a system-chosen port and stops it afterwards. Each test instance writes into its
 * own temporary folder, so file counts and contents belong to that test alone.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DataTransfer;
using Xunit;

public class ImageTransferTests
{
    private const int TimeoutConnect = 500;
    private const int TimeoutOkNg = 1000;
    private const int TimeoutTransfer = 1000;

    static ImageTransferTests()
    {
        // The test host keeps pool threads blocked on its own channels; on a two-core machine the
        // pool then grows too slowly for the socket completions that ImageTransfer waits on.
        ThreadPool.SetMinThreads(16, 16);
    }

    private readonly string mOutputFolder = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid());

    /// <summary>
    /// Runs one transfer as ProgressWindow does and waits for its result without holding a pool
    /// thread, which the socket's completions need.
    /// </summary>
    private static async Task<(Result, ErrorStatus, ConcurrentQueue<int>)> Send(byte[] image, int port)
    {
        var progress = new ConcurrentQueue<int>();
        // With RunContinuationsAsynchronously, the awaiting test does not resume on the callback's
        // thread inside SetResult.
        var done = new TaskCompletionSource<ImageTransfer.MyEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
        using (var transfer = new ImageTransfer(image, "127.0.0.1", port, TimeoutConnect, TimeoutOkNg, TimeoutTransfer))
        {
            transfer.MyCallbackEvent += e =>
            {
                if (e.Type == CallBackType.Progress)
                {
                    progress.Enqueue(e.Progress);
                }
                else
                {
                    done.SetResult(e);
                }
            };
            transfer.Start();
            // WaitAsync throws a TimeoutException after 10 s, so a transfer that hangs fails the
            // test instead of blocking it.
            var result = await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
            return (result.Result, result.ErrorStatus, progress);
        }
    }

    private async Task<(Result, ErrorStatus)> SendToDevice(int acceptCode, int endCode, byte[] image)
    {
        // Port 0 lets the system choose a free port, which is read back through device.Port.
        var device = new DeviceStub(0, mOutputFolder, acceptCode, endCode);
        device.Start();
        try
        {
            var (result, status, _) = await Send(image, device.Port);
            return (result, status);
        }
        finally
        {
            device.Stop();
        }
    }

    private static int FreePort()
    {
        // Binds port 0 to learn a free port, then stops listening, so a connection to that port
        // finds no listener.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task PictureOfSeveralChunksArrivesWhole()
    {
        var image = new byte[5000];
        // The seed keeps the data the same on every run; at 1024 bytes per stub request, 5000
        // bytes take five requests.
        new Random(1).NextBytes(image);
        var device = new DeviceStub(0, mOutputFolder, 0, 0);
        device.Start();

        var (result, _, progress) = await Send(image, device.Port);
        device.Stop();

        Assert.Same(Result.Complete, result);
        // Single also checks that exactly one file was written.
        Assert.Equal(image, File.ReadAllBytes(Directory.GetFiles(mOutputFolder).Single()));
        // Progress events run on pool threads in no fixed order; 100 comes once all is sent.
        for (int i = 0; i < 100 && !progress.Contains(100); i++)
        {
            await Task.Delay(20);
        }
        Assert.Equal(100, progress.Max());
    }

    [Fact]
    public async Task DeviceCodesBecomeTheResult()
    {
        var image = new byte[3000];

        Assert.Equal((Result.Transfer, ErrorStatus.Busy), await SendToDevice(0x02, 0, image));
        Assert.Equal((Result.Transfer, ErrorStatus.SDCardFull), await SendToDevice(0, 0x12, image));
        Assert.Equal((Result.Error, ErrorStatus.Etc), await SendToDevice(0x99, 0, image));
        // The stub writes a file only when the end code is 0, and a refused accept never reaches
        // that point, so all three runs leave the folder empty.
        Assert.Empty(Directory.GetFiles(mOutputFolder));
    }

    [Fact]
    public async Task SilenceGivesNoResponse()
    {
        // Nothing listens on this port, so the connection fails and the result is NoResponse1.
        var (result, _, _) = await Send(new byte[10], FreePort());
        Assert.Same(Result.NoResponse1, result);

        // A device that accepts the picture and then asks for nothing.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var device = new Thread(() =>
        {
            using (var client = listener.AcceptTcpClient())
            {
                var stream = client.GetStream();
                // 12 bytes are the 8-byte header plus the 4-byte size payload of the start frame.
                stream.ReadExactly(new byte[12]);
                // This is an accept frame: version 1, command 1, a payload length of 4, then an
                // accept code of zero.
                stream.Write(new byte[] { 1, 1, 0, 0, 0, 4, 0, 0, 0, 0, 0, 0 });
                // The peer sends no request for three times the transfer timeout, so the client's
                // wait runs out first.
                Thread.Sleep(TimeoutTransfer * 3);
            }
        });
        device.Start();
        (result, _, _) = await Send(new byte[10], ((IPEndPoint)listener.LocalEndpoint).Port);
        listener.Stop();
        Assert.Same(Result.NoResponse2, result);
    }
}
