// The start: it does the host's part that the Unity player does. It builds the OY or the
// Lannorix scene as the Unity scene would, runs the player loop at about 60 frames a second and
// turns typed lines into the user's clicks and keys (see README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
    public static readonly string Motions = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "motions.json");

    static readonly string[] fingers = { "thumb2", "indexFinger", "middleFinger", "ringFinger", "littleFinger", "thumb1" };

    static readonly Dictionary<string, string[]> options = new Dictionary<string, string[]>
    {
        ["socketDropdown"] = new[] { "TCP", "UDP" },
        ["frameRateDropdown"] = new[] { "1", "5", "10", "20", "30", "60" },
        ["driverModelDropdown"] = new[] { "实时驱动", "录制驱动" },
        ["handDropdown"] = new[] { "左手", "右手" },
    };

    static GameObject Create(string name, GameObject parent)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.parent = parent?.transform;
        return gameObject;
    }

    /// <summary>
    /// A Loom, and the panel's UI manager with its MotionSourceManager and a widget for each of
    /// its widget fields, each under a parent object of its own in the panel. A Button's label
    /// and a Dropdown's caption are their child 0; the tips text is hidden at first.
    /// </summary>
    static T BuildPanel<T>() where T : MonoBehaviour
    {
        Create("Loom", null).AddComponent<Loom>();
        var canvas = Create("Canvas", null);
        var panel = Create("Panel", canvas);
        var manager = canvas.AddComponent<T>();
        foreach (var field in typeof(T).GetFields())
        {
            if (field.FieldType == typeof(GameObject))
            {
                field.SetValue(manager, panel);
            }
            else if (field.FieldType == typeof(MotionSourceManager))
            {
                field.SetValue(manager, Create(field.Name, null).AddComponent<MotionSourceManager>());
            }
            else if (typeof(UIBehaviour).IsAssignableFrom(field.FieldType))
            {
                var widget = Create(field.Name, Create(field.Name + "Group", panel)).AddComponent(field.FieldType);
                var label = Create("Label", widget.gameObject).AddComponent<Text>();
                label.text = field.Name;
                widget.gameObject.SetActive(field.Name != "tipsText");
                if (widget is Dropdown dropdown)
                {
                    dropdown.captionText = label;
                    string[] texts;
                    if (options.TryGetValue(field.Name, out texts))
                    {
                        dropdown.options = texts.Select(text => new Dropdown.OptionData(text)).ToList();
                    }
                }
                field.SetValue(manager, widget);
            }
        }
        return manager;
    }

    /// <summary>
    /// The OY scene: two avatars, each a DeviceBinding_OY with its finger bones, and a button
    /// for each motion of the JSON file.
    /// </summary>
    public static UIManager_OY BuildOY(string motionsFile)
    {
        var ui = BuildPanel<UIManager_OY>();
        ui.frameRateDropdown.SetValueWithoutNotify(4);
        ui.devices = new[] { Avatar("Avatar1"), Avatar("Avatar2") };
        ui.deviceDropdown.options = ui.devices.Select(device => new Dropdown.OptionData(device.name)).ToList();
        ui.dexterousHandMotions = JArray.Parse(File.ReadAllText(motionsFile)).Select(item =>
        {
            var button = Create((string)item["title"], ui.totalPanel).AddComponent<Button>();
            var motion = button.gameObject.AddComponent<DexterousHandMotion>();
            JsonConvert.PopulateObject(item.ToString(), motion);
            return motion;
        }).ToArray();
        return ui;
    }

    static DeviceBinding_OY Avatar(string name)
    {
        var avatar = Create(name, null).AddComponent<DeviceBinding_OY>();
        foreach (var field in typeof(DeviceBinding_OY).GetFields().Where(f => f.FieldType == typeof(TransformProperty)))
        {
            field.SetValue(avatar, Create(field.Name, avatar.gameObject).AddComponent<TransformProperty>());
        }
        return avatar;
    }

    public static UIManager_Lannorix BuildLannorix()
    {
        return BuildPanel<UIManager_Lannorix>();
    }

    /// <summary>
    /// Sets the finger bones of an avatar's hand (L or R), the work the motion-capture plug-in
    /// does: thumb root, index, middle, ring and little finger about z, the thumb's first joint
    /// about x.
    /// </summary>
    public static void Pose(DeviceBinding_OY avatar, string hand, float[] angles)
    {
        for (int i = 0; i < fingers.Length; i++)
        {
            var bone = (TransformProperty)typeof(DeviceBinding_OY).GetField(fingers[i] + hand).GetValue(avatar);
            bone.transform.localEulerAngles = i < 5 ? new Vector3(0, 0, angles[i]) : new Vector3(angles[i], 0, 0);
        }
    }
}

public static class Host
{
    /// <summary>
    /// Carries out one typed line on the panel; false for quit.
    /// </summary>
    public static bool Do(MonoBehaviour ui, string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        object widget = words.Length > 1 ? ui.GetType().GetField(words[1])?.GetValue(ui) : null;
        var oy = ui as UIManager_OY;
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "click":
                ((Button)widget).onClick.Invoke();
                break;
            case "select":
                ((Dropdown)widget).value = int.Parse(words[2]);
                break;
            case "type":
                ((InputField)widget).text = words.Length > 2 ? words[2] : "";
                break;
            case "toggle":
                ((Toggle)widget).isOn = words[2] == "on";
                break;
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                break;
            case "play":
                oy.dexterousHandMotions[int.Parse(words[1])].GetComponent<Button>().onClick.Invoke();
                break;
            case "pose":
                Scenes.Pose(oy.devices[int.Parse(words[1])], words[2], words.Skip(3).Select(word => float.Parse(word, CultureInfo.InvariantCulture)).ToArray());
                break;
            case "state":
                State(ui);
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("命令: click|select|type|toggle|key|play|pose|state|quit");
                break;
        }
        return true;
    }

    static void State(MonoBehaviour ui)
    {
        foreach (var field in ui.GetType().GetFields())
        {
            object value = field.GetValue(ui);
            string text = value is Dropdown dropdown ? string.Join(" ", dropdown.options.Select((option, i) => i == dropdown.value ? "[" + option.text + "]" : option.text))
                : value is InputField input ? input.text
                : value is Text label ? label.text
                : value is Toggle toggle ? (toggle.isOn ? "on" : "off")
                : value is Button button ? button.transform.GetChild(0).GetComponent<Text>().text
                : value is GameObject ? ""
                : null;
            var gameObject = (value as Component)?.gameObject ?? value as GameObject;
            if (text != null)
            {
                Console.WriteLine(field.Name + ": " + text + (gameObject.activeInHierarchy ? "" : " (隐藏)"));
            }
        }
    }
}

public static class Program
{
    /// <summary>
    /// Arguments: OY (the default) or Lannorix, then for OY a motions file in place of
    /// motions.json. Runs until quit or the end of input.
    /// </summary>
    public static void Main(string[] args)
    {
        MonoBehaviour ui = args.FirstOrDefault() == "Lannorix" ? Scenes.BuildLannorix() : (MonoBehaviour)Scenes.BuildOY(args.Length > 1 ? args[1] : Scenes.Motions);
        var tipsText = (Text)ui.GetType().GetField("tipsText").GetValue(ui);
        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string typed;
            while ((typed = Console.ReadLine()) != null)
            {
                lines.Add(typed);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        var clock = Stopwatch.StartNew();
        string shownTip = null;
        bool running = true;
        while (running && !lines.IsCompleted)
        {
            string line;
            while (running && lines.TryTake(out line))
            {
                try
                {
                    running = Host.Do(ui, line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("无法执行 " + line + ": " + e.Message);
                }
            }
            PlayerLoop.Tick();
            string tip = tipsText.gameObject.activeSelf ? tipsText.text : null;
            if (tip != null && tip != shownTip)
            {
                Console.WriteLine("[提示] " + tip);
            }
            shownTip = tip;
            int wait = (int)(PlayerLoop.time * 1000 - clock.ElapsedMilliseconds);
            if (wait > 0)
            {
                Thread.Sleep(wait);
            }
        }
        PlayerLoop.Quit();
    }
}
