// Stand-in for the phone: the device commands (the README's table under "Start") that drive frames, taps, touches and keys.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Device
    {
        const string Usage = "commands: wait S | click NAME | type NAME TEXT | touch X Y [X2 Y2 S] | pinch X Y D1 D2 S | key NAME | screen | quit";

        // Runs one command line; false on `quit`.
        public static bool Execute(string line, TextWriter o)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp);
            string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            var a = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (cmd)
                {
                    case "quit":
                        return false;
                    case "wait" when a.Length == 1:
                        Engine.Run(F(a[0]));
                        return true;
                    case "click" when a.Length > 0:
                        Click(rest, o);
                        return !Application.hasQuit;
                    case "type" when a.Length > 0:
                        Type(a[0], rest.Substring(a[0].Length).Trim(), o);
                        return true;
                    case "touch" when a.Length == 2 || a.Length == 5:
                        var p = new[] { new Vector2(F(a[0]), F(a[1])) };
                        if (a.Length == 2) Gesture(p, p, 1);
                        else Gesture(p, new[] { new Vector2(F(a[2]), F(a[3])) }, Frames(F(a[4])));
                        return true;
                    case "pinch" when a.Length == 5:
                        float x = F(a[0]), y = F(a[1]), d1 = F(a[2]) / 2f, d2 = F(a[3]) / 2f;
                        Gesture(new[] { new Vector2(x - d1, y), new Vector2(x + d1, y) },
                                new[] { new Vector2(x - d2, y), new Vector2(x + d2, y) }, Frames(F(a[4])));
                        return true;
                    case "key" when a.Length == 1:
                        KeyCode k;
                        if (!Enum.TryParse(a[0], true, out k) || !Enum.IsDefined(typeof(KeyCode), k))
                        {
                            o.WriteLine("key: no key named " + a[0]);
                            return true;
                        }
                        Input.QueueKey(k);
                        Engine.Frame();
                        Engine.Frame();
                        return true;
                    case "screen" when a.Length == 0:
                        ShowScreen(o);
                        return true;
                }
            }
            catch (FormatException)
            {
            }
            o.WriteLine(Usage);
            return true;
        }

        static float F(string s) { return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); }

        static int Frames(float seconds) { return Math.Max(1, (int)Math.Round(seconds / Engine.FrameTime)); }

        // Fingers down at `from` (Began), over `frames` frames to `to` (Moved, or Stationary where a finger holds
        // still), then up there (Ended): one frame each.
        static void Gesture(Vector2[] from, Vector2[] to, int frames)
        {
            var last = from;
            TouchFrame(from, i => TouchPhase.Began);
            for (int f = 1; f <= frames; f++)
            {
                var now = new Vector2[from.Length];
                for (int i = 0; i < from.Length; i++)
                    now[i] = Vector2.Lerp(from[i], to[i], (float)f / frames);
                var before = last;
                TouchFrame(now, i => now[i] == before[i] ? TouchPhase.Stationary : TouchPhase.Moved);
                last = now;
            }
            TouchFrame(to, i => TouchPhase.Ended);
        }

        static void TouchFrame(Vector2[] at, Func<int, TouchPhase> phase)
        {
            for (int i = 0; i < at.Length; i++)
                Input.QueueTouch(at[i], phase(i));
            Engine.Frame();
        }

        // The active UI object of that name (or, for "a/b", whose path ends so; "name[N]" is the N-th of several,
        // from 0), else a line saying why not.
        static GameObject FindUI(string cmd, string name, TextWriter o)
        {
            bool inactive = false;
            int index = 0, open = name.LastIndexOf('[');
            if (name.EndsWith("]") && open > 0 && int.TryParse(name.Substring(open + 1, name.Length - open - 2), out index))
                name = name.Substring(0, open);
            foreach (var go in Engine.GameObjects)
            {
                if (!(go.transform is RectTransform) || !(name.Contains("/") ? ("/" + PathOf(go)).EndsWith("/" + name) : go.name == name)) continue;
                if (go.activeInHierarchy && index-- == 0) return go;
                inactive |= !go.activeInHierarchy;
            }
            o.WriteLine(cmd + ": " + name + (inactive ? " is inactive" : ": no UI object of that name"));
            return null;
        }

        static string PathOf(GameObject go)
        {
            var t = go.transform;
            return t.parent == null ? go.name : PathOf(t.parent.gameObject) + "/" + go.name;
        }

        // As Unity's event system: pointer down up the hierarchy; the pressed object is the one that took it, else
        // the nearest with a click handler; a frame; pointer up to it, and the click if it is also the nearest
        // click handler; a frame.
        static void Click(string name, TextWriter o)
        {
            var go = FindUI("click", name, o);
            if (go == null) return;
            for (var t = go.transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.blocksRaycasts)
                {
                    o.WriteLine("click: " + name + " takes no taps (a CanvasGroup above blocks no raycasts)");
                    return;
                }
            }
            var data = new PointerEventData();
            var pressed = Send<IPointerDownHandler>(Handler<IPointerDownHandler>(go), h => h.OnPointerDown(data))
                          ?? Handler<IPointerClickHandler>(go);
            if (pressed == null)
            {
                o.WriteLine("click: " + name + " has no pointer handler");
                return;
            }
            var sel = pressed.GetComponent<Selectable>();
            if (sel != null && !sel.interactable)
                o.WriteLine("click: " + name + " is not interactable");
            Engine.Frame();
            Send<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            if (Handler<IPointerClickHandler>(go) == pressed)
                Send<IPointerClickHandler>(pressed, h => h.OnPointerClick(data));
            Engine.Frame();
        }

        static void Type(string name, string text, TextWriter o)
        {
            var go = FindUI("type", name, o);
            if (go == null) return;
            var slider = go.GetComponent<Slider>();
            float v;
            if (slider != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
            {
                Handle(() => slider.value = v);
                Engine.Frame();
                return;
            }
            var field = go.GetComponent<InputField>();
            if (field == null)
            {
                o.WriteLine("type: " + name + (slider != null ? " is a Slider: it takes a number from 0 to 1" : " is no InputField or Slider"));
                return;
            }
            Handle(() =>
            {
                field.text = text;
                field.onEndEdit.Invoke(field.text);
            });
            Engine.Frame();
        }

        // The object's components that take T, as ExecuteEvents sends: behaviours only when active and enabled.
        static List<T> Takers<T>(GameObject go) where T : class
        {
            var list = new List<T>();
            if (go == null) return list;
            foreach (var c in go.GetComponentsInChildren<MonoBehaviour>(true))
                if (c.gameObject == go && c.isActiveAndEnabled && c is T)
                    list.Add(c as T);
            return list;
        }

        // The nearest object from go up that takes T.
        static GameObject Handler<T>(GameObject go) where T : class
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (Takers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        // True while handlers run: as in Unity (where they run inside a frame), a LoadScene waits for the next frame.
        internal static bool Sending { get; private set; }

        // Sends to every taker on go; an exception is logged, as Unity's event system does. Returns go if any took it.
        static GameObject Send<T>(GameObject go, Action<T> call) where T : class
        {
            var takers = Takers<T>(go);
            foreach (var h in takers)
                Handle(() => call(h));
            return takers.Count > 0 ? go : null;
        }

        static void Handle(Action handler)
        {
            Sending = true;
            try { handler(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Sending = false; }
        }

        // The active, visible UI texts and world text meshes on screen as `path: text`, and the UI images that show a
        // sprite as `path: [sprite]`, in hierarchy order; then each active world object with a renderer, outside any
        // canvas and on screen through the first enabled camera that draws its layer, as `name @ x,y` (one line a name).
        static void ShowScreen(TextWriter o)
        {
            var world = new Dictionary<string, StringBuilder>();
            var order = new List<string>();
            var cams = Camera.allCameras;
            foreach (var go in Engine.GameObjects)
                if (go.transform.parent == null && go.activeSelf)
                    Walk(go, "", false, cams, o, world, order);
            foreach (var n in order)
                o.WriteLine(n + " @" + world[n]);
        }

        static void Walk(GameObject go, string path, bool underCanvas, Camera[] cams, TextWriter o, Dictionary<string, StringBuilder> world, List<string> order)
        {
            var group = go.GetComponent<CanvasGroup>();
            if (group != null && group.enabled && group.alpha <= 0f) return;
            var canvas = go.GetComponent<Canvas>();
            if (canvas != null)
            {
                // A disabled canvas, or one whose camera is off, draws nothing.
                var cc = canvas.renderMode == RenderMode.ScreenSpaceCamera ? canvas.worldCamera : null;
                if (!canvas.enabled || (cc != null && !cc.isActiveAndEnabled)) return;
                underCanvas = true;
            }
            path = path.Length == 0 ? go.name : path + "/" + go.name;
            var text = go.GetComponent<Text>();
            if (text != null && text.enabled && text.text.Length > 0)
                o.WriteLine(path + ": " + text.text.Replace("\n", "\\n"));
            var image = go.GetComponent<Image>();
            if (image != null && image.enabled && image.sprite != null)
                o.WriteLine(path + ": [" + image.sprite.name + "]");
            var cam = underCanvas ? null : Array.Find(cams, c => (c.cullingMask & (1 << go.layer)) != 0);
            var rend = cam == null ? null : go.GetComponent<Renderer>();
            if (rend != null && !rend.enabled) rend = null;
            var mesh = cam == null ? null : go.GetComponent<TextMesh>();
            if (rend != null || mesh != null)
            {
                var p = cam.WorldToScreenPoint(go.transform.position);
                if (p.z > 0f && p.x >= 0f && p.y >= 0f && p.x <= Screen.width && p.y <= Screen.height)
                {
                    if (mesh != null && mesh.text.Length > 0)
                        o.WriteLine(path + ": " + mesh.text.Replace("\n", "\\n"));
                    if (rend != null)
                    {
                        if (!world.ContainsKey(go.name))
                        {
                            world[go.name] = new StringBuilder();
                            order.Add(go.name);
                        }
                        world[go.name].Append(' ').Append(Mathf.RoundToInt(p.x)).Append(',').Append(Mathf.RoundToInt(p.y));
                    }
                }
            }
            var tr = go.transform;
            for (int i = 0; i < tr.childCount; i++)
            {
                var c = tr.GetChild(i).gameObject;
                if (c.activeSelf) Walk(c, path, underCanvas, cams, o, world, order);
            }
        }
    }
}
