/*
 * Runs the sample program's server and client commands over real loopback sockets and checks what
 * they print and send. Each test instance picks a free port when it is built and sends Console.Out
 * into one synchronized in-memory writer. The background server thread, the client command and the
 * test all share that writer, and Dispose puts the old writer back. A test starts a server with
 * startServer, which returns only once the server's ready line appears. It then runs a client
 * command or speaks the LLLL-framed protocol itself through request.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using com.landalio.ISO8583;
using com.landalio.samples;
using com.landalio.util;
using Xunit;

namespace isotest.Tests
{
/// <summary>
/// The server commands run on background threads on a free loopback port; Console.Out of both sides
/// goes to one writer.
/// </summary>
public class NetworkTests : IDisposable
{
    private static readonly string NL = Environment.NewLine;
    private readonly TextWriter old = Console.Out;
    private readonly StringWriter w = new StringWriter();
    private readonly TextWriter sync;
    /// <summary>
    /// The port is chosen as the instance is built, before the constructor body redirects the
    /// console, so each test has its own number.
    /// </summary>
    private readonly string port = "" + freePort();

    public NetworkTests()
    {
        sync = TextWriter.Synchronized(w);
        Console.SetOut(sync);
    }

    public void Dispose()
    {
        Console.SetOut(old);
    }

    /// <summary>
    /// Binding port 0 lets the OS pick an unused loopback port; the listener is stopped at once so
    /// the server command can bind that same number.
    /// </summary>
    private static int freePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return p;
    }

    private string output()
    {
        // Locking the synchronized wrapper keeps this read from running in the middle of a write
        // made through it by another thread.
        lock(sync)
        {
            return w.ToString();
        }
    }

    /// <summary>Runs the command on a background thread, waiting at most ms for it to end.</summary>
    private static bool run(int ms, params string[] args)
    {
        Thread t = new Thread(() => Test.Main(args));
        // As a background thread, a server that never returns does not keep the test process
        // alive.
        t.IsBackground = true;
        t.Start();
        // Join is true only if Main returned within ms; with 0 it just reports whether the thread
        // has already ended.
        return t.Join(ms);
    }

    private void waitFor(string text)
    {
        // Polls up to 100 times at 50 ms, about five seconds, then asserts so a timeout fails with
        // the output shown.
        for(int i = 0; i < 100 && !output().Contains(text); i++)
            Thread.Sleep(50);
        Assert.Contains(text, output());
    }

    private void startServer(params string[] args)
    {
        // A 0 ms join must find the server thread still running; a server command that has already
        // returned did not start.
        Assert.False(run(0, args));
        waitFor("Server socket at " + port + " ok");
    }

    [Fact]
    public void serverRepliesToEachClientConnection()
    {
        startServer("server", port, "5");
        Assert.True(run(20000, "client", "3", port));
        string o = output();
        Assert.Contains("3 cycles done in", o);
        Assert.DoesNotContain("There was error", o);
        MatchCollection sent = Regex.Matches(o, "Sending response (\\d+)" + NL);
        MatchCollection replies = Regex.Matches(o, "response '([^\n]*)'" + NL);
        Assert.Equal(3, replies.Count);
        ISO8583II iso = new ISO8583II(new Config());
        for(int i = 0; i < 3; i++)
        {
            // Each logged reply is the raw LLLL-framed text, so it is turned back into bytes and
            // parsed as if read from the socket.
            Message r = iso.parseLLLLPlain(new MemoryStream(lib.getBytes(replies[i].Groups[1].Value)));
            Assert.Equal("0110", Iso.value(r, ISOBits.MTI));
            // Field 38 must be the number the server logged for that reply, zero-padded to six
            // digits: a logged 42 must read "000042".
            Assert.Equal(sent[i].Groups[1].Value.PadLeft(6, '0'), Iso.value(r, 38));
            Assert.Equal("5 ", Iso.value(r, 39));
            Assert.Equal("4443330000000012", Iso.value(r, 2));
        }
        // The replies are numbered one after another, so the third number is the first plus 2.
        Assert.Equal(int.Parse(sent[0].Groups[1].Value) + 2, int.Parse(sent[2].Groups[1].Value));
    }

    private Message request(ISO8583II iso, Message m)
    {
        using(TcpClient c = new TcpClient())
        {
            c.Connect(IPAddress.Loopback, int.Parse(port));
            // With a 5-second receive timeout, a reply that never comes makes the read throw
            // instead of blocking the test.
            c.ReceiveTimeout = 5000;
            NetworkStream s = c.GetStream();
            s.Write(iso.formatLLLLPlain(m));
            return iso.parseLLLLPlain(s);
        }
    }

    private static Message build(Config conf, string mti, string f12)
    {
        // Field 12 is passed in because its width follows the MTI version: the 1xxx requests use
        // 12 digits and the 0xxx ones 6.
        return Iso.build(conf, mti, (2, "4443330000000012"), (3, "033000"), (4, "250"), (11, "7"), (12, f12),
            (32, "23300123"), (41, "TERM1234"), (42, "MERCHANT7777777"), (49, "978"));
    }

    [Fact]
    public void serverAnswersEachKnownMtiAndGoesOnPastOthers()
    {
        startServer("server", port);
        Config conf = new Config();
        ISO8583II iso = new ISO8583II(conf);
        Message r = request(iso, build(conf, "1100", "000000213059"));
        Assert.Equal("1110", Iso.value(r, ISOBits.MTI));
        Assert.Equal("000", Iso.value(r, 39));
        Assert.Equal("000000213059", Iso.value(r, 12));
        Assert.Matches("^[0-9]{6}$", Iso.value(r, 38));
        r = request(iso, build(conf, "1420", "000000213059"));
        Assert.Equal("1430", Iso.value(r, ISOBits.MTI));
        Assert.Equal("400", Iso.value(r, 39));
        Assert.Equal("MERCHANT7777777", Iso.value(r, 42));
        // The 0800 request gets no usable reply, yet the 0400 request after it must still be
        // answered, so the server keeps taking connections.
        Assert.ThrowsAny<Exception>(() => request(iso, build(conf, "0800", "213059")));
        r = request(iso, build(conf, "0400", "213059"));
        Assert.Equal("0410", Iso.value(r, ISOBits.MTI));
        Assert.Equal("0 ", Iso.value(r, 39));
        Assert.Equal("TERM1234", Iso.value(r, 41));
        Assert.Equal("978", Iso.value(r, 49));
    }

    [Fact]
    public void enternetClientLogsInAndGetsItsAuthorisations()
    {
        startServer("enternetsrv", port);
        Assert.True(run(30000, "enternetcli", "4", port, "127.0.0.1"));
        string o = output();
        Assert.Contains("Received login response=00" + NL, o);
        Assert.Contains("Found field 4='000000005500'" + NL, o);
        string codes = "";
        // Collects each logged field 39 in order; five codes are expected, ending in 05.
        foreach(Match c in Regex.Matches(o, "Found field 39='(.*)'" + NL))
            codes += c.Groups[1].Value + " ";
        Assert.Equal("00 00 00 00 05 ", codes);
        Assert.Contains("4 cycles done in", o);
        // The server logs its session error only after the client has gone, so it is polled for
        // rather than read from the earlier snapshot.
        waitFor("Error in server session, sessin will end");
    }

    [Fact]
    public void enternetClientWithoutServerEnds()
    {
        // No server listens on the port, yet the client must still end within 20 seconds and
        // report that the login send failed.
        Assert.True(run(20000, "enternetcli", "1", port, "127.0.0.1"));
        Assert.Contains("There was error formatting/sending login message", output());
    }
}
}
