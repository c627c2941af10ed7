/*
 * Runs the game without a screen from standard input. Start registers the scene roots, hooks
 * MenuScene.Setup onto scene loads, loads "Loader" and runs frames until the main menu is up. Main
 * then reads one command per line, runs it through Command and prints any non-empty result. "quit"
 * or the end of input ends the loop. Press finds a component by its class name and sends it a
 * message, and Screen lists the text labels by their transform paths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// The start: does the engine's part. It registers the roots of the game's scenes, loads "Loader"
/// and runs frames at 60 per second, taking the player's touches as commands on standard input.
/// </summary>
public static class Program
{
    /// <summary>
    /// Passed to Engine.RunUntil as the time limit for each wait for the main menu.
    /// </summary>
    private const float MaxWaitSeconds = 120f;

    public static int Main()
    {
        Start();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // A count of 3 keeps the rest of the line in the third word with its spaces: "type
            // hello big world" gives ["type", "hello", "big world"], and Command joins the args
            // again with spaces.
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            if (words[0] == "quit")
            {
                break;
            }
            string output = Command(words[0], words.Skip(1).ToArray());
            if (output.Length > 0)
            {
                Console.WriteLine(output);
            }
        }
        // After "quit" or the end of input, unless the game asked to quit, it runs until the main
        // menu shows (or time runs out) and prints the screen once more.
        if (!Engine.QuitRequested)
        {
            Engine.RunUntil(MainMenuShows, MaxWaitSeconds);
            Console.WriteLine(Screen());
        }
        Engine.Quit();
        return 0;
    }

    /// <summary>Registers the scenes and loads "Loader"; the game starts with the next frames.</summary>
    public static void Start()
    {
        Engine.RegisterScene("Loader", typeof(Loader));
        Engine.RegisterScene("Menu", typeof(MenuControl), typeof(MenuTutorialItems), typeof(MenuAudio));
        Engine.RegisterScene(RaceLoader.SceneName, typeof(RaceControl));
        // Subscribed before LoadScene, so every load of "Menu" runs Setup, including the first
        // one.
        SceneManager.sceneLoaded += SetSceneData;
        SceneManager.LoadScene("Loader");
        Engine.RunUntil(MainMenuShows, MaxWaitSeconds);
    }

    private static void SetSceneData(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "Menu")
        {
            MenuScene.Setup();
        }
    }

    public static bool MainMenuShows()
    {
        // True only once the loader is gone and the menu exists, takes input, and has Main as its
        // current pane.
        return Loader.instance == null && MenuControl.instance != null && MenuControl.InputEnabled
            && MenuControl.instance.GetCurrentPaneType() == PaneType.Main;
    }

    /// <summary>Runs one command; returns what it prints.</summary>
    public static string Command(string name, params string[] args)
    {
        switch (name)
        {
            case "press":
                return args.Length == 2 ? Press(args[0], args[1]) : "usage: press Type Method";
            case "type":
                Engine.TypeText(args.Length > 0 ? string.Join(" ", args) : "");
                Engine.Run(0.5f);
                return "";
            case "wait":
                float seconds;
                // The invariant culture makes "0.5" parse with a dot, whatever the machine's
                // locale.
                if (args.Length != 1 || !float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    return "usage: wait Seconds";
                }
                Engine.Run(seconds);
                return "";
            case "screen":
                return Screen();
            case "back":
                Engine.PressKey(KeyCode.Escape);
                Engine.Run(1f);
                return "";
            default:
                return "commands: press Type Method, type Text, wait Seconds, screen, back, quit";
        }
    }

    /// <summary>
    /// Calls Method on the active component of class Type, as a button naming that handler does;
    /// "Name/Type" picks the one on the object whose path ends in Name.
    /// </summary>
    private static string Press(string typeName, string method)
    {
        // "Menu/MainPane/Pane" gives objectName "Menu/MainPane" and typeName "Pane". With no
        // slash, LastIndexOf returns -1, so Substring(0) keeps the whole name.
        string objectName = typeName.Contains('/') ? typeName.Substring(0, typeName.LastIndexOf('/')) : null;
        typeName = typeName.Substring(typeName.LastIndexOf('/') + 1);
        Type type = typeof(MenuControl).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
        if (type == null)
        {
            return "no class " + typeName;
        }
        // Waits up to 5 seconds for menu input, or for the menu to be gone, then carries on either
        // way.
        Engine.RunUntil(() => MenuControl.InputEnabled || MenuControl.instance == null, 5f);
        // Only enabled Behaviours qualify, while other components always do. The leading "/"
        // matches whole name segments: "Pane" does not match "Menu/MainPane". The last match is
        // taken.
        Component target = Object.FindObjectsOfType(type).Cast<Component>()
            .LastOrDefault(c => (!(c is Behaviour) || ((Behaviour)c).enabled) && (objectName == null || ("/" + Path(c.transform)).EndsWith("/" + objectName)));
        if (target == null)
        {
            return "no active " + typeName;
        }
        // RequireReceiver makes Unity log an error if no component on the object handles the
        // method.
        target.SendMessage(method, SendMessageOptions.RequireReceiver);
        Engine.Run(1f);
        return "";
    }

    /// <summary>The active objects that show text: their path and text, a look at the screen.</summary>
    public static string Screen()
    {
        var lines = new List<string>();
        foreach (TextMesh label in Object.FindObjectsOfType<TextMesh>())
        {
            Show(lines, label, label.text);
        }
        foreach (TextMeshPro label in Object.FindObjectsOfType<TextMeshPro>())
        {
            Show(lines, label, label.text);
        }
        return string.Join(Environment.NewLine, lines);
    }

    private static void Show(List<string> lines, Component label, string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        // Newlines are replaced so that each label takes one output line.
        lines.Add(Path(label.transform) + ": " + text.Replace("\n", " "));
    }

    private static string Path(Transform transform)
    {
        // Builds the path from the root down, for example "Menu/MainPane/title".
        string path = transform.name;
        for (Transform parent = transform.parent; parent != null; parent = parent.parent)
        {
            path = parent.name + "/" + path;
        }
        return path;
    }
}
