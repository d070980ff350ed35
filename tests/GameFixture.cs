using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The game, the relay server and the stand-in keep their state in statics: every test runs alone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game as a fresh start of the client would have it, and the server's side of its link.
/// </summary>
public static class GameFixture
{
    // The game's statics as its types' initializers left them, before any game ran.
    static readonly (FieldInfo f, object v)[] statics;

    // PlayerPrefs, the log and the servers' logs go to a folder of this run's own.
    static GameFixture()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("gametests").FullName);
        Type[] types = typeof(World).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters).ToArray();
        foreach (Type t in types)
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
        statics = types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToArray();
    }

    // The awaits' continuations (Network.SetupSocketAsync, ...) run between frames on the test's thread, as the engine runs them.
    static readonly Program.MainThread main = new Program.MainThread();

    // Another human player as his client announces him with sendnew.
    public static NewPlayer Human(string name, int pid, string uid, Vector3 pos, float health = 1)
    {
        return new NewPlayer(name, "player", "Player", pid, uid, pos, false, false, health, 2000, false, 0, 0, 0);
    }

    // A loopback port that nothing listens on.
    public static int FreePort()
    {
        System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        return port;
    }

    /// <summary>
    /// A fresh start: the stand-in and PlayerPrefs forgotten, the game's statics as at load, Scene.build(), and
    /// the first frame (every Start, World's included, runs in it). With keepprefs, the next run of the same
    /// client: PlayerPrefs are read again from their file.
    /// </summary>
    public static void Fresh(bool keepprefs = false)
    {
        SynchronizationContext.SetSynchronizationContext(main);
        main.work.Clear();
        Engine.Reset();
        if (!keepprefs)
            File.Delete("playerprefs.json");
        // A value again; a list, a Mode, a lock object made anew, empty as its initializer made it.
        foreach (var (f, v) in statics)
            f.SetValue(null, v == null || v is string || v is Array || v.GetType().IsValueType || v.GetType().GetConstructor(Type.EmptyTypes) == null
                ? v : Activator.CreateInstance(v.GetType()));
        Scene.build();
        Frames(1);
    }

    /// <summary>
    /// n frames of dt seconds, each followed by the work the awaits posted.
    /// </summary>
    public static void Frames(int n, float dt = 0.02f)
    {
        for (int i = 0; i < n; i++)
        {
            Engine.Frame(dt);
            while (main.work.TryDequeue(out Action a))
                a();
        }
    }

    /// <summary>
    /// Frames in real time (for real sockets) until done() holds; false after 10 seconds.
    /// </summary>
    public static bool Until(Func<bool> done)
    {
        for (int i = 0; i < 1000 && !done(); i++)
        {
            Frames(1);
            Thread.Sleep(10);
        }
        return done();
    }

    /// <summary>
    /// One read from the socket as the server writes it, through Network's receive path (process_packet).
    /// </summary>
    public static void Feed(string packet)
    {
        byte[] b = Encoding.UTF8.GetBytes(packet);
        typeof(Network).GetMethod("process_packet", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(World.net, new object[] { b, b.Length });
    }

    /// <summary>
    /// Server lines, each ended with "\r\n" as TcpServer ends them, in one packet.
    /// </summary>
    public static void Recv(params string[] lines)
    {
        Feed(string.Concat(lines.Select(l => l + "\r\n")));
    }

    /// <summary>
    /// What the client queued for the server since the last call (the queue is then empty).
    /// </summary>
    public static string Sent()
    {
        return World.net.getbf();
    }

    /// <summary>
    /// The screen's text that a() printed (the stand-in prints each change of an active text to stdout).
    /// </summary>
    public static string Printed(Action a)
    {
        TextWriter old = Console.Out;
        StringWriter w = new StringWriter();
        Console.SetOut(w);
        try { a(); }
        finally { Console.SetOut(old); }
        return w.ToString();
    }
}
