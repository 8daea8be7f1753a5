/*
 * Builds the on-screen HUD entirely in code the first time Get is called and hands back that
 * single instance afterwards. Build makes a scaled overlay canvas with money, money-change, prompt
 * and toast labels, then a full-screen black fader, and subscribes to GameState.MoneyChanged so
 * every spend or earning updates the labels. Other scripts show prompts and toasts through it and
 * yield on Fade for screen transitions. Update handles the fullscreen and scene-switch keys and
 * clears toast and money-change texts once their time runs out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Bihar
{
    /// Built in code: a Canvas with money top left, a prompt at the bottom and a toast
    /// above it. No asset file to lose.
    public class Hud : MonoBehaviour
    {
        static Hud instance;
        Text money, prompt, toast, moneyDelta;
        float toastUntil, deltaUntil;

        public string CurrentPrompt { get; private set; } = "";

        public static Hud Get()
        {
            // Unity's bool check is false for a destroyed object, so after a scene load removes
            // the old HUD a new one is built here.
            if (instance) return instance;
            instance = new GameObject("HUD").AddComponent<Hud>();
            // Build has to run before returning, since every label field stays null until it does.
            instance.Build();
            return instance;
        }

        void Build()
        {
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 10;
            var scaler = gameObject.AddComponent<CanvasScaler>();
            // Layout is given in 1920x1080 reference pixels and scaled with the screen, weighing
            // width and height equally.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;
            TouchControls.AttachTo(canvas);

            // Takes the first of these OS fonts that exists; the Devanagari one gives coverage for
            // Hindi text.
            var font = Font.CreateDynamicFontFromOSFont(
                new[] { "Helvetica Neue", "Kohinoor Devanagari", "Arial Unicode MS", "Arial" }, 32);

            // Anchor (0,1) is the top-left corner, so this sits 40 px right of and 30 px below it.
            money = Label("Money", font, 46, TextAnchor.UpperLeft, new Vector2(0, 1), new Vector2(40, -30),
                          new Vector2(420, 70), FontStyle.Bold);
            moneyDelta = Label("MoneyDelta", font, 34, TextAnchor.UpperLeft, new Vector2(0, 1),
                          new Vector2(40, -95), new Vector2(420, 50), FontStyle.Bold);
            prompt = Label("Prompt", font, 34, TextAnchor.LowerCenter, new Vector2(.5f, 0), new Vector2(0, 150),
                          new Vector2(1200, 60), FontStyle.Bold);
            toast = Label("Toast", font, 30, TextAnchor.LowerCenter, new Vector2(.5f, 0), new Vector2(0, 230),
                          new Vector2(1400, 60), FontStyle.Normal);

            // Shows the current balance at once; later values arrive through the event.
            SetMoney(GameState.Money);
            GameState.MoneyChanged += OnMoney;
            prompt.text = toast.text = moneyDelta.text = "";

            // Built last so it is the last child and draws over every label.
            BuildFader();
        }

        /// <summary>
        /// Unsubscribes from the static event so it doesn't keep calling a destroyed HUD.
        /// </summary>
        void OnDestroy() => GameState.MoneyChanged -= OnMoney;

        void OnMoney(int total, int delta)
        {
            if (!this) return;
            SetMoney(total);
            // Spending 20 gives delta -20, shown as "−₹20" in red; a positive delta is shown with
            // a plus in green.
            moneyDelta.text = delta > 0 ? $"+₹{delta}" : $"−₹{-delta}";
            moneyDelta.color = delta > 0 ? new Color(.55f, 1f, .5f) : new Color(1f, .55f, .45f);
            // The change label stays for 2.2 s before Update clears it.
            deltaUntil = Time.time + 2.2f;
        }

        Image fader;

        /// A full-screen black to fade through, e.g. when warping the player.
        void BuildFader()
        {
            var go = new GameObject("Fade");
            go.transform.SetParent(transform, false);
            fader = go.AddComponent<Image>();
            fader.color = new Color(0, 0, 0, 0);
            // The fader never catches clicks or touches, even when fully black.
            fader.raycastTarget = false;
            var r = fader.rectTransform;
            r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one;
            // Stretches the image over the whole canvas.
            r.offsetMin = r.offsetMax = Vector2.zero;
        }

        public IEnumerator Fade(float to, float seconds)
        {
            // Starts from the current alpha, so a fade in after a fade out continues from full
            // black.
            float from = fader.color.a;
            for (float t = 0; t < seconds; t += Time.deltaTime)
            {
                fader.color = new Color(0, 0, 0, Mathf.Lerp(from, to, t / seconds));
                yield return null;
            }
            // Sets the exact end value, which also covers a zero-length fade where the loop never
            // runs.
            fader.color = new Color(0, 0, 0, to);
        }

        Text Label(string name, Font font, int size, TextAnchor align, Vector2 anchor, Vector2 pos,
                   Vector2 box, FontStyle style)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var t = go.AddComponent<Text>();
            t.font = font; t.fontSize = size; t.alignment = align; t.fontStyle = style;
            t.color = Color.white;
            // Text may spill past its box instead of being wrapped or cut.
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            var r = t.rectTransform;
            // Anchor and pivot are the same point, so pos is an offset from that screen edge or
            // corner.
            r.anchorMin = r.anchorMax = r.pivot = anchor;
            r.anchoredPosition = pos;
            r.sizeDelta = box;
            // drop shadow and a light outline for legibility
            var sh = go.AddComponent<Shadow>();
            sh.effectColor = new Color(0, 0, 0, .75f);
            sh.effectDistance = new Vector2(2, -2);
            var ol = go.AddComponent<Outline>();
            ol.effectColor = new Color(0, 0, 0, .35f);
            return t;
        }

        void SetMoney(int total) => money.text = $"₹ {total}";

        public void ShowPrompt(string text)
        {
            // A null prompt is stored as an empty string.
            CurrentPrompt = text ?? "";
            // phones get the action button; the label names the active verb instead
            prompt.text = TouchInput.Active ? CurrentPrompt.Replace("[E]", "").Trim() : CurrentPrompt;
        }

        public void Toast(string text, float seconds = 2.8f)
        {
            toast.text = text;
            // A new toast replaces the old one and restarts its timer.
            toastUntil = Time.time + seconds;
        }

        void Update()
        {
            var kb = Keyboard.current;

            // Fullscreen toggle: F11, Alt+Enter or Ctrl+Cmd+F. From a window, go borderless
            // fullscreen at the display's own resolution; otherwise drop back to a 1600x900 window.
            if (kb != null && (kb.f11Key.wasPressedThisFrame ||
                ((kb.enterKey.wasPressedThisFrame && kb.altKey.isPressed) ||
                 (kb.fKey.wasPressedThisFrame && kb.ctrlKey.isPressed &&
                  (kb.leftMetaKey.isPressed || kb.rightMetaKey.isPressed)))))
            {
                // From a window it goes fullscreen; from any fullscreen mode it goes back to a
                // window.
                bool going = Screen.fullScreenMode == FullScreenMode.Windowed;
                if (going)
                    Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, FullScreenMode.FullScreenWindow);
                else
                    Screen.SetResolution(1600, 900, FullScreenMode.Windowed);
                Toast(going ? "Fullscreen  (F11 to exit)" : "Windowed", 1.5f);
            }
            // F5  ->  flip between the two levels
            if (kb != null && kb.f5Key.wasPressedThisFrame)
                SceneManager.LoadScene(SceneManager.GetActiveScene().name == "Phulera" ? "FakauliBazaar" : "Phulera");
            // F6  ->  flip between the working world and the model gallery
            if (kb != null && kb.f6Key.wasPressedThisFrame)
                SceneManager.LoadScene(SceneManager.GetActiveScene().name == "Gallery" ? "Phulera" : "Gallery");

            // Checking the length first means the text is cleared only once after it expires.
            if (toast.text.Length > 0 && Time.time > toastUntil) toast.text = "";
            if (moneyDelta.text.Length > 0 && Time.time > deltaUntil) moneyDelta.text = "";
        }
    }
}
