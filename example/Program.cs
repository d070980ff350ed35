// The client's start: plays the engine's part for the game's scripts on the stand-in. It builds the
// scene, runs 50 frames a second of real time, and turns typed lines into what the engine would
// deliver. Usage: example [folder] [--frames N]; the folder (made if missing) keeps this client's
// PlayerPrefs and log apart from another's. Standard output shows the screen's text; the log goes
// to standard error.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;
using StarterAssets;
using TMPro;

public static class Program
{
    /// <summary>
    /// Runs the posted work on the main thread between frames, as the engine does for the awaits in
    /// the scripts (Network.SetupSocketAsync, Uistuff.ui_sendlog) and here for the typed lines.
    /// </summary>
    public class MainThread : SynchronizationContext
    {
        public readonly ConcurrentQueue<Action> work = new ConcurrentQueue<Action>();
        public override void Post(SendOrPostCallback d, object state) => work.Enqueue(() => d(state));
    }

    public static void Main(string[] args)
    {
        int frames = int.MaxValue;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames")
                frames = int.Parse(args[++i]);
            else
                Directory.SetCurrentDirectory(Directory.CreateDirectory(args[i]).FullName);
        }
        var main = new MainThread();
        SynchronizationContext.SetSynchronizationContext(main);
        Scene.build();
        sticks = GameObject.Find("UI_Canvas_StarterAssetsInputs_Joysticks").GetComponent<UICanvasControllerInput>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string l = line;
                main.Post(_ => command(l), null);
            }
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        for (int n = 1; n <= frames; n++)
        {
            guard(() => Engine.Frame());
            if (Application.isQuitting)
                break;
            while (main.work.TryDequeue(out Action a))
                guard(a);
            Thread.Sleep(Math.Max(0, n * 20 - (int)clock.ElapsedMilliseconds));
        }
        // The servers that the menu started run on threads of their own.
        Environment.Exit(0);
    }

    /// <summary>
    /// The engine logs a script's exception and goes on.
    /// </summary>
    static void guard(Action a)
    {
        try
        {
            a();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("exception: {0}", (e.InnerException ?? e).ToString());
        }
    }

    // The on-screen sticks' canvas, kept from the start: the menu hides it without a touch screen.
    static UICanvasControllerInput sticks;

    /// <summary>
    /// One typed line: "quit"; "key 2" (characters typed); "move x y", "look x y", "jump true",
    /// "attack true", ... (the on-screen sticks and buttons: UICanvasControllerInput's Virtual... calls,
    /// which FirstPersonController joined to the player's inputs); "pref key value" (a PlayerPrefs string);
    /// "field = text" (a Uistuff input field); or a Uistuff method and its argument, as its button
    /// calls it ("ui_play", "ui_say hello there", "ui_pause true").
    /// </summary>
    static void command(string line)
    {
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0)
            return;
        string rest = line.Trim().Substring(w[0].Length).Trim();
        Uistuff ui = UnityEngine.Object.FindObjectOfType<Uistuff>();
        MethodInfo m = typeof(Uistuff).GetMethod(w[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
        string button = "Virtual" + char.ToUpper(w[0][0]) + w[0].Substring(1);
        MethodInfo press = typeof(UICanvasControllerInput).GetMethod(button + "Input") ?? typeof(UICanvasControllerInput).GetMethod(button);
        if (w[0] == "quit")
            Application.Quit();
        else if (w[0] == "key")
            foreach (char c in rest)
                Keyboard.current.Type(c);
        else if (w[0] == "move")
            sticks.VirtualMoveInput(new Vector2(num(w[1]), num(w[2])));
        else if (w[0] == "look")
            sticks.VirtualLookInput(new Vector2(num(w[1]), num(w[2])));
        else if (w[0] == "pref")
            PlayerPrefs.SetString(w[1], w[2]);
        else if (w.Length > 1 && w[1] == "=" && typeof(Uistuff).GetField(w[0])?.GetValue(ui) is TMP_InputField f)
            f.text = rest.Substring(1).Trim();
        else if (m != null)
        {
            ParameterInfo[] ps = m.GetParameters();
            string[] a = ps.Length == 1 ? new[] { rest } : w.Skip(1).ToArray();
            m.Invoke(ui, ps.Select((p, i) => Convert.ChangeType(a[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
        }
        else if (press != null && w.Length == 2)
            press.Invoke(sticks, new object[] { bool.Parse(w[1]) });
        else
            Console.WriteLine("? {0}", line);
    }

    static float num(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }
}
