using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: builds the assets and scenes, then turns the commands typed on standard input into
/// frames and input. Only commands move time.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        int scene = 0;
        if (args.Length > 0 && !int.TryParse(args[0], out scene))
        {
            Console.WriteLine("usage: Example [SCENE]");
            return 1;
        }
        Run(scene, Console.In, Console.Out);
        return 0;
    }

    /// <summary>
    /// Starts at the given scene and runs commands until quit, the end of input or the game
    /// quitting. The engine's log lines go through Host.Log; command answers and show to output.
    /// </summary>
    public static void Run(int scene, TextReader input, TextWriter output = null)
    {
        output = output ?? Console.Out;
        Setup();
        // The first frame runs before the player can act.
        Guard(output, () =>
        {
            Host.LoadScene(scene);
            Host.Step();
        });

        string line;
        while (!Host.Quitting && (line = input.ReadLine()) != null)
        {
            if (!Execute(line.Trim(), output))
            {
                break;
            }
        }
        // The end of input closes the game as quit does.
        if (!Host.Quitting)
        {
            Execute("quit", output);
        }
    }

    public static void Setup()
    {
        Host.Reset();
        Assets.Build();
        Host.RegisterScene(0, Scenes.Boot);
        Host.RegisterScene(1, MainScene.Build);
        Host.RegisterScene(2, Scenes.LegacyMap);
        Host.RegisterScene(3, Scenes.Trailer);
        Host.RegisterScene(4, Scenes.PreInit);
    }

    /// <summary>
    /// Runs one command; false when the run should end.
    /// </summary>
    public static bool Execute(string line, TextWriter output)
    {
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return true;
        }

        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string arg = space < 0 ? string.Empty : line.Substring(space + 1).Trim();

        switch (command)
        {
            case "tap":
                Guard(output, () => Tap(arg, output));
                break;
            case "key":
                KeyCode key;
                if (Enum.TryParse(arg, true, out key))
                {
                    Guard(output, () => Host.PressKey(key));
                }
                else
                {
                    output.WriteLine("unknown key: " + arg);
                }
                break;
            case "drag":
                WithNumber(arg, output, dy => Host.Drag(dy));
                break;
            case "wait":
                WithNumber(arg, output, seconds => Host.Wait(seconds));
                break;
            case "pause":
                Guard(output, Host.Pause);
                break;
            case "resume":
                Guard(output, Host.Resume);
                break;
            case "load":
                int index;
                if (int.TryParse(arg, out index))
                {
                    Guard(output, () => Host.LoadScene(index));
                }
                else
                {
                    output.WriteLine("not a scene: " + arg);
                }
                break;
            case "show":
                Guard(output, () => Show.Print(output));
                break;
            case "quit":
                // As the player quitting: everything is disabled and destroyed, so OnDisable saves.
                Guard(output, () =>
                {
                    Application.Quit();
                    if (!Host.Quitting)
                    {
                        Host.Step();
                    }
                });
                return false;
            default:
                output.WriteLine("unknown command: " + line);
                break;
        }
        return !Host.Quitting;
    }

    static void Tap(string name, TextWriter output)
    {
        var target = Host.Find(name, false);
        if (target == null)
        {
            output.WriteLine("no such object: " + name);
        }
        else if (!Host.Tap(target))
        {
            output.WriteLine("nothing to tap: " + name);
        }
    }

    static void WithNumber(string arg, TextWriter output, Action<float> action)
    {
        float value;
        if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            Guard(output, () => action(value));
        }
        else
        {
            output.WriteLine("not a number: " + arg);
        }
    }

    /// <summary>
    /// As in Unity, a script's exception is reported and the game goes on.
    /// </summary>
    static void Guard(TextWriter output, Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            output.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
        }
    }
}
