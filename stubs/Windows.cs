/*
 * A stand-in of the game's window and widget layer, not the game: it has no renderer. Every
 * widget call adds one numbered line to a text screen, and a host sets one pending input for the
 * next frame, a click on an entry or text typed into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public static class TextScreen
    {
        /// <summary>
        /// What the last frame drew; entry N is Lines[N - 1].
        /// </summary>
        public static readonly List<string> Lines = new List<string>();
        private static int pendingEntry;
        private static string typedText;

        public static void Click(int entry)
        {
            pendingEntry = entry;
            typedText = null;
        }

        public static void Type(int entry, string text)
        {
            pendingEntry = entry;
            typedText = text;
        }

        /// <summary>
        /// Draws the play-settings row, then every window in the stack, top last; windows closed
        /// during the frame leave the stack after it. The pending input is used up.
        /// </summary>
        public static List<string> Frame(bool worldView)
        {
            Lines.Clear();
            Find.PlaySettings.DoPlaySettingsGlobalControls(new WidgetRow(), worldView);
            foreach (Window window in Find.WindowStack.Windows.ToList())
            {
                Draw("== " + window.GetType().Name + " ==");
                if (window.doCloseX && Widgets.ButtonText(default, "X"))
                    window.Close();
                else
                    window.DoWindowContents(new Rect(0f, 0f, window.InitialSize.x, window.InitialSize.y));
            }
            Find.WindowStack.Windows.RemoveAll(w => w.closed);
            pendingEntry = 0;
            return Lines;
        }

        /// <summary>
        /// Adds a line and tells whether the pending input is aimed at it.
        /// </summary>
        internal static bool Draw(string line)
        {
            Lines.Add(line);
            if (pendingEntry != Lines.Count) return false;
            pendingEntry = 0;
            return true;
        }

        internal static string Field(string caption, string text)
        {
            return Draw(caption + " \"" + text + "\"") && typedText != null ? typedText : text;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute
    {
    }

    public static class StaticConstructorOnStartupUtility
    {
        /// <summary>
        /// Runs the static constructor of every loaded type that carries the attribute, as the game
        /// does at start; each runs once per process.
        /// </summary>
        public static void CallAll()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in assembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
        }
    }

    public enum WindowLayer
    {
        Dialog
    }

    public abstract class Window
    {
        public bool doCloseButton;
        public bool doCloseX;
        public bool forcePause;
        public bool absorbInputAroundWindow;
        public bool closeOnClickedOutside;
        public bool draggable;
        public bool resizeable;
        public WindowLayer layer;
        internal bool closed;

        public virtual Vector2 InitialSize => new Vector2(500f, 500f);

        public abstract void DoWindowContents(Rect inRect);

        public void Close()
        {
            closed = true;
        }
    }

    public class WindowStack
    {
        public readonly List<Window> Windows = new List<Window>();

        public void Add(Window window)
        {
            Windows.Add(window);
        }
    }

    public static class Find
    {
        public static WindowStack WindowStack { get; } = new WindowStack();
        public static PlaySettings PlaySettings { get; } = new PlaySettings();
    }

    public class FloatMenuOption
    {
        public string Label;
        public Action action;

        public FloatMenuOption(string label, Action action)
        {
            Label = label;
            this.action = action;
        }
    }

    public class FloatMenu : Window
    {
        private readonly List<FloatMenuOption> options;

        public FloatMenu(List<FloatMenuOption> options)
        {
            this.options = options;
        }

        public override void DoWindowContents(Rect inRect)
        {
            foreach (FloatMenuOption option in options)
            {
                if (Widgets.ButtonText(inRect, option.Label))
                {
                    option.action?.Invoke();
                    Close();
                }
            }
        }
    }

    public static class Widgets
    {
        public static bool ButtonText(Rect rect, string label)
        {
            return TextScreen.Draw("[" + label + "]");
        }

        public static bool ButtonInvisible(Rect butRect)
        {
            return TextScreen.Draw("[row button]");
        }

        public static void Label(Rect rect, string label)
        {
            TextScreen.Draw(label);
        }

        public static string TextField(Rect rect, string text)
        {
            return TextScreen.Field("text field", text);
        }

        public static void Checkbox(Vector2 topLeft, ref bool checkOn, float size, bool disabled, bool paintable, Texture2D texChecked, Texture2D texUnchecked)
        {
            if (TextScreen.Draw(checkOn ? "[x]" : "[ ]"))
                checkOn = !checkOn;
        }

        public static void DrawLightHighlight(Rect rect)
        {
        }

        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect)
        {
        }

        public static void EndScrollView()
        {
        }
    }

    public class WidgetRow
    {
        public bool ButtonIcon(Texture2D tex, string tooltip)
        {
            return TextScreen.Draw("[icon " + tex?.name + "] " + tooltip);
        }
    }

    public static class TooltipHandler
    {
        public static void TipRegion(Rect rect, string tip)
        {
            TextScreen.Draw("tooltip: " + tip);
        }
    }

    public static class GenUI
    {
        public static Rect ContractedBy(this Rect rect, float margin)
        {
            return new Rect(rect.x + margin, rect.y + margin, rect.width - 2f * margin, rect.height - 2f * margin);
        }
    }

    public static class ContentFinder<T> where T : Texture, new()
    {
        /// <summary>
        /// The mod folder, which holds Textures/; the host sets it.
        /// </summary>
        public static string ModFolder = ".";

        public static T Get(string itemPath)
        {
            if (File.Exists(Path.Combine(ModFolder, "Textures", itemPath + ".png")))
                return new T { name = itemPath };
            Console.WriteLine("Error: could not load " + typeof(T).Name + " at " + itemPath);
            return null;
        }
    }
}
