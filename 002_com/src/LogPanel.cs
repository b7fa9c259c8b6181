/*
 * A Unity component that is the logger's target and draws an on-screen debug console. Start
 * registers it with LoggerInstance, and Append collects each forwarded line into one text buffer.
 * Update averages the frame rate over fixed intervals. OnGUI draws either a small FPS button or
 * the full panel, with resize, clear, command and resolution controls. The Run button passes the
 * text field to ConsoleCommandParser, and that parser's output comes back through the logger into
 * the same buffer.
 */
using UnityEngine;
using System.Collections.Generic;

using com.fenbenix.td.logger;

public class LogPanel : MonoBehaviour, ILogTarget
{
	public string stringToLog = string.Empty;
	/// <summary>
	/// When the buffer is longer than this many characters, the next Append discards all of it.
	/// </summary>
	public int maxLength = 5000;
	/// <summary>
	/// Seconds over which frame rates are averaged before the displayed FPS changes.
	/// </summary>
	public float updateInterval = 0.5f;

	public Vector2 scrollPosition;
	
    private int _panelHeight = 150;
    /// <summary>
    /// Height restored by the Min button after Max has expanded the panel to full screen.
    /// </summary>
    private int _latestPanelHeight = 150;
	private float _accum;   // FPS accumulated over the interval
    private int _frames = 0; // Frames drawn over the interval
    private float _timeLeft; // Left time for current interval

    private float _fps;
    private string _fpsFormat;
    private string _memoryLeft;

	private bool _isOpen = false;
	
	public string stringToEdit = "run command";

    /// <summary>
    /// Width and height pairs that drawRes uses as screen coordinates, so each marker shows where
    /// that resolution's lower-right corner falls.
    /// </summary>
    private static KeyValuePair<int, int>[] resolutions = new[] {
                                                              new KeyValuePair<int, int>(800, 480),
                                                              new KeyValuePair<int, int>(854, 480),
                                                              new KeyValuePair<int, int>(960, 540),
                                                              new KeyValuePair<int, int>(1024, 600),
                                                              new KeyValuePair<int, int>(800, 600),
                                                              new KeyValuePair<int, int>(1200, 800),
                                                              new KeyValuePair<int, int>(1200, 800),
                                                              new KeyValuePair<int, int>(1280, 752),
                                                              new KeyValuePair<int, int>(1024, 768),
                                                              new KeyValuePair<int, int>(960, 640),

        };
    private bool _isShowRes;

	void Start()
	{
	    // An infinite y offset makes the scroll view clamp to its end, so the newest lines are
	    // visible.
	    scrollPosition = new Vector2(scrollPosition.x, float.PositiveInfinity);
		// Set left time for current interval
		_timeLeft = updateInterval;
		
		// Set current log target
		LoggerInstance.LogTarget = this;
		
		// The help lines can reach the panel because this component was just set as the log
		// target.
		ConsoleCommandParser.ShowHelp();
	}

	public void testShowFunction()
	{
	}

    void MsBoxReturnResult(object sender, ResultEventArgs e)
    {
        LoggerInstance.LogDebug("ClikedButton: " + e.ClikedButton);
    }
	
	void Update ()
    {
        // Long period
        _timeLeft -= Time.deltaTime;

		// Adds the current frame's rate scaled by time scale; with deltaTime 0.02 and timeScale 1
		// this adds 50.
		_accum += Time.timeScale / Time.deltaTime;
        ++_frames;

        if (_timeLeft <= 0.0)
        {
            // Mean of the per-frame rates: 25 frames that each added 50 give 1250 / 25 = 50.
            _fps = _accum/_frames;
            _fpsFormat = string.Format("FPS: {0:F2}",_fps);

            _timeLeft = updateInterval;
            _accum = 0f;
            _frames = 0;
        }
    }
    void OnGUI()
    {
        if (_isOpen)
        {
            GUI.Box(new Rect(0, Screen.height - _panelHeight, Screen.width, _panelHeight), string.Empty);

			if (GUI.Button(new Rect(Screen.width - 53, Screen.height - _panelHeight + 3, 50, 20), "Hide"))
			{
				_isOpen = !_isOpen;
			}
			
			if (GUI.Button(new Rect(Screen.width - 110, Screen.height - _panelHeight + 3, 50, 20), "Clear"))
			{
				stringToLog = string.Empty;
			}
			
			if (GUI.Button(new Rect(Screen.width - 180, Screen.height - _panelHeight + 3, 50, 20), "V"))
			{
				_panelHeight -= 30;
			}			
			if (GUI.Button(new Rect(Screen.width - 235, Screen.height - _panelHeight + 3, 50, 20), "/\\"))
			{
				_panelHeight += 50;
			}

            // The button reads Min only when the height equals the screen height exactly, which
            // Max sets.
            if (_panelHeight == Screen.height)
            {
                if (GUI.Button(new Rect(Screen.width - 315, Screen.height - _panelHeight + 3, 50, 20), "Min"))
                {
                    _panelHeight = _latestPanelHeight;
                }
            }
            else
            {
                if (GUI.Button(new Rect(Screen.width - 315, Screen.height - _panelHeight + 3, 50, 20), "Max"))
                {
                    _latestPanelHeight = _panelHeight;
                    _panelHeight = Screen.height;
                }
            }

            if (!_isShowRes)
            {
                if (GUI.Button(new Rect(Screen.width - 415, Screen.height - _panelHeight + 3, 80, 20), "Show Res"))
                {
                    _isShowRes = true;
                    // Switches to a windowed 1024 by 768 screen while the markers are shown.
                    Screen.SetResolution(1024, 768, false);
                }
            }
            else
            {
                if (GUI.Button(new Rect(Screen.width - 415, Screen.height - _panelHeight + 3, 80, 20), "Hide Res"))
                {
                    _isShowRes = false;
                }
            }

            stringToEdit = GUI.TextField(new Rect(Screen.width - 635, Screen.height - _panelHeight + 3, 100, 20), stringToEdit, 25);
			if (GUI.Button(new Rect(Screen.width - 530, Screen.height - _panelHeight + 3, 50, 20), "Run")) {
				RunCommand(stringToEdit);
				testShowFunction();
			}
			
			GUILayout.BeginArea(new Rect(0, Screen.height - _panelHeight, Screen.width, _panelHeight));
			
			GUI.contentColor = Color.yellow;
			GUILayout.Label(StringData.BUILD_VERSION + " | " + _fpsFormat);
			
			// The scroll view is 28 pixels shorter than the panel, which leaves room for the
			// header label.
			scrollPosition = GUILayout.BeginScrollView(scrollPosition,
			                                           GUILayout.Width(Screen.width - 3),
			                                           GUILayout.Height(_panelHeight - 28));
			
			GUI.contentColor = Color.white;
			GUILayout.Label(stringToLog);
			
			GUILayout.EndScrollView();
			
			GUILayout.EndArea();
		} else {
			// While the panel is closed, only a small button showing the FPS to one decimal is
			// drawn, and clicking it opens the panel.
			if (GUI.Button(new Rect(Screen.width - 53, Screen.height - 23, 50, 20), string.Format("{0:F1}", _fps))) {
				_isOpen = !_isOpen;
			}
			
		}

	    // Resolution markers are drawn whether or not the panel is open.
	    if (_isShowRes)
	    {
	        drawRes();
		}

    }

	public void Append(string message)
	{
		// The length check runs before the new text is added, so the buffer can exceed maxLength
		// by one message. With a limit of 5000, a 5001-character buffer is cleared and then
		// receives the new line.
		if(stringToLog.Length > maxLength) { stringToLog = string.Empty; }
		
		stringToLog += message + "\n";

		
		// Scrolls to the end so each new line is visible.
		scrollPosition = new Vector2(scrollPosition.x, float.PositiveInfinity);
	}

	public void RunCommand(string command)
	{
		LoggerInstance.LogInfo("run: " + command);
		ConsoleCommandParser.Parse(command);
	}
	
	public void Open(bool visible)
	{
		
	}

    void drawRes()
    {
        // Markers are drawn only when running inside the Unity editor on Windows or macOS.
        if (Application.platform != RuntimePlatform.WindowsEditor &&
            Application.platform != RuntimePlatform.OSXEditor)
            return;

        GUIStyle style = new GUIStyle();
        style.alignment = TextAnchor.LowerRight;

        foreach (var res in resolutions)
        {
            
            // For 800 by 480, the label goes in a 70 by 15 box ending at x 795, y 480,
            // right-aligned beside the corner.
            GUILayout.BeginArea(new Rect(res.Key - 75, res.Value - 15, 70, 15));
                GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    GUILayout.Label(res.Key + "x" + res.Value, style, GUILayout.ExpandHeight(true));
                GUILayout.EndHorizontal();
            GUILayout.EndArea();

            // For 800 by 480, a 5 by 5 box at (793, 473) marks the corner itself.
            GUI.Box(new Rect(res.Key - 7, res.Value - 7, 5, 5), string.Empty);
        }

        // Current screen size, shown at the top-left for comparison with the markers.
        GUI.Label(new Rect(0, 0, 70, 20), Screen.width + "x" + Screen.height);
    }
}
