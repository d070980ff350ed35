using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using static GameFixture;

/// <summary>
/// "Send log" (issue 7): the log goes to the log-upload receiver (stubs/upload) on loopback.
/// </summary>
public class UploadTest
{
    [Fact]
    public void SendLogUploadsTheLogAndWithNoLogSaysSo()
    {
        // The receiver on a free loopback port, run as its Main; it never returns.
        int port = FreePort();
        string dir = Directory.CreateTempSubdirectory("uploads").FullName;
        MethodInfo main = Assembly.Load("upload").EntryPoint;
        // Once it listens, as its first line says (a connection made while its listener starts can crash it).
        StringWriter text = new StringWriter();
        TextWriter console = System.Console.Out, said = TextWriter.Synchronized(text);
        System.Console.SetOut(said);
        new Thread(() => main.Invoke(null, new object[] { new[] { port.ToString(), dir } })) { IsBackground = true }.Start();
        Assert.True(SpinWait.SpinUntil(() => { lock (said) return text.ToString().Contains("upload: listening"); }, 10000));
        System.Console.SetOut(console);

        File.Delete(World.getlogfile());
        Fresh();
        Uistuff ui = Object.FindObjectOfType<Uistuff>();
        PlayerPrefs.SetString("loghost", "127.0.0.1:" + port);
        string log = World.log_get();
        string shown = Printed(() =>
        {
            ui.ui_sendlog();
            Assert.True(Until(() => World.log_get().Contains("Logfile sent, thanks")));
        });
        Assert.Contains("Logfile sent, thanks", shown);
        string stored = File.ReadAllText(Directory.GetFiles(dir).Single());
        Assert.StartsWith(log, stored);
        Assert.Contains("Sending " + World.getlogfile(), stored);

        // ui_sendlog's own "Sending" line makes a log, so no log is met by the upload alone.
        File.Delete(World.getlogfile());
        shown = Printed(() =>
        {
            new FileUploader().sendlog().Wait();
            Frames(40, 0.25f);
        });
        Assert.Contains("Big message: No log found", shown);
        Assert.Single(Directory.GetFiles(dir));
    }
}
