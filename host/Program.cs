using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine.StandIn;

namespace Host
{
    /// <summary>
    /// The start: Host.exe [--server URL] [--log FILE]. The server URL (also env LORVINOR_SERVER; default
    /// http://127.0.0.1:8080/) is where the SDK, the CDN, the cloud data store and the time source are.
    /// Boots the game to the world map, then runs the player loop and reads commands from standard input:
    /// tap NAME|PATH, press NAME|PATH, drag X,Y,Z X,Y,Z, drag NAME X,Y, wait [SECONDS], show [NAME|PATH], labels,
    /// pause, resume, key NAME, quit. NAME#N is the n-th active object of that name (1-based, hierarchy order).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string server = Environment.GetEnvironmentVariable("LORVINOR_SERVER") ?? "http://127.0.0.1:8080/";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--server") server = args[i + 1];
                if (args[i] == "--log") UnityEngine.Debug.writer = new StreamWriter(args[i + 1], false) { AutoFlush = true };
            }
            Game.Configure(server);

            BlockingCollection<string> input = new BlockingCollection<string>();
            new Thread(() => { string line; while ((line = Console.ReadLine()) != null) input.Add(line); input.CompleteAdding(); }) { IsBackground = true }.Start();

            Console.WriteLine(Game.Boot() ? "world map" : Game.AlertShown ? "alert: " + Game.Alert : "not on the world map yet");
            Console.Write(Game.Labels());
            while (!Frames.Quitted)
            {
                string line;
                if (!input.TryTake(out line, 20))
                {
                    if (input.IsCompleted) break;
                    Frames.Step();
                    continue;
                }
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                string arg = words.Length > 1 ? words[1].Trim() : null;
                switch (words[0])
                {
                    case "": break;
                    case "tap": Console.WriteLine(Game.Tap(arg) ? "tapped " + arg : Game.Find(arg) != null ? "disabled " + arg : "no active object " + arg); break;
                    case "press": Console.WriteLine(Game.Press(arg) ? "pressed " + arg : "no active object " + arg); break;
                    case "drag":
                        string[] points = arg.Split(' ');
                        if (points[1].Split(',').Length == 2)
                        {
                            // drag NAME X,Y: NGUI's long press on the object, the touch moved to the screen point, released.
                            float[] xy = Array.ConvertAll(points[1].Split(','), x => float.Parse(x, CultureInfo.InvariantCulture));
                            Console.WriteLine(Game.Drag(points[0], new UnityEngine.Vector2(xy[0], xy[1])) ? "dragged " + points[0] : "no active object " + points[0]);
                            break;
                        }
                        Game.Drag(Point(points[0]), Point(points[1]));
                        Console.WriteLine("dragged");
                        break;
                    case "pause": Frames.Pause(true); Console.WriteLine("paused"); break;
                    case "resume": Frames.Pause(false); Console.WriteLine("resumed"); break;
                    case "key":
                        UnityEngine.KeyCode key;
                        if (!Enum.TryParse(arg, true, out key)) goto default;
                        Game.Key(key);
                        Console.WriteLine("key " + key);
                        break;
                    case "wait": Game.Wait(arg == null ? 1 : float.Parse(arg, CultureInfo.InvariantCulture)); Console.WriteLine("waited"); break;
                    case "show": Console.Write(arg != null && Game.Find(arg) == null ? "no active object " + arg + "\n" : Game.Show(arg)); break;
                    case "labels": Console.Write(Game.Labels()); break;
                    case "quit": Frames.Quit(); break;
                    default: Console.WriteLine("commands: tap NAME|PATH, press NAME|PATH, drag X,Y,Z X,Y,Z, drag NAME X,Y, wait [SECONDS], show [NAME|PATH], labels, pause, resume, key NAME, quit (NAME#N: the n-th of that name)"); break;
                }
                if (Game.AlertShown) Console.WriteLine("alert: " + Game.Alert);
            }
            Frames.Quit();
            Console.WriteLine("quit");
            return 0;
        }

        static UnityEngine.Vector3 Point(string text)
        {
            float[] v = Array.ConvertAll(text.Split(','), x => float.Parse(x, CultureInfo.InvariantCulture));
            return new UnityEngine.Vector3(v[0], v[1], v[2]);
        }
    }
}
