// The host's part: puts the scene's own scripts on scene objects, as loading the scene would, runs frames, and
// reads commands from standard input, one a line (the game is paused between them); "--scene SceneTest" starts
// the shooting test scene instead:
//   wait SECONDS | tap PATH | type PATH TEXT | touch X Y [SECONDS] | drag X1 Y1 X2 Y2 [PATH] | key escape | show [PATH] | quit
// A PATH finds only what is there (PART#N: the N-th of same-named objects); it creates nothing.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using GunStrider;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        // Example [--scene SceneTest]: the game's scene, or the shooting test scene.
        public static void Main(string[] options)
        {
            if (options.Length > 0)
            {
                if (options.Length != 2 || options[0] != "--scene" || options[1] != "SceneTest")
                {
                    Console.Error.WriteLine("usage: Example [--scene SceneTest]");
                    return;
                }
                StartSceneTest();
            }
            else
                Start();
            Host.RunSeconds(1f);
            string line;
            while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
            {
                var args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (args.Length == 0)
                    continue;
                if (args[0] == "quit")
                    break;
                try
                {
                    Run(args, Console.Out);
                }
                catch (System.Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
        }

        // What loading the game's scene does: its own scripts on their objects, the context last so that
        // its Awake runs Gun.Init with the others in place.
        public static void Start()
        {
            // The stage's view: the camera behind the player's front (the player faces -z), looking at it.
            Camera.main.transform.position = new Vector3(0f, 3.5f, -16f);
            Camera.main.transform.LookAt(new Vector3(0f, 1f, 0f));
            Camera.main.gameObject.AddComponent<CameraFovUtil>();
            // NGUI's camera: orthographic, a unit a pixel around the root (which keeps scale 1 here).
            var uiCamera = GameObject.Find("NGUI/Camera").GetComponent<Camera>();
            uiCamera.orthographic = true;
            uiCamera.orthographicSize = Screen.height / 2f;
            GameObject.Find("NGUI/DevPanel").AddComponent<GunDevPanel>();
            // The scene keeps the developer command grid and the log label hidden until asked for.
            GameObject.Find("NGUI/DevPanel/Commands").SetActive(false);
            GameObject.Find("NGUI/TopMostLayer/Log").SetActive(false);
            var game = GameObject.Find("Game");
            game.AddComponent<GunAssets>();
            game.AddComponent<GunContext>();
        }

        // What loading the shooting test scene does: the player as the scene holds it, then the scene's script,
        // whose Awake finds that player.
        public static void StartSceneTest()
        {
            GameObject.Find("PC_Male").AddComponent<GunPlayer>();
            GameObject.Find("SceneTest").AddComponent<GunSceneTest>();
        }

        public static void Run(string[] args, TextWriter output)
        {
            // A path may hold spaces ("Select Background"): the rest of the line.
            if ((args[0] == "tap" || args[0] == "show") && args.Length > 2)
                args = new[] { args[0], string.Join(" ", args, 1, args.Length - 1) };
            // The object a command names; a path that isn't there changes nothing.
            string path = args[0] == "show" ? (args.Length > 1 ? args[1] : "NGUI")
                : args[0] == "tap" || args[0] == "type" ? args[1] : args[0] == "drag" && args.Length > 5 ? args[5] : null;
            var target = path == null ? null : Find(path);
            if (path != null && target == null)
            {
                output.WriteLine("no such object: " + path);
                return;
            }
            switch (args[0])
            {
                case "wait":
                    Host.RunSeconds(Number(args[1]));
                    break;
                case "tap":
                    Host.Click(target);
                    break;
                case "type":
                    // Text typed into the input field at PATH, then Return.
                    var inputs = target.GetComponents<UIInput>();
                    if (inputs.Length == 0)
                    {
                        output.WriteLine("no input field: " + path);
                        return;
                    }
                    inputs[0].value = string.Join(" ", args, 2, args.Length - 2);
                    inputs[0].Submit();
                    Host.Step();
                    break;
                case "touch":
                    Host.Touch(new Vector2(Number(args[1]), Number(args[2])), args.Length > 3 ? Number(args[3]) : 0f);
                    break;
                case "drag":
                    // With a path, NGUI's drag messages go to that object too (a collider under the touch).
                    Host.Drag(new Vector2(Number(args[1]), Number(args[2])), new Vector2(Number(args[3]), Number(args[4])), 0.25f, target);
                    break;
                case "key":
                    Host.PressKey(args[1] == "escape" ? KeyCode.Escape : (KeyCode)Enum.Parse(typeof(KeyCode), args[1], true));
                    break;
                case "show":
                    Show(target.transform, "", output);
                    break;
                default:
                    output.WriteLine("unknown command: " + args[0]);
                    break;
            }
        }

        // The object at a scene path of root and child names, only as far as it exists (the stand-in's
        // GameObject.Find would make the missing part): null when it isn't there. NAME#N is the N-th (from 1)
        // of the same-named objects at that place.
        static GameObject Find(string path)
        {
            Transform current = null;
            foreach (var part in path.Trim('/').Split('/'))
            {
                int mark = part.LastIndexOf('#');
                string name = mark < 0 ? part : part.Substring(0, mark);
                int n = mark < 0 ? 1 : int.Parse(part.Substring(mark + 1));
                IEnumerable places = current ?? (IEnumerable)Array.ConvertAll(Host.Roots(), go => go.transform);
                current = null;
                foreach (Transform tm in places)
                {
                    if (tm.name == name && --n == 0)
                    {
                        current = tm;
                        break;
                    }
                }
                if (current == null)
                    return null;
            }
            return current.gameObject;
        }

        static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        // The active objects under tm, one a line and indented by depth, with their label texts, for objects
        // with a collider the screen position of its centre, and the clips an animation plays; "[button]" marks a button.
        static void Show(Transform tm, string indent, TextWriter output)
        {
            if (!tm.gameObject.activeInHierarchy)
                return;
            var line = indent + tm.name;
            // The plural lookups, as GetComponent would give a placeholder object a blank one.
            var labels = tm.GetComponents<UILabel>();
            if (labels.Length > 0 && !string.IsNullOrEmpty(labels[0].text))
                line += " \"" + labels[0].text + "\"";
            var colliders = tm.GetComponents<Collider>();
            if (colliders.Length > 0 && colliders[0].enabled)
            {
                var box = colliders[0] as BoxCollider;
                var world = tm.TransformPoint(box != null ? box.center : Vector3.zero);
                Vector3 pos;
                if (tm.root.name == "NGUI")
                {
                    // NGUI lays the screen out in units of a pixel around its root, the centre at 0.
                    pos = tm.root.InverseTransformPoint(world) + new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                }
                else
                {
                    pos = Camera.main.WorldToScreenPoint(world);
                }
                line += string.Format(CultureInfo.InvariantCulture, " @ {0:0} {1:0}", pos.x, pos.y);
            }
            if (tm.GetComponents<UnityEngine.UI.Button>().Length > 0 || tm.GetComponents<UIButton>().Length > 0)
                line += " [button]";
            // An animation's playing clips, at their normalised time.
            foreach (var anim in tm.GetComponents<Animation>())
            {
                foreach (AnimationState state in anim)
                {
                    if (state.enabled)
                        line += string.Format(CultureInfo.InvariantCulture, " playing {0} {1:0.00}", state.name, state.normalizedTime);
                }
            }
            output.WriteLine(line);
            for (int i = 0; i < tm.childCount; ++i)
            {
                Show(tm.GetChild(i), indent + "  ", output);
            }
        }
    }
}
