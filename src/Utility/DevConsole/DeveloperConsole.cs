/*
 * Provides an in-game text console: a singleton MonoBehaviour reads typed lines from a TextMeshPro
 * input field, looks up the first word in a static registry of ICommand objects, and runs that
 * command with the remaining words as arguments. Commands, usually subclasses of the nested
 * Command<T>, add themselves through Register and write output back through the singleton, which
 * only draws while its panel is shown. Output rows are TMP_Text objects kept in a queue and
 * recycled once the line limit is reached. Update handles the toggle key, up/down history
 * browsing, tab completion and refocusing the input. Submitted lines pass through HandleCommand
 * and HandleCommandExecute, which also maintain the history list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Utility.DevConsole
{
    [RequireComponent(typeof(RectTransform))]
    public class DeveloperConsole : MonoBehaviour
    {
        /// <summary>
        /// Base for concrete commands: subclasses supply the name, descriptions, argument check and
        /// Execute, and print through the protected static Log helpers, whose output is dropped
        /// when no console exists or its panel is hidden.
        /// </summary>
        public abstract class Command<T> : ICommand where T : ICommand, new()
        {
            public abstract void Execute(params string[] args);
            public abstract bool ValidateArguments(params string[] args);

            public abstract string Description { get; }
            public abstract string Name { get; }
            public abstract string ShortDescription { get; }

            private static void Log(Color color, string text)
            {
                if (!DeveloperConsole.Instance)
                    return;

                // CRLF is normalised to LF before splitting, so each line becomes its own output
                // row indented by two spaces; "a\r\nb" becomes "  a" and "  b".
                string[] lines = text.Replace("\r\n", "\n").Split(new char[] { '\n' }).Select(s => "  " + s).ToArray();

                Instance.AddLines(color, lines);
            }

            protected static void Log(string message)
            {
                if (!DeveloperConsole.Instance)
                    return;

                Log(Instance._FontSettings.ResponseColor, message);
            }

            protected static void LogFormat(string format, params object[] args)
            {
                Log(string.Format(format, args));
            }

            protected static void LogError(string message)
            {
                if (!DeveloperConsole.Instance)
                    return;

                Log(Instance._FontSettings.ErrorColor, message);
            }

            protected static void LogErrorFormat(string format, params object[] args)
            {
                LogError(string.Format(format, args));
            }

            protected static DeveloperConsole Console
            {
                get { return DeveloperConsole.Instance; }
            }
        }

        /// <summary>
        /// Inspector settings applied to the input, its prefix, the line template and output rows;
        /// the colours decide how echoed commands, responses and errors are drawn.
        /// </summary>
        [System.Serializable]
        class FontSettings {
            public TMP_FontAsset Font;
            [Range(4, 60)]
            public int Size = 14;
            public Color NormalColor = Color.white;
            public Color CommandColor = Color.green;
            public Color ErrorColor = Color.red;
            public Color ResponseColor = Color.gray;
        }

        /// <summary>
        /// Contract the console uses for each registered command: ValidateArguments is called first
        /// with the words after the name, and Execute only runs if it returns true.
        /// </summary>
        public interface ICommand
        {
            void Execute(params string[] args);
            bool ValidateArguments(params string[] args);

            string Description { get; }
            string Name { get; }
            string ShortDescription { get; }
        }

        /// <summary>
        /// The single active console; a second instance disables its own GameObject in Awake.
        /// </summary>
        private static DeveloperConsole __Instance;
        /// <summary>
        /// Static, so commands can register before any console exists and the registry is kept
        /// across scene loads.
        /// </summary>
        private static List<ICommand> __RegisteredCommands = new List<ICommand>();

        [SerializeField] private Transform _MainContainer = null;
        [SerializeField] private TMP_InputField _Input = null;
        [SerializeField] private ScrollRect _ScrollView = null;
        [SerializeField] private FontSettings _FontSettings = null;

        [SerializeField] private KeyCode _ActivationKey = KeyCode.BackQuote;
        [SerializeField] private KeyCode _AutocompleteKey = KeyCode.Tab;
        [SerializeField] private bool _HideAtStartup = true;
        [SerializeField] private bool _Persistent = true;
        /// <summary>
        /// Number of row objects kept; once reached, the oldest row is reused for each new line.
        /// </summary>
        [Range(32, 1024)]
        [SerializeField] private int _LinesLimit = 32;
        /// <summary>
        /// Maximum number of entries kept in the command history.
        /// </summary>
        [Range(32, 128)]
        [SerializeField] private int _HistoryLimit = 32;

        // private data
        private string _CachedCommand;
        /// <summary>
        /// Newest command sits at index 0.
        /// </summary>
        private List<string> _CommandsHistory;
        /// <summary>
        /// -1 means the user is not browsing history; otherwise the index of the recalled entry.
        /// </summary>
        private int _HistoryItemIndex;
        /// <summary>
        /// Output rows ordered from oldest to newest.
        /// </summary>
        private Queue<TMP_Text> _Lines;

        /// <summary>
        /// Prefab for output rows; it must carry a ContentSizeFitter, because LineTemplate sets its
        /// vertical fit.
        /// </summary>
        public TMP_Text _LineTemplatePrefab;
        private TMP_Text _LineTemplate;
        private TMP_Text _InputPrefix;

        /// <summary>
        /// When true, the activation key does nothing.
        /// </summary>
        private bool _Disabled;
        /// <summary>
        /// Records whether the start message has already been shown.
        /// </summary>
        private bool _FirstInfo;

        #region Singleton

        /// <summary>
        /// Claims the singleton unless another instance already holds it, then wires the input
        /// field: submitting goes to HandleCommand and every text change schedules a scroll to the
        /// bottom.
        /// </summary>
        void Awake()
        {
            if (__Instance != null && __Instance != this)
            {
                gameObject.SetActive(false);
                return;
            }
            __Instance = this;
            _HistoryItemIndex = -1;
            _CommandsHistory = new List<string>();
            
            if (!_Input)
                Debug.Log("INPUT IS NULL");

            _Input.onSubmit.AddListener(HandleCommand);
            _Input.onValueChanged.AddListener((string s) =>
            {
                ScrollToBottom();
            });

            // Text objects already placed directly under the scroll content, excluding the input
            // field, are adopted as existing rows, so they count toward the line limit and get
            // recycled.
            _Lines = new Queue<TMP_Text>(_ScrollView.content.GetComponentsInChildren<TMP_Text>().Where(t => t.transform != _Input.transform && t.transform.parent == _ScrollView.content));

            if (_HideAtStartup)
            {
                _MainContainer.gameObject.SetActive(false);
            }

            // When persistent and under a canvas, the console moves onto a new root canvas that
            // copies the nearest parent canvas's render, scaler and raycaster settings, so it can
            // persist across scene loads on its own.
            if (_Persistent)
            {
                Canvas canvas = GetComponentInParent<Canvas>();

                if (canvas != null)
                {
                    GameObject go = new GameObject("DevConsole Canvas", typeof(Canvas));
                    var c = go.GetComponent<Canvas>();
                    c.renderMode = canvas.renderMode;
                    c.pixelPerfect = canvas.pixelPerfect;
                    c.targetDisplay = canvas.targetDisplay;
                    c.sortingOrder = canvas.sortingOrder;
                    c.additionalShaderChannels = canvas.additionalShaderChannels;

                    var scaler = canvas.GetComponent<CanvasScaler>();
                    if (scaler)
                    {
                        var copyScaler = go.gameObject.AddComponent<CanvasScaler>();
                        copyScaler.uiScaleMode = scaler.uiScaleMode;

                        // Only the settings that apply to the chosen scale mode are copied.
                        switch (copyScaler.uiScaleMode)
                        {
                            case CanvasScaler.ScaleMode.ConstantPixelSize:
                                copyScaler.scaleFactor = scaler.scaleFactor;
                                break;
                            case CanvasScaler.ScaleMode.ScaleWithScreenSize:
                                copyScaler.referenceResolution = scaler.referenceResolution;
                                copyScaler.screenMatchMode = scaler.screenMatchMode;
                                copyScaler.matchWidthOrHeight = scaler.matchWidthOrHeight;
                                break;
                            case CanvasScaler.ScaleMode.ConstantPhysicalSize:
                                copyScaler.physicalUnit = scaler.physicalUnit;
                                copyScaler.fallbackScreenDPI = scaler.fallbackScreenDPI;
                                copyScaler.defaultSpriteDPI = scaler.defaultSpriteDPI;
                                break;
                        }
                        copyScaler.referencePixelsPerUnit = scaler.referencePixelsPerUnit;
                    }

                    var raycaster = canvas.gameObject.GetComponent<GraphicRaycaster>();
                    if (raycaster)
                    {
                        var copyRaycaster = go.gameObject.AddComponent<GraphicRaycaster>();
                        copyRaycaster.ignoreReversedGraphics = raycaster.ignoreReversedGraphics;
                        copyRaycaster.blockingObjects = raycaster.blockingObjects;
                    }

                    go.gameObject.SetActive(true);

                    transform.SetParent(go.transform);
                    transform.localScale = Vector3.one;
                    // Zero offsets make the console fill its anchor area on the new canvas.
                    GetComponent<RectTransform>().offsetMin = new Vector2(0f, 0f);
                    GetComponent<RectTransform>().offsetMax = new Vector2(0f, 0f);
                    // The root is now the new canvas object, so the canvas and the console survive
                    // scene loads.
                    DontDestroyOnLoad(transform.root.gameObject);
                }
            }

            _Disabled = false;
        }

        #endregion

        // Update is called once per frame
        void Update()
        {
            // backquote - is above tab leftmost - on the same
            // key with tilde '~'
            if (Input.GetKeyDown(_ActivationKey) && !_Disabled)
            {
                // The toggle key consumes the frame, so no history or focus handling runs on it.
                SwitchActive();
                return;
            }

            // Down moves toward newer entries and is only possible while browsing; Up moves toward
            // older ones until the oldest entry is shown.
            bool cachedCommand = Input.GetKeyDown(KeyCode.DownArrow) && _HistoryItemIndex > -1;
            bool historyCommand = Input.GetKeyDown(KeyCode.UpArrow) && _HistoryItemIndex < _CommandsHistory.Count - 1;
            if ((cachedCommand || historyCommand) && _Input.isFocused)
            {
                // With history ["b","a"] and "x" typed: Up caches "x" and shows "b" (index 0), Up
                // shows "a" (index 1), Down shows "b", and Down again reaches -1 and restores "x".
                if (cachedCommand)
                {
                    _HistoryItemIndex--;
                    _Input.text = (_HistoryItemIndex < 0) ? _CachedCommand : _CommandsHistory[_HistoryItemIndex];
                    // Anchor and caret both go to the end, so nothing is selected and typing
                    // continues after the recalled text.
                    _Input.selectionAnchorPosition = _Input.caretPosition = _Input.text.Length;
                }

                if (historyCommand)
                {
                    if (_HistoryItemIndex < 0)
                    {
                        _CachedCommand = _Input.text;
                    }

                    _HistoryItemIndex++;
                    _Input.text = _CommandsHistory[_HistoryItemIndex];
                    _Input.selectionAnchorPosition = _Input.caretPosition = _Input.text.Length;
                }
                return;
            }
            else if (_Input.isFocused && Input.GetKeyDown(_AutocompleteKey) && !String.IsNullOrEmpty(_Input.text))
            {
                // present possible commands based on input
                var commands = __RegisteredCommands.Where(rc => rc.Name.StartsWith(_Input.text, StringComparison.InvariantCultureIgnoreCase)).ToArray();
                // Completion only happens when exactly one command name starts with the typed
                // text, ignoring case; with several matches or none the text is left as it is.
                if (commands.Length == 1)
                {
                    _Input.text = commands[0].Name;
                    _Input.MoveTextEnd(false);
                }
            }

            // Any key press except the three mouse buttons counts as typing.
            bool anyKeyDown = Input.anyKeyDown &&
                              !Input.GetMouseButtonDown(0) &&
                              !Input.GetMouseButtonDown(1) &&
                              !Input.GetMouseButtonDown(2);

            var selection = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;

            // Typing while the input is unfocused refocuses it, but only if nothing is selected or
            // the selection is inside the console, so other UI fields keep their keystrokes.
            if (anyKeyDown && !_Input.isFocused)
            {
                if (!selection || selection.transform.IsChildOf(transform))
                {
                    _Input.ActivateInputField();

                    ScrollToBottom();
                    _Input.MoveTextEnd(false);
                }
            }
        }

        #region Variables and Properties

        /// <summary>
        /// Falls back to searching the scene when no instance has claimed the singleton yet, for
        /// example when a command logs before Awake has run.
        /// </summary>
        public static DeveloperConsole Instance
        {
            get
            {
                if (__Instance == null)
                {
                    __Instance = GameObject.FindObjectOfType<DeveloperConsole>();
                }

                return __Instance;
            }
        }

        /// <summary>
        /// Built on first use as an inactive copy of the prefab, placed first under the scroll
        /// content with the font settings applied; new rows are cloned from it. If no font is set,
        /// the prefab's font is kept.
        /// </summary>
        private TMP_Text LineTemplate
        {
            get
            {
                if (_LineTemplate == null)
                {
                    _LineTemplate = GameObject.Instantiate(_LineTemplatePrefab);
                    _LineTemplate.gameObject.SetActive(false);
                    _LineTemplate.rectTransform.SetParent(_ScrollView.content);
                    _LineTemplate.rectTransform.SetAsFirstSibling();
                    _LineTemplate.rectTransform.localScale = Vector3.one;
                    _LineTemplate.font = _FontSettings.Font ?? _LineTemplate.font;
                    _LineTemplate.fontSize = _FontSettings.Size;
                    _LineTemplate.color = _FontSettings.NormalColor;
                    _LineTemplate.gameObject.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                }

                return _LineTemplate;
            }
        }

        /// <summary>
        /// Returns a new array, so callers cannot change the registry through it.
        /// </summary>
        public static ICommand[] Commands
        {
            get
            {
                return __RegisteredCommands.ToArray();
            }
        }

        /// <summary>
        /// Unlike IsActive, this also requires the component to be enabled and active; output is
        /// only added while it is true.
        /// </summary>
        public bool IsVisible
        {
            get { return isActiveAndEnabled && _MainContainer.gameObject.activeInHierarchy; }
        }

        public bool IsActive
        {
            get { return _MainContainer.gameObject.activeInHierarchy; }
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Called when inspector values change; it copies font, size and colour onto the input text
        /// and onto its child named "Prefix".
        /// </summary>
        private void OnValidate()
        {
            if (_Input)
            {
                if (_InputPrefix == null)
                {
                    var prefix = _Input.transform.Find("Prefix");
                    _InputPrefix = prefix ? prefix.GetComponent<TMP_Text>() : null;
                }

                if (_Input.textComponent.font != _FontSettings.Font && _FontSettings.Font)
                {
                    _Input.textComponent.font = _FontSettings.Font;
                }

                if (_Input.textComponent.fontSize != _FontSettings.Size)
                {
                    _Input.textComponent.fontSize = _FontSettings.Size;
                }

                if (_Input.textComponent.color != _FontSettings.NormalColor)
                {
                    _Input.textComponent.color = _FontSettings.NormalColor;
                }

                if (_InputPrefix)
                {
                    if (_InputPrefix.font != _FontSettings.Font && _FontSettings.Font)
                    {
                        _InputPrefix.font = _FontSettings.Font;
                    }

                    if (_InputPrefix.fontSize != _FontSettings.Size)
                    {
                        _InputPrefix.fontSize = _FontSettings.Size;
                    }

                    if (_InputPrefix.color != _FontSettings.NormalColor)
                    {
                        _InputPrefix.color = _FontSettings.NormalColor;
                    }
                }
            }

            // In play mode the row queue is rebuilt: rows hidden by Clear are destroyed and
            // dropped, the rest get the current font and size and are re-queued in their original
            // order, and the template is updated as well.
            if (Application.isPlaying)
            {
                if (_Lines != null && _Lines.Count > 0)
                {
                    var entries = _Lines.ToList();
                    _Lines.Clear();

                    for (int i = 0; i < entries.Count; i++)
                    {
                        TMP_Text entry = entries[i];
                        if (!entry.gameObject.activeSelf)
                        {
                            Destroy(entry.gameObject);
                            entries.RemoveAt(i);
                            i--;
                        }
                        else
                        {
                            if (entry.font != _FontSettings.Font && _FontSettings.Font)
                            {
                                entry.font = _FontSettings.Font;
                            }

                            if (entry.fontSize != _FontSettings.Size)
                            {
                                entry.fontSize = _FontSettings.Size;
                            }

                            _Lines.Enqueue(entry);
                        }
                    }
                }

                if (_LineTemplate)
                {
                    if (_LineTemplate.font != _FontSettings.Font && _FontSettings.Font)
                    {
                        _LineTemplate.font = _FontSettings.Font;
                    }

                    if (_LineTemplate.fontSize != _FontSettings.Size)
                    {
                        _LineTemplate.fontSize = _FontSettings.Size;
                    }
                }
            }
        }

        #endregion

        #region Logging

        private void AddLine(string text)
        {
            AddLine(_FontSettings.NormalColor, text);
        }

        private void AddLine(string format, params object[] args)
        {
            AddLine(_FontSettings.NormalColor, format, args);
        }

        /// <summary>
        /// Returns without drawing while the console is hidden, so output produced then is lost.
        /// </summary>
        private void AddLine(Color color, string text)
        {
            if (!IsVisible)
            {
                return;
            }

            if (_Lines == null)
            {
                _Lines = new Queue<TMP_Text>();
            }

            TMP_Text txt = null;
            // Below the limit a new row is cloned from the template; at the limit the oldest row
            // is dequeued and moved to the end. With a limit of 32 and no adopted rows, the 33rd
            // line reuses the object that showed the 1st.
            if (_Lines.Count == _LinesLimit)
            {
                txt = _Lines.Dequeue();
                txt.transform.SetAsLastSibling();
            }
            else
            {
                txt = GameObject.Instantiate(LineTemplate);
                txt.transform.SetParent(_ScrollView.content);
                txt.gameObject.SetActive(true);
                txt.rectTransform.localScale = Vector3.one;
                txt.name = "Line";
            }

            txt.color = color;
            txt.text = text;
            _Lines.Enqueue(txt);

            // Since ContentSizeFitter is used on template object hiding it does not
            // pose a problem of resizing the parent group

            txt.gameObject.SetActive(true);

            // Keeps the input field below the newest row when it sits inside the scrolled content.
            if (_Input.transform.IsChildOf(_ScrollView.content))
            {
                _Input.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// The text is a string.Format pattern, so literal braces in it must be doubled.
        /// </summary>
        public void AddLine(Color color, string format, params object[] args)
        {
            AddLine(color, string.Format(format, args));
        }

        private void AddLines(Color color, params string[] lines)
        {
            // A hidden console or a null or empty array adds nothing.
            if (!IsVisible || lines == null || lines.Length < 1)
                return;

            for (int i = 0; i < lines.Length; i++)
            {
                AddLine(color, lines[i]);
            }
        }

        private void AddLines(Color color, string prefix, params string[] lines)
        {
            if (lines == null)
                return;

            // Prepends the prefix to every line before adding them.
            AddLines(color, lines.Select(l => prefix + l).ToArray());
        }

        #endregion

        #region Input Check

        /// <summary>
        /// Submit handler of the input field; empty or whitespace-only text is ignored, and the
        /// command only runs if Return or keypad Enter went down in this frame.
        /// </summary>
        private void HandleCommand(string cmd)
        {
            if (!IsVisible)
            {
                return;
            }

            if (string.IsNullOrEmpty(cmd))
            {
                return;
            }

            if (cmd.Trim().Length == 0)
            {

                return;
            }

            if (_CommandsHistory == null)
            {
                _CommandsHistory = new List<string>();
            }

            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                HandleCommandExecute(cmd);
            }
        }

        private void HandleCommandExecute(string cmd)
        {
            // The button entry points reach here without HandleCommand's empty-text check.
            if (string.IsNullOrWhiteSpace(cmd))
            {
                return;
            }

            // Trims history that has grown past the limit before anything is added.
            if (_CommandsHistory.Count > _HistoryLimit)
            {
                _CommandsHistory.RemoveRange(_HistoryLimit - 1, _CommandsHistory.Count - _HistoryLimit);
            }

            // add only if new command is given
            if (_HistoryItemIndex < 0)
            {
                // A freshly typed command drops the oldest entry when the list is full, then goes
                // to the front.
                if (_CommandsHistory.Count == _HistoryLimit)
                {
                    _CommandsHistory.RemoveAt(_HistoryLimit - 1);
                }

                _CommandsHistory.Insert(0, cmd);
            }
            else if (_HistoryItemIndex > 0)
            {
                // A recalled older entry is removed and the submitted text, which may have been
                // edited, goes to the front; submitting the entry at index 0 leaves the list
                // unchanged.
                _CommandsHistory.RemoveAt(_HistoryItemIndex);
                _CommandsHistory.Insert(0, cmd);
            }


            // Ends history browsing and forgets the cached typed text.
            _HistoryItemIndex = -1;
            _CachedCommand = string.Empty;
            // validate command and extract params

            string[] parts = cmd.Trim().Split(new char[] { ' ' }).Where(s => !String.IsNullOrEmpty(s)).ToArray();
            // Splitting on spaces drops empty pieces, so "help   test" gives the name "help" and
            // args ["test"].
            string[] args = parts.Skip(1).ToArray();

            // Name matching ignores case and takes the first registered command with that name.
            ICommand command = __RegisteredCommands.FirstOrDefault(c => c.Name.Equals(parts[0], StringComparison.InvariantCultureIgnoreCase));
            if (command != null)
            {
                if (command.ValidateArguments(args))
                {
                    // The command is echoed before it runs, so its output appears below it.
                    AddLine(_FontSettings.CommandColor, cmd);
                    command.Execute(args);
                }
                else
                {
                    AddLine(_FontSettings.ErrorColor, "Invalid arguments for command: [{0}]", command.Name);

                    // Shows help for the rejected command, if a help command is registered.
                    FindCommand("help")?.Execute(command.Name);
                }
            }
            else
            {
                AddLine(_FontSettings.ErrorColor, "Unrecognized command: [{0}]", parts[0]);

                if (HasCommand("help"))
                {
                    // The rich-text tag draws HELP in the normal colour.
                    AddLine(_FontSettings.ResponseColor, "Type <color=#{0}>HELP</color> to see a list of registered commands", ColorUtility.ToHtmlStringRGB(_FontSettings.NormalColor));
                }
            }

            // Clears, refocuses and scrolls so the next command can be typed straight away.
            _Input.text = string.Empty;
            _Input.ActivateInputField();
            ScrollToBottom();
        }

        #endregion

        /// <summary>
        /// Static logging for the console class itself; nothing is written when no console exists
        /// or it is hidden.
        /// </summary>
        protected static void Log(LogType type, string format, params object[] data)
        {
            if (!Instance)
                return;

            // Plain log lines use the response colour; warnings, errors and exceptions the error colour.
            Color color = (type == LogType.Log) ? Instance._FontSettings.ResponseColor : Instance._FontSettings.ErrorColor;
            Instance.AddLine(color, format, data);
        }

        #region Helpers

        /// <summary>
        /// Just to make sure the <c>ContentSizeFitter</c> will stay the way it should. It get's buggy sometimes
        /// </summary>
        private void ScrollToBottom()
        {
            // Runs as a coroutine on this component.
            StartCoroutine(ScrollToBottomHandler());
        }

        private IEnumerator ScrollToBottomHandler()
        {
            // Waits one frame so the layout can update for new rows before scrolling; 0 is the
            // bottom of the scroll range.
            yield return null;
            _ScrollView.verticalNormalizedPosition = 0f;
        }

        #endregion

        /// <summary>
        /// used by button
        /// </summary>
        /// <param name="value"></param>
        public void UseCommand(string value)
        {
            HandleCommandExecute(value);
        }

        /// <summary>
        /// used by button
        /// </summary>
        public void UseCommand()
        {
            // Runs whatever is currently typed in the input field.
            HandleCommandExecute(_Input.text);
        }

        public void SwitchActive()
        {
            // Toggles the panel on or off.
            _MainContainer.gameObject.SetActive(!_MainContainer.gameObject.activeSelf);

            if (_MainContainer.gameObject.activeSelf)
            {
                ScrollToBottom();
                _Input.ActivateInputField();
                _Input.MoveTextEnd(false);
                // The start message is printed only the first time the panel opens; it comes after
                // activation so it passes the visibility check in AddLines.
                if (!_FirstInfo)
                {
                    _FirstInfo = true;
                    LogStartMessage();
                }
            }
            else
            {
                _Input.DeactivateInputField();
            }
        }

        /// <summary>
        /// Disables all entries
        /// </summary>
        public void Clear()
        {
            if (_Lines == null)
            {
                _Lines = new Queue<TMP_Text>();
            }

            // Rows are only hidden and stay in the queue, so they still count toward the limit and
            // are reused for later lines.
            foreach (var entry in _Lines)
            {
                entry.gameObject.SetActive(false);
            }
        }

        #region Register command

        /// <summary>
        /// Returns registered command of given name
        /// </summary>
        /// <param name="name">Command name. <b>Case</b> does not matter</param>
        /// <returns></returns>
        public static ICommand FindCommand(string name)
        {
            // Returns null when no name matches.
            return __RegisteredCommands.FirstOrDefault(c => c.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Tests if command is currently registered
        /// </summary>
        public static bool HasCommand(string name)
        {
            if (__RegisteredCommands == null)
                __RegisteredCommands = new List<ICommand>();

            return __RegisteredCommands.Any(c => c.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        public static void Register(ICommand command)
        {
            if (__RegisteredCommands == null)
                __RegisteredCommands = new List<ICommand>();

            // Appends without checking names, so when names repeat the earliest registration wins
            // in lookups.
            __RegisteredCommands.Add(command);
        }

        /// <summary>
        /// Unregisters given command.
        /// </summary>
        public static void Unregister(ICommand command)
        {
            if (__RegisteredCommands == null)
            {
                return;
            }

            // Compares names case-sensitively, unlike FindCommand, and removes the first
            // registered command with that name, which need not be the instance passed in.
            var registeredCommand = __RegisteredCommands.FirstOrDefault(c => c.Name.Equals(command.Name));
            if (registeredCommand == null)
            {
                return;
            }

            // The notice only appears if the console is visible.
            Log(LogType.Log, "Unregistering command: [{0}]", command.Name);
            __RegisteredCommands.Remove(registeredCommand);
        }

        #endregion

        /// <summary>
        /// A little something to provide basic log information
        /// </summary>
        private void LogStartMessage()
        {
            // Builds the start message: product name, version, heading, help hint, then each
            // registered command with its short description, coloured through rich-text tags.
            List<string> result = new List<string>();
            result.Add(Application.productName ?? "");
            result.Add("build: " + Application.version);
            result.Add("<b>* Developer Console *</b>");
            result.Add("---");
            result.Add("");
            result.Add("Type <color=#" + ColorUtility.ToHtmlStringRGB(_FontSettings.NormalColor) + ">HELP</color> to see a list of registered commands");
            result.Add("");
            result.Add("<color=#" + ColorUtility.ToHtmlStringRGB(_FontSettings.NormalColor) + ">CODES</color>");

            foreach (var command in __RegisteredCommands)
            {
                result.Add("    ] <color=#" + ColorUtility.ToHtmlStringRGB(_FontSettings.NormalColor) + ">" + command.Name + "</color>    <color=#" + ColorUtility.ToHtmlStringRGB(_FontSettings.ResponseColor) + ">: " + command.ShortDescription + "</color> ");
            }

            // Untagged text is drawn in white; the tagged parts use their own colours.
            AddLines(Color.white, result.ToArray());
        }
    }
}
