/*
 * Console lines are read on a background thread into a blocking collection. The main thread drains
 * that collection between frames, so every command runs on the same thread as Player.Frame.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loads the scene and runs frames; typed lines are the user's input: "click NAME",
/// "type NAME TEXT", "quit" (the end of input quits too).
/// </summary>
public static class Program
{
    private const float FRAME_SECONDS = 1f / 30f;

    public static void Main()
    {
        Scene.Load();

        var lines = new BlockingCollection<string>();
        // The background thread does not keep the process alive. CompleteAdding at end of input
        // makes IsCompleted true once the queue is drained, which ends the frame loop.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!lines.IsCompleted)
        {
            string line;
            while (lines.TryTake(out line))
            {
                if (line.Trim() == "quit")
                    Quit();
                // The line is split into at most three parts, so typed text may hold spaces: "type
                // Name hello world" gives {"type", "Name", "hello world"}.
                Command(line.Split(new[] { ' ' }, 3));
            }
            Player.Frame(FRAME_SECONDS);
            // This is a fixed sleep of (int)(1000/30) = 33 ms, no matter how long the frame took.
            Thread.Sleep((int)(FRAME_SECONDS * 1000));
        }
        Quit();
    }

    private static void Command(string[] words)
    {
        var target = words.Length > 1 ? GameObject.Find(words[1]) : null;
        if (words[0] == "click" && target?.GetComponent<Button>() != null)
        {
            target.GetComponent<Button>().OnPointerClick(null);
        }
        else if (words[0] == "type" && target?.GetComponent<TMP_InputField>() != null)
        {
            var field = target.GetComponent<TMP_InputField>();
            field.text = words.Length > 2 ? words[2] : "";
            field.onEndEdit.Invoke(field.text);
        }
        else
        {
            Console.WriteLine("? click NAME | type NAME TEXT | quit");
        }
    }

    private static void Quit()
    {
        Player.Quit();
        Environment.Exit(0);
    }
}
