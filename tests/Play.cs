using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// Runs the built example as a player would: `dotnet Example.dll N` in a folder of its own, the
/// commands on standard input. The first run in a new Play is a first launch; later runs continue
/// the progress saved in playerprefs.txt there.
/// </summary>
public sealed class Play : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
    public string Lang = "en_US.UTF-8";

    public Play()
    {
        Directory.CreateDirectory(Folder);
    }

    public void Dispose()
    {
        Directory.Delete(Folder, true);
    }

    public Run Start(int scene, params string[] commands)
    {
        var dll = Path.Combine(AppContext.BaseDirectory, "Example.dll");
        var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = Folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        info.ArgumentList.Add(dll);
        info.ArgumentList.Add(scene.ToString());
        info.Environment["LANG"] = Lang;
        info.Environment.Remove("LC_ALL");
        info.Environment.Remove("LC_MESSAGES");

        using (var process = Process.Start(info))
        {
            var output = process.StandardOutput.ReadToEndAsync();
            var errors = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(string.Join("\n", commands) + "\n");
            process.StandardInput.Close();
            if (!process.WaitForExit(60000))
            {
                process.Kill(true);
                Assert.Fail("the example did not end within 60 s");
            }
            return new Run(output.Result, errors.Result);
        }
    }

    /// <summary>
    /// Progress as a returning player has it: every level 0 but 1_01, language chosen, tutorial
    /// done, sound and music on; edit changes it.
    /// </summary>
    public static Dictionary<string, object> Prefs(Action<Dictionary<string, object>> edit = null)
    {
        var prefs = MapController.levelIds.ToDictionary(id => id, id => (object)(id == "1_01" ? 1 : 0));
        prefs["M"] = 1;
        prefs["S"] = 1;
        prefs["PP_INIT_LAGUAGE"] = 1;
        prefs["PP_SAVED_LANGUAGE"] = "English";
        prefs["TUTORIAL"] = 0;
        edit?.Invoke(prefs);
        return prefs;
    }

    public void Seed(Action<Dictionary<string, object>> edit = null)
    {
        Write(Folder, Prefs(edit));
    }

    public static void Write(string folder, Dictionary<string, object> prefs)
    {
        File.WriteAllLines(Path.Combine(folder, "playerprefs.txt"), prefs.Select(p => (p.Value is int ? "i" : "s") + "\t"
            + Uri.EscapeDataString(p.Key) + "\t" + (p.Value is int ? p.Value.ToString() : Uri.EscapeDataString((string)p.Value))));
    }

    /// <summary>
    /// Sets every level whose id starts with one of the prefixes ("" for all) to value.
    /// </summary>
    public static void Levels(Dictionary<string, object> prefs, int value, params string[] prefixes)
    {
        foreach (string id in MapController.levelIds.Where(i => prefixes.Any(i.StartsWith)))
        {
            prefs[id] = value;
        }
    }

    /// <summary>
    /// The values in playerprefs.txt, as text; empty when nothing was saved.
    /// </summary>
    public Dictionary<string, string> Saved()
    {
        var path = Path.Combine(Folder, "playerprefs.txt");
        var saved = new Dictionary<string, string>();
        if (File.Exists(path))
        {
            foreach (var parts in File.ReadAllLines(path).Select(l => l.Split('\t')).Where(p => p.Length == 3))
            {
                saved[Uri.UnescapeDataString(parts[1])] = Uri.UnescapeDataString(parts[2]);
            }
        }
        return saved;
    }

    public static string Hex(UnityEngine.Color c)
    {
        return "#" + string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(v => Math.Clamp((int)Math.Round(v * 255), 0, 255).ToString("X2")));
    }
}

/// <summary>
/// One run's output: the blocks `show` printed and the lines around them (log lines, command
/// answers), in order.
/// </summary>
public sealed class Run
{
    public readonly string Out;
    public readonly string Err;
    readonly List<List<string>> gaps = new List<List<string>> { new List<string>() };
    readonly List<string> shows = new List<string>();

    public Run(string output, string errors)
    {
        Out = output;
        Err = errors;
        List<string> block = null;
        foreach (string line in output.Replace("\r", "").Split('\n').Where(l => l.Length > 0))
        {
            bool answer = line.StartsWith("[") || line.StartsWith("error:") || line.StartsWith("no such object")
                || line.StartsWith("nothing to tap") || line.StartsWith("unknown");
            if (line.StartsWith("scene: "))
            {
                block = new List<string> { line };
                shows.Add(null);
                gaps.Add(new List<string>());
            }
            else if (block != null && !answer)
            {
                block.Add(line);
            }
            else
            {
                block = null;
                gaps[gaps.Count - 1].Add(line);
            }
            if (block != null)
            {
                shows[shows.Count - 1] = string.Join("\n", block);
            }
        }
    }

    public int Shows
    {
        get { return shows.Count; }
    }

    /// <summary>
    /// What the i-th `show` printed, one item a line.
    /// </summary>
    public string Show(int i)
    {
        Assert.True(i < shows.Count, "only " + shows.Count + " shows in:\n" + Out + Err);
        return shows[i];
    }

    /// <summary>
    /// The log lines and answers printed after show `from` (-1: from the start) and before show
    /// `to` (-1: to the end).
    /// </summary>
    public string Between(int from, int to = -1)
    {
        int end = to < 0 ? gaps.Count - 1 : to;
        return string.Join("\n", gaps.Skip(from + 1).Take(end - from).SelectMany(g => g));
    }

    public int Count(string line, int from = -1, int to = -1)
    {
        return Between(from, to).Split('\n').Count(l => l == line);
    }

    /// <summary>
    /// No script threw, no command failed and every tapped name was found.
    /// </summary>
    public void AssertClean()
    {
        Assert.DoesNotContain("Exception", Err);
        Assert.DoesNotContain("error:", Out);
        Assert.DoesNotContain("no such object", Out);
    }
}
