// Does Unity's part on the stand-in engine: starts Zallezo with the Setting=Value arguments, builds a small scene
// whose texts AutoTranslate translates, prints them, then runs the remaining arguments:
// "language <iso>" (Zallezo.SetLanguage), "count <n>" (Zallezo.GetQuantityString of "apples") and "update" (Zallezo.Update).
using System;
using System.Collections.Generic;
using BranoVex;
using BranoVex.Unity;
using UnityEngine;
using UnityEngine.UI;

// Arguments with '=' after at least one character become settings, split at the first '=' so a
// value may itself hold '=', and a repeated name keeps its last value; all others, one that starts
// with '=' included, are commands.
Dictionary<string, string> settings = new Dictionary<string, string>();
List<string> commands = new List<string>();
foreach (string arg in args)
{
    int eq = arg.IndexOf('=');
    if (eq > 0)
        settings[arg.Substring(0, eq)] = arg.Substring(eq + 1);
    else
        commands.Add(arg);
}
Zallezo.Init(settings);

GameObject title = new GameObject("Title");
// The objects stay inactive until both components are on and the ID is set, since AddComponent on
// an active object runs AutoTranslate's Awake and OnEnable at once.
title.SetActive(false);
title.AddComponent<Text>().text = "Hello";
title.AddComponent<AutoTranslate>().Zallezo_ID = "title";

GameObject subtitle = new GameObject("Subtitle");
subtitle.SetActive(false);
subtitle.AddComponent<TextMesh>().text = "Play";
subtitle.AddComponent<AutoTranslate>().Zallezo_ID = "subtitle";

title.SetActive(true);
subtitle.SetActive(true);
PrintTexts();

for (int i = 0; i < commands.Count; i++)
{
    // A language or count with nothing after it ends the loop, after the commands before it have
    // run; otherwise ++i below consumes the value so it is not read as a command.
    if ((commands[i] == "language" || commands[i] == "count") && i + 1 == commands.Count)
    {
        Console.WriteLine("Missing value after: " + commands[i]);
        break;
    }
    switch (commands[i])
    {
        case "language":
            string language = commands[++i];
            Console.WriteLine("SetLanguage(" + language + "): " + Zallezo.SetLanguage(language));
            PrintTexts();
            break;
        case "count":
            int count = int.Parse(commands[++i]);
            Console.WriteLine("apples x" + count + ": " + Zallezo.GetQuantityString("apples", count, "apples"));
            break;
        case "update":
            Console.WriteLine("Update: " + Zallezo.Update());
            PrintTexts();
            break;
        default:
            Console.WriteLine("Unknown command: " + commands[i]);
            break;
    }
}

void PrintTexts()
{
    Console.WriteLine(title.name + ": " + title.GetComponent<Text>().text);
    Console.WriteLine(subtitle.name + ": " + subtitle.GetComponent<TextMesh>().text);
}
