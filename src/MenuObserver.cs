/*
 * Keeps a table of named game triggers and notifies registered observers whose interests match a
 * fired trigger's value. FireTrigger stores the latest value per trigger in m_firedTriggers and
 * runs CheckTrigger against every observer. A newly registered observer is checked against all
 * stored triggers at once. An interest bound to a screen that is not current is queued in
 * m_waitingObservers, and SetCurrentScreen delivers it when that screen becomes current. Init
 * counts sessions since the last version change and fires that count as the first trigger.
 */
using System.Collections.Generic;
using Core.Ads;
using Core.Localisation;
using Core.Utils;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Kanga;

public class MenuObserver : MonoSingleton<MenuObserver>
{
    /// <summary>
    /// Enum values double as indexes into m_firedTriggers, so NUM_TRIGGERS must stay last to size
    /// that array.
    /// </summary>
    public enum Triggers
    {
        NONE = 0,
        
        SESSIONS_SINCE_UPDATE,
        TIMES_HIGHSCORE_BEATEN,
        SESSIONS_SINCE_RATING_NOT_NOW,
        
        COMPLETED_CHALLENGE,

        NUM_TRIGGERS
    }

    const string SESSIONS_SINCE_UPDATE_KEY = "sessions_since_update";

    public class Trigger
    {
        public Triggers trigger;
        public Operator operation;
        /// <summary>
        /// A value of -1 in an interest matches any fired value, because CheckTrigger accepts it
        /// whatever the operator.
        /// </summary>
        public float value = -1;
    }

    public class Interest
    {
        public ScreenID screen;
        public Trigger trigger = new Trigger();
        public object data;
    }

    public class Observer
    {
        public string name;
        public IDelegate observerInterface;
        public Interest[] interests;
    }

    ScreenID m_currentScreen;

    /// <summary>
    /// One slot per trigger holding its most recent fired value; null until that trigger first
    /// fires.
    /// </summary>
    Trigger[] m_firedTriggers = new Trigger[(int)Triggers.NUM_TRIGGERS];

    private class WaitingObserver
    {
        public string name;
        public IDelegate observerInterface;
        public object data;
        public ScreenID screen;
    }

    
    /// <summary>
    /// Notifications held until their screen becomes current; CheckTrigger adds at most one entry
    /// per delegate, data and screen.
    /// </summary>
    List<WaitingObserver> m_waitingObservers = new List<WaitingObserver>();
    public List<Observer> m_observers = new List<Observer>();

    /// <summary>
    /// Reads the stored count, restarts it at zero when the server reports a new version, then adds
    /// this session. Example: stored 4 and same version gives 5; a new version gives 1. Both are
    /// fired and saved.
    /// </summary>
    protected override void Init()
    {
        int sessions = PlayerPrefs.GetInt(SESSIONS_SINCE_UPDATE_KEY, 0);

        if(MonoSingleton<Server>.Instance.IsNewVersion)
        {
            sessions = 0;
        }

        sessions++;

        FireTrigger(Triggers.SESSIONS_SINCE_UPDATE, sessions);
        
        PlayerPrefs.SetInt(SESSIONS_SINCE_UPDATE_KEY, sessions);
    }

    /// <summary>
    /// Compares against each enum name, case-sensitively; an unknown string gives NONE, and
    /// "NUM_TRIGGERS" never matches because the loop stops before it.
    /// </summary>
    public static Triggers GetTriggerFromString(string triggerString)
    {
        for(int i = 0; i < (int)Triggers.NUM_TRIGGERS; i++)
        {
            Triggers trigger = (Triggers)i;
            if(trigger.ToString() == triggerString)
            {
                return trigger;
            }
        }
        return Triggers.NONE;
    }

    public static ScreenID GetScreenFromString(string screenString)
    {
        // Null or empty strings skip the scan and give NONE, as do unmatched names.
        if(!string.IsNullOrEmpty(screenString))
        {
            for (int i = 0; i < (int)ScreenID.NUM_INDEXES; i++)
            {
                ScreenID screen = (ScreenID)i;
                if (screen.ToString() == screenString)
                {
                    return screen;
                }
            }
        }
        return ScreenID.NONE;
    }

    public static Operator GetOperatorFromString(string operatorString)
    {
        switch(operatorString)
        {
            case "==":
                return Operator.EQUAL;
            case "<":
                return Operator.LESSTHAN;
            case ">":
                return Operator.GREATER;
        }
        // Any other string, including null, falls back to EQUAL.
        return Operator.EQUAL;
    }

    public interface IDelegate
    {
        void Notify(object data);
    }

    /// <summary>
    /// With the default value of -1 the interest matches every firing of its trigger.
    /// </summary>
    public static Interest GenerateInterest(ScreenID screen, Triggers trigger, Operator operation = Operator.EQUAL, int value = -1, object data = null)
    {
        Interest interest = new Interest();
        interest.screen = screen;
        interest.data = data;

        Trigger eventTrigger = new Trigger();
        eventTrigger.trigger = trigger;
        eventTrigger.operation = operation;
        eventTrigger.value = value;
        interest.trigger = eventTrigger;

        return interest;
    }

    public void RegisterInterests(Observer observer)
    {
        // Observers are identified by their delegate reference, not by name.
        Observer existingObserver = m_observers.Find(item => item.observerInterface == observer.observerInterface);

        if(existingObserver != null)
        {

            // A known observer only has its interests replaced; stored triggers are not replayed
            // for it.
            existingObserver.interests = observer.interests;
        }
        else
        {
            m_observers.Add(observer);

            //If we are registering for a trigger that already fired, we send it off right away
            for(int i = 0; i < m_firedTriggers.Length; i++)
            {
                Trigger trigger = m_firedTriggers[i];
                if(trigger != null)
                {
                    CheckTrigger(trigger, observer);
                }
            }
        }

    }

    public void RemoveObserver(IDelegate observerInterface)
    {
        Observer existingObserver = m_observers.Find(item => item.observerInterface == observerInterface);
        if (existingObserver != null)
        {
            m_observers.Remove(existingObserver);
        }
    }

    public void SetCurrentScreen(ScreenID screenID)
    {
        m_currentScreen = screenID;

        if(m_waitingObservers.Count > 0)
        {
            //We use this to keep track of which events have already fired in case were told to go to the currentscreen
            //"immediaetly" and in fact where going to the current screen. 
            List<WaitingObserver> firedEvents = new List<WaitingObserver>();

            // Matches are collected first and removed after the loop so the list is not changed
            // while it is indexed.
            for (int i = 0; i < m_waitingObservers.Count; i++)
            {
                WaitingObserver observer = m_waitingObservers[i];

                if (observer.screen == screenID)
                {
                    observer.observerInterface.Notify(observer.data);
                    firedEvents.Add(observer);
                }
            }

            for(int i = 0; i < firedEvents.Count; i++)
            {
                m_waitingObservers.Remove(firedEvents[i]);
            }
        }
    }

    public void FireTrigger(Triggers trigger, float value = -1)
    {
        Trigger eventTrigger = null;

        //Keep track of the last time the trigger fired
        if (m_firedTriggers[(int)trigger] == null)
        {
            eventTrigger = new Trigger();
            eventTrigger.trigger = trigger;
            eventTrigger.value = value;
            m_firedTriggers[(int)trigger] = eventTrigger;
        }
        else
        {
            eventTrigger = m_firedTriggers[(int)trigger];
            eventTrigger.value = value;
        }

        for (int i = 0; i < m_observers.Count; i++)
        {
            CheckTrigger(eventTrigger, m_observers[i]);
        }
    }

    /// <summary>
    /// For each interest, the operator compares the fired value with the interest's value. Example:
    /// interest GREATER 3 and fired 5 gives 5 &gt; 3, a match; LESSTHAN 3 with 5 fails. An interest
    /// value of -1 matches anyway.
    /// </summary>
    public void CheckTrigger(Trigger firedTrigger, Observer observer)
    {
        foreach(Interest interest in observer.interests)
        {
            Trigger interestTrigger = interest.trigger;

            bool triggerCondition = false;

            switch(interestTrigger.operation)
            {
                case Operator.EQUAL:
                    triggerCondition = (interestTrigger.value == firedTrigger.value);
                    break;
                case Operator.GREATER:
                    triggerCondition = (firedTrigger.value > interestTrigger.value);
                    break;
                case Operator.LESSTHAN:
                    triggerCondition = (firedTrigger.value < interestTrigger.value);
                    break;
            }

            // The trigger type must still match; the operator result alone is not enough.
            if (interestTrigger.trigger == firedTrigger.trigger && (triggerCondition || interestTrigger.value == -1))
            {
                // NONE means notify on any screen. Otherwise the notification is queued once until
                // its screen is current, however often the trigger fires meanwhile.
                if (interest.screen == ScreenID.NONE || m_currentScreen == interest.screen)
                {
                    observer.observerInterface.Notify(interest.data);
                }
                else if (!m_waitingObservers.Exists(item => item.observerInterface == observer.observerInterface && item.data == interest.data && item.screen == interest.screen))
                {
                    WaitingObserver waitingObserver = new WaitingObserver();
                    waitingObserver.name = observer.name;
                    waitingObserver.screen = interest.screen;
                    waitingObserver.observerInterface = observer.observerInterface;
                    waitingObserver.data = interest.data; 
                    m_waitingObservers.Add(waitingObserver);
                }
            }
        }
    }
}
