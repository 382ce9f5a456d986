/*
 * Exposes named event points that fire when the component starts or is enabled, when global page,
 * teller and progress events arrive, and when page events with a chosen uid occur. The
 * IEventsProvider property builds the list an editor sees, with seven fixed points plus one entry
 * per PageEvents item. Page-event subscriptions are made in Start and are not stored here. The
 * five global subscriptions are made in OnEnable and dropped in OnDisable, so each enable/disable
 * cycle holds one set of them.
 */
using System;
using System.Collections.Generic;
using static GEvents;
using UnityEngine;

[ComponentDescription(Name = "Events Connector")]
public class CEventsConnector : ComponentBase, IEventsProvider
{
    [Serializable]
    public class PageEventEntry
    {
        /// <summary>
        /// Uid passed both to Page.I.GetEventName for the display label and to the SubscribeToEvent
        /// call in Start.
        /// </summary>
        public string EventUid;
        public EventPoint OnPageEvent = new EventPoint();
    }

    public EventPoint OnStart = new EventPoint();
    public EventPoint OnEnabled = new EventPoint();

    public EventPoint OnPageAppear = new EventPoint();
    public EventPoint OnStartTellerDone = new EventPoint();
    public EventPoint OnTellerStarted = new EventPoint();
    public EventPoint OnTellerFinished = new EventPoint();
    public EventPoint OnProgressDone = new EventPoint();

    public List<PageEventEntry> PageEvents = new List<PageEventEntry>();

    /// <summary>
    /// Built anew on each read, so edits to PageEvents show at once; a page entry's label is "Page
    /// - " followed by whatever name Page.I.GetEventName returns for its uid.
    /// </summary>
    IList<EventPointDesc> IEventsProvider.EventPoints
    {
        get
        {
            var list = new List<EventPointDesc>
            {
                new EventPointDesc {Name = "On Start", EventPoint = OnStart},
                new EventPointDesc {Name = "On Enable", EventPoint = OnEnabled},
                new EventPointDesc {Name = "Page Appear", EventPoint = OnPageAppear},
                new EventPointDesc {Name = "Start Teller Done", EventPoint = OnStartTellerDone},
                new EventPointDesc {Name = "Teller Started", EventPoint = OnTellerStarted},
                new EventPointDesc {Name = "Teller Finished", EventPoint = OnTellerFinished},
                new EventPointDesc {Name = "Progress Done", EventPoint = OnProgressDone},
            };

            if (PageEvents != null)
            {
                PageEvents.ForEach(entry => list.Add(
                    new EventPointDesc
                    {
                        Name = string.Format("Page - {0}", Page.I.GetEventName(entry.EventUid)),
                        EventPoint = entry.OnPageEvent,
                    }));
            }

            return list;
        }
    }

    void Start()
    {
        if (PageEvents != null)
        {
            PageEvents.ForEach(eventEntry =>
            {
                // The handler ignores the event name it receives and raises the entry's point with
                // this object as sender.
                ActionEvent<PageCalls.SubscribeToEvent>.Call(
                    new PageCalls.SubscribeToEvent
                    {
                        EventUid = eventEntry.EventUid,
                        Handler = eventName =>
                            eventEntry.OnPageEvent.Raise(gameObject),
                    });
            });
        }

        OnStart.Raise(gameObject);
    }

    ISubscriber m_subscriberPageAppear;
    ISubscriber m_subscriberStartTellerDone;
    ISubscriber m_subscriberProgressDone;
    ISubscriber m_subscriberTellerStarted;
    ISubscriber m_subscriberTellerFinished;

    /// <summary>
    /// Handles from OnEnable; they are unsubscribed and cleared in OnDisable so that re-enabling
    /// does not stack duplicate handlers.
    /// </summary>
    List<ISubscriber> m_subscribers = new List<ISubscriber>();

    void ConnectEventPoint<E>(EventPoint eventPoint) where E : ActionEvent<E>
    {
        // Every incoming E raises the given point with this object as sender; the event's payload
        // is discarded.
        m_subscribers.Add(I.Subscribe<E>(x => eventPoint.Raise(gameObject)));
    }

    void OnEnable()
    {
        ConnectEventPoint<Page.PageAppear>(OnPageAppear);
        ConnectEventPoint<Page.StartTellerIsDone>(OnStartTellerDone);
        ConnectEventPoint<ProgressTextHelper.ProgressDone>(OnProgressDone);
        ConnectEventPoint<TellerControl.TellerStarted>(OnTellerStarted);
        ConnectEventPoint<TellerControl.TellerFinished>(OnTellerFinished);

        // Raised only after all five global subscriptions are in place.
        OnEnabled.Raise(gameObject);
    }

    void OnDisable()
    {
        m_subscribers.ForEach(s =>
        {
            // Null handles returned by Subscribe are skipped rather than called.
            if (s != null)
                s.Unsubscribe();
        });
        m_subscribers.Clear();
    }
}
