using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays Unity's part: holds the scene, runs the player loop at 60 frames a second and reads the user's
/// actions as lines of text, one command a line.
/// </summary>
public class Host
{
    private const float FrameLength = 1 / 60f;
    /// <summary>A user's action lasts three frames, so that at least one fixed step follows the frame that reads it.</summary>
    private const int ActionFrames = 3;
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    private readonly TextWriter output;
    private readonly bool paced;
    private readonly Stopwatch clock = Stopwatch.StartNew();
    private double nextFrame;

    public readonly Scene Scene;
    public bool Ended { get; private set; }

    public Host(TextWriter output, bool paced)
    {
        this.output = output;
        this.paced = paced;
        PlayerLoop.Clear();
        Application.quitting += () => Ended = true;
        Scene = new Scene();
        Frames(1);
    }

    [STAThread]
    public static void Main()
    {
        Host host = new Host(Console.Out, true);
        string line;
        while (!host.Ended && (line = Console.ReadLine()) != null)
        {
            host.Run(line);
        }
        Console.Out.Flush();
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count && !Ended; i++)
        {
            if (paced)
            {
                nextFrame = Math.Max(nextFrame + FrameLength, clock.Elapsed.TotalSeconds);
                Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, nextFrame - clock.Elapsed.TotalSeconds)));
            }
            PlayerLoop.RunFrame(FrameLength);
        }
    }

    public void Wait(float seconds) => Frames((int)Math.Round(seconds / FrameLength));

    /// <summary>Carries out one command; see the README for the list.</summary>
    public void Run(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, 3);
        string argument = words.Length > 1 ? words[1] : "";
        string rest = words.Length > 2 ? words[2] : "";
        switch (words[0])
        {
            case "click":
                if (Usable<Button>(argument) is Button button) button.onClick.Invoke();
                break;
            case "type":
                if (Usable<TMP_InputField>(argument) is TMP_InputField field) field.text = rest;
                break;
            case "slide":
                if (Usable<Slider>(argument) is Slider slider) slider.value = Number(rest);
                break;
            case "toggle":
                if (Usable<Toggle>(argument) is Toggle toggle) toggle.isOn = rest == "on";
                break;
            case "key":
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), argument);
                Input.SetKey(key, true);
                Wait(Number(rest));
                Input.SetKey(key, false);
                return;
            case "look":
                string[] look = rest.Split(' ');
                Input.SetMouseButton(1, true);
                Input.SetAxis("Mouse X", Number(argument));
                Input.SetAxis("Mouse Y", Number(look[0]));
                Wait(Number(look[1]));
                Input.SetAxis("Mouse X", 0);
                Input.SetAxis("Mouse Y", 0);
                Input.SetMouseButton(1, false);
                break;
            case "mouse":
                Input.mousePosition = new Vector3(Number(argument), Number(rest), 0);
                break;
            case "release" when argument != "":
                Vector3 target = new Vector3(Number(argument), Number(rest), 0);
                Input.mousePosition = (Input.mousePosition + target) / 2;
                Frames(1);
                Input.mousePosition = target;
                Input.SetMouseButton(0, false);
                break;
            case "press":
            case "release":
                Input.SetMouseButton(0, words[0] == "press");
                break;
            case "scroll":
                Input.mouseScrollDelta = new Vector2(0, Number(argument));
                break;
            case "collide":
                Transform pixels = Scene.Find("ImagePixels")?.transform;
                int index = int.Parse(argument);
                if (pixels == null || index < 0 || index >= pixels.childCount)
                {
                    output.WriteLine("no block " + argument);
                    return;
                }
                pixels.GetChild(index).gameObject.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = new Vector3(0, Number(rest), 0) });
                break;
            case "set":
                string assignment = line.Trim().Substring(4);
                Set(assignment.Substring(0, assignment.LastIndexOf(' ')), assignment.Substring(assignment.LastIndexOf(' ') + 1));
                break;
            case "wait":
                Wait(Number(argument));
                return;
            case "show":
                output.Write(Show());
                return;
            case "quit":
                Ended = true;
                return;
            default:
                output.WriteLine("unknown command: " + line);
                return;
        }
        Frames(ActionFrames);
    }

    private static float Number(string text) => float.Parse(text, Invariant);

    private T Usable<T>(string name) where T : Selectable
    {
        T control = Scene.Find<T>(name);
        if (control == null)
        {
            output.WriteLine("no control " + name);
        }
        else if (!control.interactable)
        {
            output.WriteLine(name + " is not interactable");
            return null;
        }
        return control;
    }

    /// <summary>The inspector's part: sets a serialized field, then calls OnValidate as the editor does.</summary>
    private void Set(string path, string value)
    {
        string[] parts = path.Split('.');
        Component component = Scene.Find(string.Join(".", parts.Take(parts.Length - 2)), parts[parts.Length - 2]);
        if (component == null)
        {
            output.WriteLine("no component " + path);
            return;
        }
        FieldInfo field = Scene.FieldOf(component.GetType(), parts[parts.Length - 1]);
        float[] numbers = field.FieldType == typeof(bool) ? null : value.Split(',').Select(Number).ToArray();
        object converted = field.FieldType == typeof(bool) ? bool.Parse(value)
            : field.FieldType == typeof(Vector3) ? new Vector3(numbers[0], numbers[1], numbers[2])
            : field.FieldType == typeof(Vector2) ? new Vector2(numbers[0], numbers[1])
            : field.FieldType == typeof(Vector3Int) ? new Vector3Int((int)numbers[0], (int)numbers[1], (int)numbers[2])
            : Convert.ChangeType(numbers[0], field.FieldType, Invariant);
        field.SetValue(component, converted);
        component.GetType().GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(component, null);
    }

    /// <summary>What the screen would show, one item a line.</summary>
    public string Show()
    {
        StringWriter text = new StringWriter(Invariant);
        bool Interactable(string name) => Scene.Find<Selectable>(name).interactable;
        text.WriteLine("window: " + (Interactable("CloseHelp") ? "help" : Interactable("CloseImageSelect") ? "image select" : "none"));
        foreach (TextMeshProUGUI message in Scene.Find("Messages").GetComponentsInChildren<TextMeshProUGUI>())
        {
            text.WriteLine("message: " + message.text);
        }
        foreach (string side in new[] { "Local", "Online" })
        {
            text.WriteLine("{0}: image {1}, processed {2}, loading {3}, size {4}", side.ToLowerInvariant(),
                Preview(side + "Image"), Preview(side + "ImageProcessed"),
                Scene.Find(side + "Loading").activeSelf ? "yes" : "no", Scene.Find<TextMeshProUGUI>(side + "SizeText").text);
        }
        text.WriteLine("gravity: {0}, y {1}", Scene.Find<TextMeshProUGUI>("GravityText").text, Physics.gravity.y);
        text.WriteLine("time scale: {0}, scale {1}, fixed step {2}", Scene.Find<TextMeshProUGUI>("TimeScaleText").text, Time.timeScale, Time.fixedDeltaTime);
        text.WriteLine("interactable: " + string.Join(" ", Scene.Roots.SelectMany(r => r.GetComponentsInChildren<Selectable>()).Where(s => s.interactable).Select(s => s.name)));
        Bounds box = Scene.Find<AdjustableBoundingBox>("PlacementBox").GetBounds();
        text.WriteLine("box: centre {0}, size {1}", box.center, box.size);

        Transform pixels = Scene.Find("ImagePixels")?.transform;
        Transform[] blocks = pixels == null ? new Transform[0] : Enumerable.Range(0, pixels.childCount).Select(pixels.GetChild).ToArray();
        Transform[] active = blocks.Where(b => b.gameObject.activeInHierarchy).ToArray();
        text.WriteLine("blocks: " + active.Length);
        foreach (var row in active.GroupBy(b => Math.Round(b.localPosition.y, 3)).OrderByDescending(g => g.Key))
        {
            text.WriteLine("  " + string.Join(" ", row.OrderBy(b => b.localPosition.x).Select(b => Hex(b.GetComponent<Renderer>()))));
        }
        Transform camera = Scene.Find("Main Camera").transform;
        text.WriteLine("camera: position {0}, euler {1}", camera.position, camera.eulerAngles);
        ConfigurableJoint joint = Scene.Find<ConfigurableJoint>("DragJoint");
        text.WriteLine(joint.gameObject.activeSelf && joint.connectedBody != null
            ? $"joint: block {Array.IndexOf(blocks, joint.connectedBody.transform)} at {joint.transform.position}" : "joint: none");
        for (int i = 0; i < blocks.Length; i++)
        {
            Rigidbody body = blocks[i].GetComponent<Rigidbody>();
            if (body.velocity != Vector3.zero)
            {
                text.WriteLine("moving: block {0} position {1} velocity {2}", i, blocks[i].position, body.velocity);
            }
            foreach (AudioSource source in blocks[i].GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying))
            {
                text.WriteLine("audio: block {0} clip {1} volume {2:0.000} pitch {3:0.000}{4}", i, source.clip.name, source.volume, source.pitch, source.mute ? " muted" : "");
            }
        }
        text.WriteLine("marker: forward " + Scene.Find("Marker").transform.forward);
        return text.ToString();
    }

    private string Preview(string name)
    {
        Sprite sprite = Scene.Find<Image>(name).sprite;
        return sprite == Scene.PlaceholderNormal || sprite == Scene.PlaceholderProcessed ? "placeholder" : $"{sprite.texture.width}x{sprite.texture.height}";
    }

    private static string Hex(Renderer renderer)
    {
        MaterialPropertyBlock properties = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(properties);
        Color color = properties.GetColor("_Color");
        return string.Concat(new[] { color.r, color.g, color.b }.Select(c => ((int)Math.Round(c * 255)).ToString("x2")));
    }
}
