// The host: plays the part of the Unity player and editor. It loads the Login scene, then reads one
// command a line from standard input; frames run only during "wait".
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PlayerLoop;
using UnityEngine.UI;
using Object = UnityEngine.Object;

static class Program
{
    /// <summary>
    /// Set by the Application.quitting handler; it ends the input loop in Main and cuts a running
    /// wait short.
    /// </summary>
    static bool quit;
    static readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// Clock time in seconds at which the next frame is due; it carries over from one wait to the
    /// next, so successive waits keep one schedule.
    /// </summary>
    static double nextFrame;

    static void Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        // The invariant culture makes float.Parse read command numbers such as "0.5" with a dot on
        // any machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // With "--data DIR" the given folder becomes persistentDataPath, where PlayerPrefs.json is
        // kept; otherwise a survival-game folder under local application data is used.
        int data = Array.IndexOf(args, "--data");
        Application.persistentDataPath = Path.GetFullPath(data >= 0 ? args[data + 1]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "survival-game"));
        Application.quitting += () => quit = true;

        Scenes.Register();
        Engine.LoadScene("Login");
        string line;
        while (!quit && (line = Console.ReadLine()) != null)
        {
            // A failing command only prints its message, so the session goes on with the next
            // line.
            try { Execute(line.Trim()); }
            catch (Exception e) { Console.WriteLine("Error: " + e.Message); }
        }
        // End of input without a quit command still quits the application.
        if (!quit) Application.Quit();
    }

    static void Execute(string line)
    {
        // At most three pieces, so the last keeps its spaces: "type LoginUsername John Doe" gives
        // the text "John Doe", and set splits that third piece again into field and value.
        var words = line.Split(' ', 3);
        switch (words[0])
        {
            case "": break;
            case "type": Find(words[1]).GetComponent<TMP_InputField>().text = words.Length > 2 ? words[2] : ""; break;
            case "slide": Find(words[1]).GetComponent<Slider>().value = float.Parse(words[2]); break;
            case "click": Click(Find(words[1]), words.Length > 2 && words[2] == "right"); break;
            // The key is held for one frame only, because Wait clears held keys after its first
            // step.
            case "key": Input.heldKeys.Add(words[1]); break;
            case "wait": Wait(float.Parse(words[1])); break;
            case "show": Show(Find(words[1])); break;
            case "set": Set(Find(words[1]), words[2].Split(' ', 2)); break;
            case "shot": Shot(Find(words[1]).GetComponent<Image>().sprite.texture, words[2]); break;
            case "quit": Application.Quit(); break;
            default: Console.WriteLine("Commands: type OBJ TEXT, slide OBJ VALUE, click OBJ [right], key K, wait SECONDS, show OBJ, set OBJ FIELD VALUE, shot OBJ FILE, quit"); break;
        }
    }

    // OBJ: a name, NAME#2 for the second of that name, or x,y for what stands on that cell.
    static GameObject Find(string spec)
    {
        var all = Engine.AllObjects().ToList();
        var cell = spec.Split(',');
        // Cell specs are tried first, so an object whose name is "3,4" can only be reached as a
        // cell.
        if (cell.Length == 2 && int.TryParse(cell[0], out int x) && int.TryParse(cell[1], out int y))
        {
            // A world object whose children stand there too, and not a part of another one.
            bool Stands(GameObject go) => go.activeInHierarchy && go.transform is not RectTransform && Utilities.WorldPosToGrid(go.transform.position) == (x, y)
                && go.transform.Cast<Transform>().All(child => Utilities.WorldPosToGrid(child.position) == (x, y));
            // The last matching object whose parent does not also stand there is taken, so a whole
            // object wins over a child part on the same cell.
            return all.LastOrDefault(go => Stands(go) && (go.transform.parent == null || !Stands(go.transform.parent.gameObject)))
                ?? throw new ArgumentException($"nothing stands on {spec}");
        }
        var name = spec.Split('#');
        // "Slot#3" skips two matches and gives the third; "#1" and "#0" both give the first, since
        // Skip ignores a negative count.
        int index = name.Length > 1 ? int.Parse(name[1]) - 1 : 0;
        return all.Where(go => go.name == name[0]).Skip(index).FirstOrDefault() ?? throw new ArgumentException($"no object named {spec}");
    }

    static void Click(GameObject target, bool right)
    {
        if (!target.activeInHierarchy) throw new ArgumentException($"{target.name} is not shown");
        // The pointer is moved onto the target first, so handlers that read Input.mousePosition
        // see the click there.
        Input.mousePosition = target.transform.position;
        var button = target.GetComponent<Button>();
        // A button takes only its onClick; other click handlers on the same object are not called.
        if (button)
        {
            if (button.interactable) button.onClick.Invoke();
            else Console.WriteLine($"{target.name} is not clickable");
            return;
        }
        foreach (var handler in target.GetComponents<IPointerClickHandler>())
            handler.OnPointerClick(new PointerEventData { button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left });
    }

    // Frames follow the clock, so that servers and timeouts see real time.
    static void Wait(float seconds)
    {
        // The frame count is seconds divided by the step, rounded, so a wait shorter than half a
        // step runs no frame.
        for (int frame = (int)Math.Round(seconds / Time.deltaTime); frame > 0 && !quit; frame--)
        {
            // A frame is due one step after the last, or now if the clock has passed that, so late
            // frames do not run back to back to catch up.
            nextFrame = Math.Max(nextFrame + Time.deltaTime, clock.Elapsed.TotalSeconds);
            Engine.Step();
            Input.heldKeys.Clear();
            var ahead = nextFrame - clock.Elapsed.TotalSeconds;
            if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }
    }

    static void Show(GameObject target)
    {
        Console.WriteLine($"{target.name} {(target.activeInHierarchy ? "active" : "inactive")} at {target.transform.position}");
        var children = target.transform.Cast<Transform>().ToList();
        // Only the first 20 child names print, followed by the full count when there are more.
        Console.WriteLine("  children: " + string.Join(", ", children.Take(20).Select(t => t.name)) + (children.Count > 20 ? $"... ({children.Count} in all)" : ""));
        // Besides public fields, only public properties declared below Component are listed, which
        // leaves out those declared on Component and Object themselves.
        foreach (var component in target.GetComponents<Component>().Where(c => c is not Transform))
        {
            var type = component.GetType();
            var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public).Select(f => (f.Name, f.GetValue(component)))
                .Concat(type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(p => p.DeclaringType.IsSubclassOf(typeof(Component)) && p.GetIndexParameters().Length == 0)
                    .Select(p => (p.Name, p.GetValue(component))));
            Console.WriteLine($"  {type.Name}: " + string.Join(", ", fields.Select(f => $"{f.Name}={Format(f.Item2, 0)}")));
        }
    }

    /// <summary>
    /// Destroyed Unity objects print as null; strings are matched before IEnumerable so they print
    /// quoted rather than as characters; other class values expand their public fields for two
    /// levels, and deeper ones print with ToString.
    /// </summary>
    static string Format(object value, int depth) => value switch
    {
        null => "null",
        Object o => o ? o.name ?? o.GetType().Name : "null",
        string s => $"\"{s}\"",
        float f => f.ToString(CultureInfo.InvariantCulture),
        IEnumerable items => "[" + string.Join(", ", items.Cast<object>().Select(item => Format(item, depth + 1))) + "]",
        _ when value.GetType().IsClass && depth < 2 => "{" + string.Join(", ", value.GetType().GetFields()
            .Select(f => $"{f.Name}={Format(f.GetValue(value), depth + 1)}")) + "}",
        _ => value.ToString(),
    };

    // The inspector: sets a field, then calls OnValidate as the editor does.
    static void Set(GameObject target, string[] fieldAndValue)
    {
        foreach (var component in target.GetComponents<Component>())
        {
            // The first component that has the field, public or private, takes the value, and only
            // that component gets OnValidate.
            var field = component.GetType().GetField(fieldAndValue[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null) continue;
            var text = fieldAndValue.Length > 1 ? fieldAndValue[1] : "";
            // Enums are parsed by name; other types go through Convert.ChangeType, so numbers,
            // bools and strings work, and a value that cannot convert throws back to the loop in
            // Main.
            field.SetValue(component, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, text) : Convert.ChangeType(text, field.FieldType, CultureInfo.InvariantCulture));
            Engine.Send(component, "OnValidate");
            return;
        }
        throw new ArgumentException($"{target.name} has no field {fieldAndValue[0]}");
    }

    // A plain PPM picture of the texture, top row first.
    static void Shot(Texture2D texture, string file)
    {
        var pixels = texture.GetPixels();
        var image = new StringBuilder($"P3\n{texture.width} {texture.height}\n255\n");
        // Textures keep the bottom row first, so rows are written from the last down; channels
        // scale by 255 and truncate, so 0.5 becomes 127.
        for (int y = texture.height - 1; y >= 0; y--)
            image.AppendLine(string.Join(" ", Enumerable.Range(0, texture.width).Select(x => pixels[y * texture.width + x])
                .Select(c => $"{(int)(c.r * 255)} {(int)(c.g * 255)} {(int)(c.b * 255)}")));
        File.WriteAllText(file, image.ToString());
        Console.WriteLine($"wrote {file}");
    }
}
