// Stand-in for the game's Terminal (console and chat share it): commands registered by name in
// Terminal.commands, a typed line run by TryRunCommand, and the output lines in m_chatBuffer.
// Console is the F5 console (Console.instance, IsVisible); Chat has keyboard focus while typing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);
    public delegate List<string> ConsoleOptionsFetcher();

    public partial class ConsoleEventArgs
    {
        public string[] Args;
        public string FullLine;
        public Terminal Context;

        public ConsoleEventArgs(string line, Terminal context)
        {
            FullLine = line;
            Context = context;
            Args = line.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        public int Length => Args.Length;
        public string this[int i] => Args[i];

        public bool TryParameterInt(int parameterIndex, out int value)
        {
            value = 0;
            return Args.Length > parameterIndex && int.TryParse(Args[parameterIndex], out value);
        }

        public bool TryParameterFloat(int parameterIndex, out float value)
        {
            value = 0f;
            return Args.Length > parameterIndex && float.TryParse(Args[parameterIndex], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
        }
    }

    public partial class ConsoleCommand
    {
        public string Command;
        public string Description;
        public bool IsCheat;
        public bool IsNetwork;
        public bool OnlyServer;
        public bool IsSecret;
        public bool AllowInDevBuild;
        public ConsoleEvent action;
        public ConsoleOptionsFetcher m_tabOptionsFetcher;

        // Registers itself under its (lower-case) command name.
        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false,
            bool isNetwork = false, bool onlyServer = false, bool isSecret = false, bool allowInDevBuild = false,
            ConsoleOptionsFetcher optionsFetcher = null)
        {
            Command = command.ToLowerInvariant();
            Description = description;
            this.action = action;
            IsCheat = isCheat;
            IsNetwork = isNetwork;
            OnlyServer = onlyServer;
            IsSecret = isSecret;
            AllowInDevBuild = allowInDevBuild;
            m_tabOptionsFetcher = optionsFetcher;
            commands[Command] = this;
        }

        public void RunAction(ConsoleEventArgs args)
        {
            action?.Invoke(args);
        }

        /// <summary>
        /// Every command passes in this stub, so cheat, server-only and network commands run
        /// anywhere. The game refuses such commands where they are not allowed.
        /// </summary>
        public bool IsValid(Terminal context, bool skipAllowedCheck = false) => true;
    }

    public static Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    public List<string> m_chatBuffer = new List<string>();
    public int m_maxBufferLength = 300;
    public bool m_focused;

    public virtual void Awake() { }

    // Runs a typed line: the first word names the command.
    public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        var args = new ConsoleEventArgs(text.Trim(), this);
        if (args.Length == 0) return;
        if (commands.TryGetValue(args[0].ToLowerInvariant(), out ConsoleCommand command) && command.IsValid(this, skipAllowedCheck))
        {
            try
            {
                command.RunAction(args);
            }
            catch (System.Exception e)
            {
                AddString("Error running '" + args[0] + "': " + e.Message);
                Debug.LogException(e);
            }
        }
        else if (!silentFail)
        {
            AddString("Unknown command " + args[0]);
        }
    }

    public void AddString(string text)
    {
        m_chatBuffer.Add(text);
        while (m_chatBuffer.Count > m_maxBufferLength) m_chatBuffer.RemoveAt(0);
        UpdateChat();
    }

    /// <summary>
    /// This is empty in the stub, so lines in m_chatBuffer are kept but never shown. The game's
    /// Terminal writes the buffer to its output text here.
    /// </summary>
    public virtual void UpdateChat() { }

    public List<string> GetCommandNames() => commands.Keys.OrderBy(k => k).ToList();
}

public partial class Console : Terminal
{
    public static Console m_instance;
    public static Console instance => m_instance;

    public GameObject m_chatWindow;

    public override void Awake()
    {
        base.Awake();
        m_instance = this;
        if (m_chatWindow == null)
        {
            m_chatWindow = new GameObject("ConsoleWindow");
            m_chatWindow.transform.SetParent(transform, false);
            m_chatWindow.SetActive(false);
        }
        AddString("Stand-in console");
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    public void Update()
    {
        if (ZInput.GetButtonDown("Console")) m_chatWindow.SetActive(!m_chatWindow.activeSelf);
    }

    public static bool IsVisible() => m_instance != null && m_instance.m_chatWindow != null && m_instance.m_chatWindow.activeSelf;

    public void Print(string text) => AddString(text);
}

public partial class Chat : Terminal
{
    public static Chat m_instance;
    public static Chat instance => m_instance;

    public override void Awake()
    {
        base.Awake();
        m_instance = this;
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    // Return opens the chat input, Return or Escape closes it.
    public void Update()
    {
        if (m_focused && ZInput.GetButtonDown("Escape")) m_focused = false;
        else if (ZInput.GetButtonDown("Chat") && !global::Console.IsVisible()) m_focused = !m_focused;
    }

    public bool HasFocus() => m_focused;
}
