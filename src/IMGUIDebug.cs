/*
 * Collects text into named log tabs and shows them with IMGUI behind a small toggle button at the
 * screen's right edge. Start hooks HandleLog to Unity's log callback, which feeds every engine
 * message into tab 0, while Log creates or extends other tabs by name. Opening the panel pauses
 * the game by zeroing Time.timeScale, and closing it restores the saved scale.
 */
using UnityEngine;
using System.Collections.Generic;
using Core.Utils;
using System.Linq;

public class IMGUIDebug : BaseBehaviour
{
    private const int TOGGLE_WIDTH = 25;

    /// <summary>
    /// Parallel lists: the name at index i labels the text at index i.
    /// </summary>
    private List<string>    m_logNames = new List<string> { "Log" };
    private List<string>    m_logContents = new List<string> { string.Empty };

    private bool m_display;
    private bool m_started;

    private int m_indexToShow;

    [SerializeField]
    private int m_max;

    [SerializeField]
    private Vector2 m_scrollPosition;

    [SerializeField]
    private float m_timeScale;

    #region InitMethods
    protected override void Start()
    {
        m_started = true;

        // Set the OnLog Callback.
        Application.logMessageReceived += HandleLog;

        GameObject.DontDestroyOnLoad(this.gameObject);
	}

    protected override void OnDestroy()
    {
        Application.logMessageReceived -= HandleLog;
    }

    #endregion

    #region Logging

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        m_logContents[0] += type.ToString() + " : " + logString + "\nStack Trace : " + stackTrace + "\n\n";
    }

    public void Log(string name, string log)
    {
        // Calling with the name "Log" appends to the tab HandleLog writes to.
        if (!m_logNames.Contains(name))
        {
            m_logNames.Add(name);
            m_logContents.Add(log);
        }
        else
        {
            int index = m_logNames.IndexOf(name);
            m_logContents[index] = m_logContents[index] + "\n" + log;
        }
    }

    #endregion

    #region GUI
    private void OnGUI()
    {
        if (!m_started)
        {
            return;
        }

        ShowToggle();

        if (m_display)
        {
            ShowBody();
        }
    }

    private void ShowToggle()
    {
        // Position the toggle button to the far right
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        // Pushes the 25-pixel button against the right edge.
        GUILayout.Space(Screen.width - TOGGLE_WIDTH);

        // Create the button
        // When pressed control enable/disable of our log system
        if (GUILayout.Button(string.Empty, GUILayout.Width(TOGGLE_WIDTH)))
        {
            m_display = !m_display;

            // Force game to pause
            if (Time.timeScale != 0)
            {
                m_timeScale = Time.timeScale;
            }

            Time.timeScale = m_display ? 0 : m_timeScale;
        }

        GUILayout.EndHorizontal();
    }

    private void ShowBody()
    {
        // A copy, so the skin's own button style keeps its alignment.
        var s = new GUIStyle(GUI.skin.button);
        s.alignment = TextAnchor.MiddleLeft;

        m_indexToShow = GUILayout.SelectionGrid(m_indexToShow, m_logNames.ToArray(), 3, s);

        // Text is drawn only while a tab is selected.
        if (m_indexToShow >= 0)
        {
            m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition);
            string display = m_logContents[m_indexToShow];
            // Splits the text into TextAreas of at most m_max characters; 2500 characters with
            // m_max 1000 gives pieces of 1000, 1000 and 500.
            for (int i = 0; i < display.Length; i += m_max)
            {
                int rem = m_max;
                if (i + m_max > display.Length)
                {
                    rem = display.Length - i;
                }
                GUILayout.TextArea(display.Substring(i, rem));
            }
            GUILayout.EndScrollView();
        }
    }
    #endregion
}
