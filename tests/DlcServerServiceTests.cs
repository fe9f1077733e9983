/*
 * Tests run the service through a subclass that exposes its protected start and stop hooks, then
 * read back the event log it wrote. Mono is pointed at a private file-backed log, so each test
 * sees only its own entries.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Xunit;

public class DlcServerServiceTests
{
    private const string Prefix = "http://localhost:8089/";
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    private class TestService : DlcServerService.DlcServerService
    {
        public void Start(params string[] args) { OnStart(args); }
        public new void Stop() { OnStop(); }
    }

    public DlcServerServiceTests()
    {
        // xUnit builds a new instance per test and _folder is a fresh GUID, so every test starts
        // with an empty log.
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + _folder);
    }

    private EventLogEntry[] entries()
    {
        return new EventLog("Contoso Log").Entries.Cast<EventLogEntry>().ToArray();
    }

    [Fact]
    public void ServesContentLogsEachStepAndServesOnAfterErrorAndRestart()
    {
        string content = Directory.CreateDirectory(Path.Combine(_folder, "Content")).FullName;
        File.WriteAllBytes(Path.Combine(content, "map.pak"), new byte[] { 0, 1, 255 });
        File.WriteAllText(Path.Combine(content, "skin.txt"), "red");
        // Sparse and over 2 GB, so reading it throws.
        using (var huge = File.Create(Path.Combine(content, "huge.pak"))) huge.SetLength(3L << 30);
        var service = new TestService();
        // The second pass shows that serving resumes after Stop, and after the earlier failed
        // request.
        for (int i = 0; i < 2; i++)
        {
            service.Start(Prefix, content);
            using (var client = new WebClient())
            {
                // Reading huge.pak throws inside answer; serve logs it and aborts with the 500
                // already set, then goes on serving this client.
                Assert.Throws<WebException>(() => client.DownloadData(Prefix + "huge.pak"));
                Assert.Equal(new byte[] { 0, 1, 255 }, client.DownloadData(Prefix + "map.pak"));
                Assert.Equal("red", client.DownloadString(Prefix + "skin.txt"));
                var e = Assert.Throws<WebException>(() => client.DownloadData(Prefix + "none.pak"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)e.Response).StatusCode);
            }
            service.Stop();
        }

        File.Delete(Path.Combine(content, "huge.pak"));
        var log = entries();
        Assert.All(log, e => Assert.Equal("DLC Server", e.Source));
        // Each pass writes seven entries in the same order, so the list is one pass repeated.
        Assert.Equal(new long[] { 3, 1, 5, 3, 3, 4, 2, 3, 1, 5, 3, 3, 4, 2 }, log.Select(e => e.InstanceId));
        // Two entries come before the first request's, so index 5 is the warning for none.pak.
        Assert.Equal(EventLogEntryType.Warning, log[5].EntryType);
    }

    [Fact]
    public void ErrorEntryHoldsInnerExceptionAndInformationHoldsMessageAlone()
    {
        var service = new TestService();
        service.Start(Prefix, _folder);
        // The server sits in a private field, so reflection is the only way to call its handlers
        // directly.
        var server = (DlcServer.DlcServer)typeof(DlcServerService.DlcServerService)
            .GetField("_dlcServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
        server.OnError("Broken.", new InvalidOperationException("Outer fault", new IOException("Inner fault")));
        server.OnInformation("Plain.", null);
        service.Stop();

        var log = entries();
        Assert.Equal(EventLogEntryType.Error, log[2].EntryType);
        Assert.Equal(5, log[2].InstanceId);
        // (?s) lets the dot cross the newlines between the outer and inner exception text.
        Assert.Matches("(?s)^Broken\\..*Outer fault.*Inner Exception.*Inner fault", log[2].Message);
        Assert.Equal("Plain.", log[3].Message);
    }
}
