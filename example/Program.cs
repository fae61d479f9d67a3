/*
 * Replays an input script against the game: reads lines from the file named by the first argument
 * or from standard input, registers the scenes, loads Menu, then for each line runs frames until
 * its time and performs its action.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The host's part, as Unity's player would do it: starts the game at its first scene and feeds the input devices
// from a script, one line each: "<seconds of unscaled time> <action>".
public static class Program
{
    public static void Main(string[] args)
    {
        string[] lines = args.Length > 0 ? File.ReadAllLines(args[0]) : Console.In.ReadToEnd().Split('\n');
        Scenes.Register();
        Engine.LoadScene("Menu");
        Run(lines);
    }

    public static void Run(IEnumerable<string> lines)
    {
        // Trim also drops the '\r' left by splitting Windows text on '\n'; blank lines and lines
        // starting with # are skipped. A line holding only a time has no words[1] and throws.
        foreach (string line in lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
        {
            string[] words = line.Split(' ', 2);
            float time = float.Parse(words[0], CultureInfo.InvariantCulture);
            while (Time.unscaledTime < time - 1e-4f && !Engine.Quitting) Engine.Frame();
            if (Engine.Quitting) return;
            Perform(words[1]);
        }
    }

    // One action: press, slide, enter, exit (UI objects by name), move, click (mouse in screen pixels), quit.
    public static void Perform(string action)
    {
        Console.WriteLine($"[Input] {action}");
        string[] words = action.Split(' ');
        // The second word names the target for GameObject.Find; for move and click it is the x
        // coordinate instead. Unknown actions do nothing.
        GameObject target = words.Length > 1 ? GameObject.Find(words[1]) : null;
        switch (words[0])
        {
            case "press":
                if (target != null && target.TryGetComponent(out Button button) && button.interactable) button.onClick.Invoke();
                break;
            case "slide":
                if (target != null && target.TryGetComponent(out Slider slider) && slider.interactable) slider.value = Number(words[2]);
                break;
            case "enter":
                foreach (IPointerEnterHandler handler in target?.GetComponents<IPointerEnterHandler>() ?? new IPointerEnterHandler[0]) handler.OnPointerEnter(new PointerEventData());
                break;
            case "exit":
                foreach (IPointerExitHandler handler in target?.GetComponents<IPointerExitHandler>() ?? new IPointerExitHandler[0]) handler.OnPointerExit(new PointerEventData());
                break;
            case "move":
                Engine.MoveMouse(Number(words[1]), Number(words[2]));
                break;
            case "click":
                Engine.Click(Number(words[1]), Number(words[2]));
                break;
            case "quit":
                Application.Quit();
                break;
        }
    }

    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
}
