// The start: does Unity's part (load scene 0, run frames, pass on taps and typing) in text.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Doozy.Engine.UI;
using GameServer;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        var scriptPath = args.Length > 0 ? args[0] : FindScript();
        FrameDriver.ContentRoot = FrameDriver.FindContentRoot();
        // Unity's console shows where an exception was thrown; so does this log.
        Application.logMessageReceived += (condition, stackTrace, type) =>
        {
            if (type == LogType.Exception)
            {
                Console.WriteLine(stackTrace);
            }
        };
        // The server script names the game's codes, so the game's assembly must be loaded first.
        _ = typeof(GameManager).Assembly;

        using var server = GameServerStandIn.LoadScript(File.ReadAllText(scriptPath));
        server.Start();

        SceneManager.LoadScene(0);
        FrameDriver.RunFrames(1);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            try
            {
                if (!Run(server, line))
                {
                    break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + (e.InnerException ?? e).Message);
            }
        }
        return 0;
    }

    private static bool Run(GameServerStandIn server, string line)
    {
        var words = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
        // What follows the second word, spaces included: a view's name or an event's JSON.
        var rest = line.Split(' ', 3).ElementAtOrDefault(2);
        switch (words[0])
        {
            case "frames":
                FrameDriver.RunFrames(int.Parse(words[1]));
                return !FrameDriver.QuitRequested;
            case "show":
                UIView.ShowView(words[1], rest);
                return true;
            case "hide":
                UIView.HideView(words[1], rest);
                return true;
            case "event":
                // Back is the system event a view's back button sends; a graph returns to its previous node on it.
                var eventName = line.Split(' ', 2)[1];
                if (eventName == Doozy.Engine.SystemGameEvent.Back.ToString())
                {
                    Doozy.Engine.GameEventMessage.SendEvent(Doozy.Engine.SystemGameEvent.Back);
                }
                else
                {
                    Doozy.Engine.GameEventMessage.SendEvent(eventName);
                }
                return true;
            case "get":
                var value = BindingUtility.GetValue(Source(words[1]), words[2]);
                Console.WriteLine(words[1] + " " + words[2] + " = " + BindingUtility.ConvertValue(value, typeof(string)));
                return true;
            case "set":
                BindingUtility.SetValue(Source(words[1]), words[2], words.Length > 3 ? words[3] : "");
                return true;
            case "do":
                Tap(Source(words[1]), words[2], words.ElementAtOrDefault(3));
                return true;
            case "tap":
                // tap CLASS X Y: the pointer goes down and up at screen point (X, Y) on that component.
                Input.mousePosition = new Vector3(float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture), float.Parse(words[3], System.Globalization.CultureInfo.InvariantCulture));
                ((UnityEngine.EventSystems.IPointerClickHandler)Source(words[1])).OnPointerClick(new UnityEngine.EventSystems.PointerEventData());
                return true;
            case "push":
                if (!server.Push(words[1], rest ?? ""))
                {
                    Console.WriteLine("! not pushed: no client connected");
                }
                return true;
            case "sent":
                foreach (var operation in server.Sent)
                {
                    Console.WriteLine("sent " + operation);
                }
                return true;
            case "quit":
                return false;
            default:
                Console.WriteLine("! unknown command " + words[0]);
                return true;
        }
    }

    /// <summary>
    /// A binding source by name; a scene component of that class stands in for a button wired to
    /// it in the editor.
    /// </summary>
    private static object Source(string name)
    {
        var source = BindingManager.Instance.GetSource(name);
        if (source != null)
        {
            return source;
        }
        // CLASS@PATH: the component of that class on the object whose path ends with PATH.
        var at = name.IndexOf('@');
        var type = at < 0 ? name : name.Substring(0, at);
        source = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(p => p.GetType().Name == type
            && (at < 0 || PathOf(p.transform).EndsWith(name.Substring(at + 1), StringComparison.Ordinal)));
        return source ?? throw new ArgumentException("no source named " + name);
    }

    private static string PathOf(Transform transform)
    {
        return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
    }

    /// <summary>
    /// Runs the command at the path, or, where a button calls a method directly (wired in the
    /// editor, with the string argument set there, or in the component's Awake), that method.
    /// </summary>
    private static void Tap(object source, string path, string argument)
    {
        var dot = path.LastIndexOf('.');
        var owner = dot < 0 ? source : BindingUtility.GetValue(source, path.Substring(0, dot));
        var member = path.Substring(dot + 1);
        var method = owner.GetType().GetMethod(member, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
            argument == null ? Type.EmptyTypes : new[] { typeof(string) });
        // A method that takes one number or id (an order, a listing) gets the argument converted.
        method ??= argument == null ? null : owner.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == member && m.GetParameters().Length == 1);
        if (method != null)
        {
            var type = argument == null ? null : method.GetParameters()[0].ParameterType;
            var value = type == null || type == typeof(string) ? argument : type.GetMethod("Parse", new[] { typeof(string) }).Invoke(null, new object[] { argument });
            method.Invoke(owner, argument == null ? null : new[] { value });
            return;
        }
        var command = BindingUtility.GetCommand(source, path) ?? throw new ArgumentException("no command at " + path);
        if (command.CanExecute())
        {
            command.Execute();
        }
    }

    private static string FindScript()
    {
        var local = Path.Combine("examples", "Start", "server.json");
        return File.Exists(local) ? local : Path.Combine(AppContext.BaseDirectory, "server.json");
    }
}
