using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core.Utils;
using Kanga.Utils;
using Kanga;

/// <summary>
/// Creates a debug menu in the current scene.
/// Pages can be cycled through to reach the different debugging needs.
/// </summary>
public class EllavioDebugMenu : MonoBehaviour
{
    [SerializeField] protected Canvas m_canvas;
    [SerializeField] protected GameObject m_pageHolder;
    [SerializeField] protected GameObject m_debugPage;
    [SerializeField] protected GameObject m_panel;
    [SerializeField] protected Image m_panelToggle;
    [SerializeField] protected Text m_panelText;

    protected List<EllavioDebugPage> m_pages = new List<EllavioDebugPage>();
    protected int m_currentPage;

    private DebugMenuDebugPage m_debugMenuDebugPage;

    private bool m_hasReceivedGameSettings;

    /// <summary>
    /// Basic debug button configuration, this contains the button name, delegate and visual settings
    /// </summary>
    public class DebugButtonConfig
    {
        public string m_buttonDesc;
        public System.Action m_callBack;
        public Color m_buttonColour;
        public Color m_textColour;
        public DebugButtonConfig (string name, System.Action callback, Color buttonColour, Color textColour) {
            m_buttonDesc = name;
            m_callBack = callback;
            m_buttonColour = buttonColour;
            m_textColour = textColour;
        }
    }

    /// <summary>
    /// Basic debug text configuration, this contains the text string and visual settings
    /// </summary>
    public class DebugTextConfig
    {
        public string m_textString;
        public Color m_colour;
        public int m_fontSize;
        public TextAnchor m_alignment;
        public DebugTextConfig (string text, Color colour, int fontSize, TextAnchor alignment) {
            m_textString = text;
            m_colour = colour;
            m_fontSize = fontSize;
            m_alignment = alignment;
        }
    }

    /// <summary>
    /// Debug input field config. This contains the default input field text and an action method which is called when editing has ended
    /// </summary>
    public class DebugInputFieldConfig
    {
        public string m_defaultText;
        public InputField.ContentType m_contentType;
        public System.Action<string> m_onEndEdit;
        public DebugInputFieldConfig (string defaultText, InputField.ContentType contentType, System.Action<string> onEndEdit) {
            m_defaultText = defaultText;
            m_contentType = contentType;
            m_onEndEdit = onEndEdit;
        }
    }
    
    /// <summary>
    /// Subscribes to the game settings updated event
    /// </summary>
    private void Awake()
    {
        // Paired with the removal in OnDestroy so the event never calls into a destroyed menu.
        KangaEvents.GameSettingsUpdated += HandleGameSettingsUpdated;
    }

    /// <summary>
    /// Builds the pages in a development build, else deletes the debug menu
    /// </summary>
    protected virtual void Start()
    {
        // Outside a development build the menu removes its own GameObject on its first frame, which
        // also runs OnDestroy.
        if (!Debug.isDebugBuild)
        {
            Destroy(gameObject);
            return;
        }
        AddCorePages();
        AddProjectPages();
        SetActivePage();
    }

    /// <summary>
    /// Remove delegate from event handler
    /// </summary>
    protected virtual void OnDestroy()
    {
        KangaEvents.GameSettingsUpdated -= HandleGameSettingsUpdated;
    }

    /// <summary>
    /// Sets the toggle colour when the game has retrieved the game settings 
    /// </summary>
    protected virtual void HandleGameSettingsUpdated()
    {
        // The flag is set first because SetToggleColour reads the game settings only once it is
        // true.
        m_hasReceivedGameSettings = true;
        SetToggleColour();
    }

    /// <summary>
    /// Sets the appropriate colour on the button if it's an A or B group user. 
    /// </summary>
    private void SetToggleColour()
    {
        // While the debug menu page is not built the toggle stays visible; a hidden toggle is
        // fully transparent with its label off.
        if (m_debugMenuDebugPage != null && !m_debugMenuDebugPage.IsButtonVisible())
        {
            m_panelToggle.color = new Color(0, 0, 0, 0);
            m_panelText.enabled = false;
        }
        else
        {
            m_panelToggle.color = new Color(1, 1, 1, 1);
            m_panelText.enabled = true;
            if (m_hasReceivedGameSettings)
            {
                KangaObjects.GameSettings gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();
                // The comparison ignores case, so "A" and "a" give red and any other group gives
                // green.
                m_panelToggle.color = gameSettings.abGroup.ToLower() == "a" ? Color.red : Color.green;
                m_panelText.text = gameSettings.abGroup;
            }
        }
    }

    /// <summary>
    /// Adds the project specific pages
    /// </summary>
    protected virtual void AddProjectPages()
    {

    }

    /// <summary>
    /// Adds the core pages to the display, making the menu more useful
    /// </summary>
    private void AddCorePages()
    {
        // This order is the paging order, and index 0 (Core) is shown first because m_currentPage
        // starts at 0.
        AddCorePage();
        AddKangaPage();
        AddXPPage();
        AddAdsPage();
        AddDebugMenuPage();
    }

    /// <summary>
    /// Cycles through the back buttons
    /// </summary>
    public void PrevPagePressed()
    {
        // Previous from page 0 wraps to the last page; with no pages the index becomes -1.
        if (m_currentPage > 0)
        {
            m_currentPage--;
        }
        else
        {
            m_currentPage = m_pages.Count - 1;
        }

        SetActivePage();
    }

    /// <summary>
    /// Cycles through the next pages
    /// </summary>
    public void NextPagePressed()
    {
        // Next from the last page wraps to 0, which also recovers the -1 left by an empty list.
        if (m_currentPage < m_pages.Count - 1)
        {
            m_currentPage++;
        }
        else
        {
            m_currentPage = 0;
        }

        SetActivePage();
    }

    /// <summary>
    /// Hides or shows the debug menu
    /// </summary>
    public void ShowHideDebug()
    {
        // The check uses activeInHierarchy, so when a parent is inactive this sets the panel's own
        // flag to true. The toggle is recoloured afterwards.
        m_panel.SetActive(!m_panel.activeInHierarchy);
        SetToggleColour();
    }

    /// <summary>
    /// Sets the active debug page
    /// </summary>
    protected void SetActivePage()
    {
        // At most one page is active; an index outside the list hides every page.
        for (int i = 0; i < m_pages.Count; i++)
        {
            if (m_currentPage == i)
            {
                m_pages[i].gameObject.SetActive(true);
            }
            else
            {
                m_pages[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides the menu
    /// </summary>
    public void HideAllDebug()
    {
        // The whole canvas object is deactivated, not only the panel that ShowHideDebug toggles.
        m_canvas.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds the core debug page
    /// </summary>
    private void AddCorePage()
    {
        GameObject page = Instantiate(m_debugPage, m_pageHolder.transform);
        // The page type is added as a component to a fresh copy of the template, and Config then
        // builds its contents.
        EllavioDebugPage debugPage = page.AddComponent<EllavioDebugPage>();
        debugPage.Config("Core");
        m_pages.Add(debugPage);
    }

    /// <summary>
    /// Builds the Kanga debug page
    /// </summary>
    private void AddKangaPage()
    {
        GameObject kangaPage = Instantiate(m_debugPage, m_pageHolder.transform);
        KangaDebugPage kangaDebugPage = kangaPage.AddComponent<KangaDebugPage>();
        kangaDebugPage.Config("Kanga");
        m_pages.Add(kangaDebugPage);
    }

    /// <summary>
    /// Builds the XP system debug page
    /// </summary>
    private void AddXPPage()
    {
        GameObject xpPage = Instantiate(m_debugPage, m_pageHolder.transform);
        XPDebugPage xpDebugPage = xpPage.AddComponent<XPDebugPage>();
        xpDebugPage.Config("XP System");
        m_pages.Add(xpDebugPage);
    }
    
    private void AddAdsPage()
    {
        GameObject adsPage = Instantiate(m_debugPage, m_pageHolder.transform);
        AdsDebugPage adsDebugPage = adsPage.AddComponent<AdsDebugPage>();
        adsDebugPage.Config("Ads");
        m_pages.Add(adsDebugPage);
    }

    /// <summary>
    /// Builds the debug menu debug page
    /// </summary>
    private void AddDebugMenuPage()
    {
        GameObject page = Instantiate(m_debugPage, m_pageHolder.transform);
        DebugMenuDebugPage debugPage = page.AddComponent<DebugMenuDebugPage>();
        debugPage.Config("Debug Menu");
        // Kept so SetToggleColour can ask whether the toggle should be visible.
        m_debugMenuDebugPage = debugPage;
        m_pages.Add(debugPage);
    }
}
