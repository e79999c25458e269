// The start: does the engine's part for logic and no more. It builds the scene objects that logic's
// public fields name, calls Start, then takes typed lines as the user's taps (see README.md).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using CrazyMinnow.SALSA;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds a logic and drives it through reflection over logic's public fields, so each scene object
/// only has to match a field name.
/// </summary>
public static class Scene
{
    // Panels and markers that the flow turns on.
    static string[] startOff = { "eyeOutline", "eyeOutline_right", "lipsOutline", "maleFemaleChoose", "nextButton",
        "recordingPanel", "stopRecBut", "bottomToolbar", "vineScrollView", "bottomMenuPanel", "savedAvatarPanel",
        "topToolBar", "VideoRecPanel", "characterView" };

    public static GameObject Get(logic l, string name)
    {
        // The name must be a public GameObject field of logic. If no such field exists, GetField
        // gives null and the call throws; Main catches that and prints it, for example for `move`
        // with an unknown name.
        return (GameObject)typeof(logic).GetField(name).GetValue(l);
    }

    public static logic Build()
    {
        logic l = new GameObject("logic").AddComponent<logic>();
        // Each GameObject field gets a bare object with a RectTransform. Each Component field gets
        // an object carrying that component, and each Material field gets a named material. Fields
        // of any other type keep their default.
        foreach (FieldInfo field in typeof(logic).GetFields())
        {
            if (field.FieldType == typeof(GameObject))
            {
                field.SetValue(l, new GameObject(field.Name, typeof(RectTransform)));
            }
            else if (typeof(Component).IsAssignableFrom(field.FieldType))
            {
                field.SetValue(l, new GameObject(field.Name, typeof(RectTransform), field.FieldType).GetComponent(field.FieldType));
            }
            else if (field.FieldType == typeof(Material))
            {
                field.SetValue(l, new Material { name = field.Name });
            }
        }
        // Eight characters, so fields Avatar_masky_1 to 8 and Avatar_masky2_1 to 8 must exist. The
        // first set gets the Animator and is hidden, the second gets the lip-sync component, and
        // character 1 becomes the current pair.
        for (int n = 1; n <= 8; n++)
        {
            Get(l, "Avatar_masky_" + n).AddComponent<Animator>();
            Get(l, "Avatar_masky2_" + n).AddComponent<Salsa3D>();
            Get(l, "Avatar_masky_" + n).SetActive(false);
        }
        l.masky = l.Avatar_masky_1;
        l.masky2 = l.Avatar_masky2_1;
        l.adController.AddComponent<AndroidAdMobBannerInterstitial>();
        l.micAudioFile = new AudioClip { name = "micAudioFile" };

        // Button templates. Handle relies on the child order of the saved-avatar template: child 0
        // is open and child 1 is delete.
        l.bottomToolbarButton.AddComponent<Button>();
        new GameObject("Text", typeof(RectTransform), typeof(Text)).transform.parent = l.bottomToolbarButton.transform;
        l.savedAvatarButton.AddComponent<RawImage>();
        new GameObject("open", typeof(RectTransform), typeof(Button)).transform.parent = l.savedAvatarButton.transform;
        new GameObject("delete", typeof(RectTransform), typeof(Button)).transform.parent = l.savedAvatarButton.transform;

        l.sourceImage.texture = (Texture2D)Resources.Load("iFace");
        l.sourceImage.GetComponent<RectTransform>().sizeDelta = new Vector2(512, 512);
        l.instText.text = "Position Left Eye";
        // The start layout is set before Start runs, so that Start sees these panels off.
        foreach (string name in startOff)
        {
            Get(l, name).SetActive(false);
        }
        // Start is non-public and AddComponent here does not call it, so it is invoked once, after
        // every field is filled in.
        typeof(logic).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(l, null);
        return l;
    }

    // One typed line: a public method of logic with no parameters, `vine N`, `open N`, `delete N`
    // or `move NAME X Y`; then the due Invokes run and the state is printed.
    public static void Handle(logic l, string line)
    {
        // Empty entries are dropped, so extra spaces are fine. A blank line does nothing and
        // prints nothing.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        if (words[0] == "vine")
        {
            // N counts from 1. A missing or bad number throws, and Main prints the error.
            l.bottomToolbarScroll.transform.GetChild(int.Parse(words[1]) - 1).GetComponent<Button>().onClick.Invoke();
        }
        else if (words[0] == "open" || words[0] == "delete")
        {
            Transform avatar = l.savedAvatarPanelScroll.transform.GetChild(int.Parse(words[1]) - 1);
            avatar.GetChild(words[0] == "open" ? 0 : 1).GetComponent<Button>().onClick.Invoke();
        }
        else if (words[0] == "move")
        {
            // Sets the world position with z at 0. The invariant culture means "12.5" parses the
            // same under every locale.
            Get(l, words[1]).transform.position = new Vector3(float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture), 0);
        }
        else
        {
            // Only overloads without parameters are found. The DeclaringType check turns away
            // inherited methods such as ToString.
            MethodInfo method = typeof(logic).GetMethod(words[0], Type.EmptyTypes);
            if (method == null || method.DeclaringType != typeof(logic))
            {
                throw new ArgumentException("no such action: " + words[0]);
            }
            try
            {
                method.Invoke(l, null);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the inner exception with its stack trace, so Main prints the real
                // exception type and message rather than the reflection wrapper.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
        // Runs only the Invokes already due, without waiting. Output looks like "[Position Left
        // Eye] active: ..." followed by the logic GameObject fields that are active.
        MonoBehaviour.RunInvokes(false);
        var active = typeof(logic).GetFields().Where(f => f.DeclaringType == typeof(logic) && f.FieldType == typeof(GameObject) && ((GameObject)f.GetValue(l)).activeSelf);
        Console.WriteLine("[" + l.instText.text + "] active: " + string.Join(" ", active.Select(f => f.Name)));
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        // Saved data goes to the first argument, or to "persistentData" under the current
        // directory, made absolute.
        Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "persistentData");
        logic l = Scene.Build();
        string line;
        // Runs until end of input. A failing line prints its error and the loop goes on.
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                Scene.Handle(l, line);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.GetType().Name + ": " + e.Message);
            }
        }
        // Waits for every pending Invoke, so delayed steps still run before the program exits.
        MonoBehaviour.RunInvokes(true);
    }
}
