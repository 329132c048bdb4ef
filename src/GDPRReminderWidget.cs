/*
 * Drives a reminder widget that is spawned from a prefab onto the screen canvas, sends an
 * analytics view event on creation and can close itself after a delay. Closing plays the outro
 * animation, and the object is destroyed only when that animation reports it has finished. While
 * alive, the widget listens for other popups opening and closes itself in response, and it
 * unsubscribes when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using Core.GDPR;
using Core.Analytics;
using Core.Utils;
using UI;

public class GDPRReminderWidget : BaseBehaviour
{
	public static string PREFAB_NAME = "Prefabs/Widgets/GDPRReminderWidget";

    const string ANIM_GDPRREMINDERWIDGETINTRO = "GDPRReminderWidgetIntro";
    const string ANIM_GDPRREMINDERWIDGETOUTRO = "GDPRReminderWidgetOutro";

    const string ANALYTIC_WIDGET = "widget";

    [SerializeField]
    private UIAnimator m_anim = null;

    [SerializeField]
    private Button m_closeButton = null;

    private Coroutine m_autoCloseCoroutine;
    private float m_closeTime;

    protected override void Awake()
    {
        // Track gdpr interrupting viewed ( only widget is implemented )
        Dispatcher.SendEvent(Events.GDPR_INTERRUPTING_POPUP, "name", ANALYTIC_WIDGET );

        base.Awake();

        // Close popup automatically if any other popup is shown.
        UIEvents.PopUpOpening += HandlePopUpOpening;
    }

    private void HandlePopUpOpening()
    {
        ClosePopup();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        UIEvents.PopUpOpening -= HandlePopUpOpening;
    }

    public static GDPRReminderWidget Show()
    {
        GDPRReminderWidget component = null;

        var prefab = Resources.Load(PREFAB_NAME) as GameObject;

        if (prefab != null)
        {
            // Parenting under the canvas and moving to the last sibling makes the widget draw
            // above its siblings; if the prefab is missing, the method returns null.
            var widgetGO = Instantiate(prefab, MonoSingleton<ScreenManager>.Instance.GetCanvas().transform);

            widgetGO.transform.SetAsLastSibling();

            component = widgetGO.GetComponent<GDPRReminderWidget>();
        }

        return component;
    }

    public void Config(bool autoClose, float autoCloseTime)
    {
        // Stored before StartCoroutine because the coroutine runs up to its first yield
        // immediately and reads this value there.
        m_closeTime = autoCloseTime;

        if (autoClose)
        {
            m_autoCloseCoroutine = StartCoroutine(AutoCloseAfterDelay());
        }
    }

    private IEnumerator AutoCloseAfterDelay()
    {
        yield return new WaitForSeconds(m_closeTime);
        ClosePopup();
    }

	public void OnPrivacyButtonPressed()
    {
        PopupBase.ShowPopup<UI.Popups.PopUpGDPRPrivacy>(UI.Popups.PopUpGDPRPrivacy.PREFAB_NAME, null);
        ClosePopup();
	}

    private void OnCloseAnimFinished()
    {
       
        if (m_autoCloseCoroutine != null)
        {
            StopCoroutine(m_autoCloseCoroutine);
            m_autoCloseCoroutine = null;
        }
        Destroy(gameObject);
    }
    public void ClosePopup()
    {
        
        m_anim.PlayAnimation(ANIM_GDPRREMINDERWIDGETOUTRO, OnCloseAnimFinished);
        // The close button is disabled while the outro plays so it cannot start the close again.
        m_closeButton.interactable = false;
    }
}
