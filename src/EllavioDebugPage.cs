using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Kanga.Utils;

/// <summary>
/// Creates a debug page to be allocated in the debug menu.
/// </summary>
public class EllavioDebugPage : MonoBehaviour
{
    [SerializeField] protected EllavioDebugButton m_debugButton;
    [SerializeField] protected EllavioDebugText m_textObject;
    [SerializeField] protected EllavioDebugInputField m_inputField;
    [SerializeField] protected ScrollRect m_scrollView;
    [SerializeField] protected GridLayoutGroup m_grid;

    protected float m_deltaTime = 0.0f;
    protected List<EllavioDebugMenu.DebugButtonConfig> m_debugButtons = new List<EllavioDebugMenu.DebugButtonConfig>();
    protected List<EllavioDebugMenu.DebugTextConfig> m_debugText = new List<EllavioDebugMenu.DebugTextConfig>();
    protected List<EllavioDebugMenu.DebugInputFieldConfig> m_inputFields = new List<EllavioDebugMenu.DebugInputFieldConfig>();
    protected Text m_fpsText;

    private const string TITLE_NAME = "TitleTextObject";
    private const string FPSObject = "FPSTitle";

    /// <summary>
    /// Config this debug page, this contains retreiving all the default debug page objects, 
    /// adding them to lists and allocating them
    /// it's called when the page is built
    /// </summary>
    /// <param name="title">The title string for this debug page</param>
    public virtual void Config(string title)
    {
        // The Get lookups must run before the screen steps, which clone the templates they find,
        // and the list steps must run before the screen steps that read those lists.
        SetTitle(title);

        GetFPSTextField();
        GetButtonPrefab();
        GetTextPrefab();
        GetScrollView();
        GetGrid();
        GetInputField();
        
        AddFunctionButtonsToList();
        AddInputFieldsToList();
        AddTextStringsToList();

        AddButtonsToScreen();
        AddInputFieldsToScreen();
        AddTextToScreen();

        // The title also becomes the GameObject name shown in the hierarchy.
        gameObject.name = title;
        CleanUp();
    }

    /// <summary>
    /// Deactive the button and text prefabs, once they've been copied
    /// </summary>
    protected virtual void CleanUp()
    {
        // The templates live inside the page itself, so they are hidden once copied and only the
        // clones stay visible.
        m_debugButton.gameObject.SetActive(false);
        m_textObject.gameObject.SetActive(false);
        m_inputField.gameObject.SetActive(false);
        m_debugText.Clear();
        m_debugButtons.Clear();
    }

    /// <summary>
    /// Virtual class to add function buttons to the debug page in a project specific way.
    /// </summary>
    protected virtual void AddFunctionButtonsToList()
    {
    }

    /// <summary>
    /// Virtual class to add text to the debug page in a project specific way.
    /// </summary>
    protected virtual void AddTextStringsToList()
    {
        // Default lines for every page; an override that skips the base call drops all three.
        m_debugText.Add(new EllavioDebugMenu.DebugTextConfig("Version:1.0.7.1210", Color.black, 14, TextAnchor.MiddleCenter));
        // The PlayerHandler instance is read when the page is built.
        m_debugText.Add(new EllavioDebugMenu.DebugTextConfig("PlayerID: " + Core.Utils.MonoSingleton<PlayerHandler>.Instance.GetPlayerID(), Color.black, 14, TextAnchor.MiddleCenter));
        m_debugText.Add(new EllavioDebugMenu.DebugTextConfig("Editor Version: " + Application.version, Color.black, 14, TextAnchor.MiddleCenter));
    }

    /// <summary>
    /// Update FPS text display
    /// </summary>
    private void Update()
    {
        // Pages without an FPSTitle child skip this work.
        if (m_fpsText)
        {
            // Moving average moving 10% toward each new unscaled frame time, so time scale does
            // not affect it. Example: average 0.020 s and a 0.030 s frame give 0.021 s, shown as
            // 21.0 ms (48 fps). Starting from 0, a first 0.016 s frame gives 0.0016 s, which reads
            // 625 fps until it settles.
            m_deltaTime += (Time.unscaledDeltaTime - m_deltaTime) * 0.1f;
            float ms = m_deltaTime * 1000.0f;
            float fps = 1.0f / m_deltaTime;
            string text = string.Format("{0:0.0} ms ({1:0.} fps)", ms, fps);
            m_fpsText.text = text;
        }
    }
    
    /// <summary>
    /// Virtual class to add input fields to the debug page
    /// </summary>
    protected virtual void AddInputFieldsToList () {
    }

    /// <summary>
    /// Iterate through the list of input fiels, and allocating them to the screen
    /// </summary>
    private void AddInputFieldsToScreen () {
        foreach (EllavioDebugMenu.DebugInputFieldConfig config in m_inputFields) {
            CreateInputFields(config);
        }
    }

    /// <summary>
    /// Create the input field to the screen
    /// </summary>
    private EllavioDebugInputField CreateInputFields (EllavioDebugMenu.DebugInputFieldConfig config) {
        // Clones are parented to the grid, which lays them out.
        EllavioDebugInputField inputField = Instantiate(m_inputField, m_grid.transform);
        inputField.Config(config);
        return inputField;
    }

    /// <summary>
    /// Iterates through the list of text fields and allocate them to the screen
    /// </summary>
    private void AddTextToScreen()
    {
        foreach (EllavioDebugMenu.DebugTextConfig config in m_debugText)
        {
            CreateTextStrings(config);
        }
    }

    /// <summary>
    /// Creates the text string to the screen
    /// </summary>
    /// <returns>The text object.</returns>
    /// <param name="config">Text settings.</param>
    private EllavioDebugText CreateTextStrings(EllavioDebugMenu.DebugTextConfig config)
    {
        EllavioDebugText textObject = Instantiate(m_textObject, m_grid.transform);
        textObject.Config(config);
        return textObject;
    }

    /// <summary>
    /// Iterate through the list of function buttons adding them to the screen
    /// </summary>
    private void AddButtonsToScreen()
    {
        foreach(EllavioDebugMenu.DebugButtonConfig config in m_debugButtons) {
            CreateButton(config);
        }
    }

    /// <summary>
    /// Creates the button and applies it's delegate function.
    /// </summary>
    /// <returns>The button.</returns>
    /// <param name="config">Button settings.</param>
    protected EllavioDebugButton CreateButton(EllavioDebugMenu.DebugButtonConfig config)
    {
        EllavioDebugButton debugButton = Instantiate(m_debugButton, m_grid.transform);
        debugButton.Config(config);
        return debugButton;
    }

    /// <summary>
    /// Gets the grid layout
    /// </summary>
    protected void GetGrid()
    {
        m_grid = gameObject.transform.GetComponentInChildren<GridLayoutGroup>();
    }

    /// <summary>
    /// Gets the debug button prefab
    /// </summary>
    protected void GetButtonPrefab()
    {
        // GetComponentInChildren skips inactive objects by default, so the template must be active
        // in the page when Config runs.
        m_debugButton = gameObject.transform.GetComponentInChildren<EllavioDebugButton>();
    }

    /// <summary>
    /// Gets the debug input field prefab
    /// </summary>
    protected void GetInputField()
    {
        m_inputField = gameObject.transform.GetComponentInChildren<EllavioDebugInputField>();
    }

    /// <summary>
    /// Gets the scroll rect
    /// </summary>
    protected void GetScrollView()
    {
        m_scrollView = gameObject.transform.GetComponentInChildren<ScrollRect>();
    }

    /// <summary>
    /// Gets the debug text prefab
    /// </summary>
    protected void GetTextPrefab()
    {
        m_textObject = gameObject.transform.GetComponentInChildren<EllavioDebugText>();
    }

    /// <summary>
    /// Set's the title of the debug text object
    /// </summary>
    /// <param name="title"> The title string</param>
    protected void SetTitle(string title)
    {
        // Only direct children are checked; every matching child gets the title.
        foreach (Transform trs in transform)
        {
            if (trs.name == TITLE_NAME)
            {
                Text textObj = trs.gameObject.GetComponent<Text>();
                if (textObj)
                {
                    textObj.text = title;
                }
            }
        }
    }

    /// <summary>
    /// Gets the FPS text field.
    /// </summary>
    protected void GetFPSTextField()
    {
        // All descendants are searched; if several match, the last one found is used.
        Transform[] transforms = GetComponentsInChildren<Transform>();
        foreach (Transform trs in transforms)
        {
            if (trs.name == FPSObject) {
                Text textObj = trs.gameObject.GetComponent<Text>();
                if (textObj)
                {
                    m_fpsText = textObj;
                }
            }
        }
    }
}
