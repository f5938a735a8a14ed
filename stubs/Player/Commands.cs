// The player's commands, one a line; after each, one second of game time runs:
// screen | call PATH METHOD [ARG...] | click PATH | hold PATH | touch NAME | wait SECONDS | quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public class Commands
    {
        /// <summary>How long a hold presses the button.</summary>
        public const float HoldSeconds = 1.5f;

        private readonly TextWriter _out;

        public Commands(TextWriter output) { _out = output; }

        /// <summary>Runs one command line; false after quit.</summary>
        public bool Execute(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            try
            {
                switch (words[0])
                {
                    case "quit":
                        EngineRuntime.RunOnMainThread(EngineRuntime.Quit);
                        return false;
                    case "screen":
                        foreach (var l in Screen()) _out.WriteLine(l);
                        break;
                    case "wait":
                        EngineRuntime.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                        break;
                    case "call":
                        EngineRuntime.RunOnMainThread(() => Call(Find(words[1]), words[2], words.Skip(3).ToArray()));
                        break;
                    case "click":
                        EngineRuntime.RunOnMainThread(() => Click(Find(words[1])));
                        break;
                    case "hold":
                        Hold(Find(words[1]));
                        break;
                    case "touch":
                        // Unity's Input class has no StandInTap; in this stub a touch goes
                        // straight to the named object's 2D collider, with no screen position and
                        // no raycast to find what lies under the finger.
                        Input.StandInTap(Find(words[1]).GetComponent<Collider2D>() ?? throw new Exception(words[1] + " has no 2D collider"));
                        break;
                    default:
                        throw new Exception("unknown command " + words[0]);
                }
            }
            catch (Exception e)
            {
                _out.WriteLine("[Player] " + (e is TargetInvocationException t ? t.InnerException : e).Message);
            }
            EngineRuntime.Run(1f);
            return true;
        }

        /// <summary>Every active object that shows something, with what it shows.</summary>
        public static List<string> Screen()
        {
            var lines = new List<string>();
            foreach (var go in EngineRuntime.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                var shown = new List<string>();
                if (go.GetComponent<Assets.Scripts.UI.Popup.AnimationPopup>() != null) shown.Add("[popup]");
                foreach (var bar in go.GetComponents<Assets.Scripts.Components.BarSpinning.BaseBar>()) shown.Add("symbol " + bar.ID);
                foreach (var text in go.GetComponents<TMP_Text>()) if (text.enabled && text.text.Length > 0) shown.Add("\"" + text.text.Replace("\n", "\\n") + "\"");
                foreach (var text in go.GetComponents<Text>()) if (text.enabled && text.text.Length > 0) shown.Add("\"" + text.text.Replace("\n", "\\n") + "\"");
                foreach (var image in go.GetComponents<Image>()) if (image.fillAmount < 1f) shown.Add("fill " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
                foreach (var raw in go.GetComponents<RawImage>()) if (raw.texture != null) shown.Add("<" + raw.texture.name + ">");
                foreach (var toggle in go.GetComponents<Toggle>()) shown.Add(toggle.isOn ? "[on]" : "[off]");
                foreach (var button in go.GetComponents<Selectable>()) if (!button.interactable) shown.Add("(not interactable)");
                foreach (var animator in go.GetComponents<Animator>())
                    if (animator.StandInParameters.Any()) shown.Add("{" + string.Join(" ", animator.StandInParameters.Select(p => p.Key + "=" + p.Value)) + "}");
                if (shown.Count > 0) lines.Add(Path(go) + ": " + string.Join(" ", shown));
            }
            return lines;
        }

        public static string Path(GameObject go)
        {
            return go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;
        }

        /// <summary>The active object with that name, or at that path from a root.</summary>
        public static GameObject Find(string path)
        {
            var found = EngineRuntime.SceneObjects().FirstOrDefault(go => go.activeInHierarchy && (go.name == path || Path(go) == path))
                ?? EngineRuntime.SceneObjects().FirstOrDefault(go => go.activeInHierarchy && Path(go).EndsWith("/" + path));
            return found ?? throw new Exception("no active object " + path);
        }

        /// <summary>Calls a public method of a component on the object, as a button listener would.</summary>
        public static void Call(GameObject go, string method, string[] args)
        {
            foreach (var c in go.GetComponents<Component>())
            {
                var m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length >= args.Length
                        && x.GetParameters().Count(p => !p.IsOptional) <= args.Length);
                if (m == null) continue;
                var values = m.GetParameters().Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
                m.Invoke(c, values);
                return;
            }
            throw new Exception("no public method " + method + " with " + args.Length + " arguments on " + go.name);
        }

        private static object Convert(string value, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, value);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public static void Click(GameObject go)
        {
            var hold = go.GetComponent<HoldOnButton>();
            if (hold != null)
            {
                // Unity's PointerEventData has no parameterless constructor and needs an
                // EventSystem; this stub builds these press and release events without one.
                hold.OnPointerDown(new PointerEventData());
                hold.OnPointerUp(new PointerEventData());
                return;
            }
            var button = go.GetComponent<Button>();
            if (button != null)
            {
                // In Unity a Button also ignores a click when it is not active and enabled; this
                // only checks interactable, but Find already limits the search to objects active
                // in the hierarchy.
                if (button.interactable) button.onClick.Invoke();
                return;
            }
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null)
            {
                if (toggle.interactable) toggle.isOn = !toggle.isOn;
                return;
            }
            throw new Exception(go.name + " has no Button, Toggle or HoldOnButton");
        }

        public static void Hold(GameObject go)
        {
            var hold = go.GetComponent<HoldOnButton>();
            if (hold == null)
            {
                EngineRuntime.RunOnMainThread(() => Click(go));
                return;
            }
            EngineRuntime.RunOnMainThread(() => hold.OnPointerDown(new PointerEventData()));
            EngineRuntime.Run(HoldSeconds);
            EngineRuntime.RunOnMainThread(() => hold.OnPointerUp(new PointerEventData()));
        }
    }
}
