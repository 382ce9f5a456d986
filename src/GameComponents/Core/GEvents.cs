/*
 * Implements a process-wide event hub keyed by event class. Events derive from ActionEvent,
 * FuncEvent or AsyncEvent, and their static Call or Prepare methods route through the singleton to
 * InvokeEvent or PrepareAsyncEvent. Handlers come from explicit Subscribe calls or from
 * AutoSubscribe, which wraps an object's tagged one-parameter methods for reflective invocation.
 * Each registration gets a Guid, and the returned subscriber later removes it. Before dispatch,
 * per-event filters run in priority order and can narrow which host objects receive the event.
 * Building the singleton creates and auto-subscribes one instance of every class in the assembly
 * marked EventsService.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Object = System.Object;

/// <summary>
/// Used as the Result type of events that return nothing; Value is null, so void handlers hand back
/// null.
/// </summary>
public sealed class VoidType {
  
  public VoidType() {}

  public static VoidType Value { get { return null; } }
}

public class GEvents : IGEventsInternal
{
    #region Internal System
    /// <summary>
    /// Returned by every subscribe method; Unsubscribe removes each handler registered under that
    /// call.
    /// </summary>
    public interface ISubscriber
    {
        void Unsubscribe();
    }

    /// <summary>
    /// Thrown by InvokeEvent when an event marked Required ends up with no handlers after
    /// filtering.
    /// </summary>
    public class EventRequirementException : Exception
    {
        public Type EventType;
        public EventRequirementException(Type eventType)
            : base(string.Format("Event '{0}' must be handled by its requirment ! ", eventType))
        {
            EventType = eventType;
        }
    }

    /// <summary>
    /// In a FuncEvent with several handlers, a handler that throws this, directly or as the caught
    /// exception's InnerException, is skipped and its result is not counted.
    /// </summary>
    public class IgnoreCallException : Exception
    {
    }

    /// <summary>
    /// Default logs a warning when an event has no handler, Required throws
    /// EventRequirementException, and NotRequired stays silent.
    /// </summary>
    public enum HandlerRequirementType
    {
        Default,
        Required,
        NotRequired
    }

    /// <summary>
    /// An event class passes itself as XEvent, e.g. class PickAtScreen : FuncEvent&lt;PickAtScreen,
    /// GameObject&gt;. This lets AutoSubscribe read the event and result types from this generic
    /// base.
    /// </summary>
    public class BaseEvent<XEvent, Result>
    {
        protected static Result InvokeEvent(XEvent ev)
        {
            return ((IGEventsInternal)GEvents.I).InvokeEvent<XEvent, Result>(ev);
        }
    }

    public class ActionEvent<XEvent> : BaseEvent<XEvent, VoidType>
    {
        public static void Call(XEvent param)
        {
            InvokeEvent(param);
        }

        public static void Call()
        {
            // Creating the event through Activator requires XEvent to have a public parameterless
            // constructor.
            InvokeEvent(Activator.CreateInstance<XEvent>());
        }
    }

    public class FuncEvent<XEvent, Result> : BaseEvent<XEvent, Result>
    {
        public static Result Call(XEvent param)
        {
            return InvokeEvent(param);
        }

        public static Result Call()
        {
            return InvokeEvent(Activator.CreateInstance<XEvent>());
        }
    }

    /// <summary>
    /// Handlers return IEnumerator. Prepare gives back one enumerator that the caller must drive;
    /// it steps all handler routines together, then calls the callback.
    /// </summary>
    public class AsyncEvent<XEvent> : BaseEvent<XEvent, IEnumerator>
    {
        public static IEnumerator Prepare(XEvent param)
        {
            return Prepare(param, null);
        }

        public static IEnumerator Prepare(XEvent param, Action<XEvent> callback)
        {
            return ((IGEventsInternal)GEvents.I).PrepareAsyncEvent(param, callback);
        }

        public static IEnumerator Prepare()
        {
            return Prepare(Activator.CreateInstance<XEvent>(), null);
        }

        public static IEnumerator Prepare(Action<XEvent> callback)
        {
            return Prepare(Activator.CreateInstance<XEvent>(), callback);
        }
    }

    private abstract class BaseSubscriber : ISubscriber
    {
        /// <summary>
        /// Set to the object passed to AutoSubscribe.
        /// </summary>
        public object Marker;

        public void Unsubscribe()
        {
            Unsubscribe_Internal();
        }

        protected abstract void Unsubscribe_Internal();
    }

    /// <summary>
    /// Unsubscribing removes the entries with these Guids from the handler list of every event
    /// type. A second call finds nothing left to remove.
    /// </summary>
    private class GenericSubscriber : BaseSubscriber
    {
        private List<Guid> m_ids;
        public GenericSubscriber(Guid callId)
        {
            m_ids = new List<Guid> { callId };
        }
        public GenericSubscriber(List<Guid> callIds)
        {
            m_ids = callIds;
        }

        protected override void Unsubscribe_Internal()
        {
            ((IGEventsInternal)GEvents.I).Unsubscribe(m_ids);
        }
    }

    /// <summary>
    /// Filter holds an Action&lt;XEvent, List&lt;object&gt;&gt; as an untyped Delegate, so it is
    /// called with DynamicInvoke.
    /// </summary>
    private class FilterEntry
    {
        public Guid Uid;
        public int Priority;
        public Delegate Filter;
    }

    #endregion


    #region Attributes
    /// <summary>
    /// Marks a method for AutoSubscribe; setting DontHandle to true excludes it while keeping the
    /// attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class EventHandlerAttribute : Attribute
    {
        public bool DontHandle = false;
    }

    /// <summary>
    /// Looked up with inheritance, so a subclass keeps its base event's requirement.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class EventDescriptionAttribute : Attribute
    {
        public HandlerRequirementType HandlerRequirement = HandlerRequirementType.Default;
    }

    /// <summary>
    /// Initialize creates each marked class with Activator, so these classes need a parameterless
    /// constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class EventsServiceAttribute : Attribute
    {
    }
    #endregion


    #region Singleton
    /// <summary>
    /// The static initializer builds the hub, and with it runs the assembly scan, when the GEvents
    /// type is first used.
    /// </summary>
    private static GEvents m_instance = new GEvents();

    public static GEvents I { get { return m_instance; } }

    public GEvents()
    {
        Initialize();
    }
    #endregion

    /// <summary>
    /// Maps event type to handler entries in subscription order. Lists are created on first
    /// subscription; unsubscribing empties them but leaves the key.
    /// </summary>
    Dictionary<Type, List<HandlerEntry>> m_handlers = new Dictionary<Type, List<HandlerEntry>>();
    /// <summary>
    /// Stays null until the first RegisterEventsFilter call.
    /// </summary>
    Dictionary<Type, List<FilterEntry>> m_filters = null;

    #region Core

    private bool m_isInitialized = false;

    /// <summary>
    /// The flag stops a second scan on the same instance. CloseScene clears it, but the only call
    /// shown here is the one in the constructor.
    /// </summary>
    void Initialize()
    {
        if (m_isInitialized)
        {
            return;
        }

        m_isInitialized = true;
        List<Object> services = new List<object>();

        // Only the assembly that defines GEvents is scanned for service classes.
        var types = typeof(GEvents).Assembly.GetTypes();
        foreach (var t in types)
        {
            var attribs = t.GetCustomAttributes(typeof(EventsServiceAttribute), true);
            if (attribs.Length > 0)
            {
                var serviceInst = Activator.CreateInstance(t);
                services.Add(serviceInst);
            }   
        }

        services.ForEach(service => AutoSubscribe(service));
    }
    
    /// <summary>
    /// Returns null when no list exists and createNewList is false.
    /// </summary>
    List<HandlerEntry> GetHandlers(Type t, bool createNewList)
    {
        List<HandlerEntry> list = null;
        if (m_handlers.TryGetValue(t, out list) == false && createNewList)
        {
            list = new List<HandlerEntry>();
            m_handlers.Add(t, list);
        }

        return list;
    }

    List<FilterEntry> GetEventFilters(Type eventType)
    {
        List<FilterEntry> filters = null;
        if (m_filters != null)
        {
            m_filters.TryGetValue(eventType, out filters);
        }
        return filters;
    }

    List<HandlerEntry> GetFilteredHandlers(Object eventData)
    {
        Type t = eventData.GetType();
        // Copying the list means subscriptions made or removed by handlers during dispatch don't
        // alter the list being walked.
        var handlers = new List<HandlerEntry>(GetHandlers(t, false) ?? new List<HandlerEntry>());

        var eventFilters = GetEventFilters(t);

        // Each filter gets the distinct host objects and removes those that should not receive the
        // event. Handlers from Subscribe have a null Host, so they share a single null entry.
        if ((eventFilters != null) && (eventFilters.Count > 0))
        {
            var eventsHandlers = new List<Object>();
            handlers.ForEach(handlerEntry => {
                if (!eventsHandlers.Contains(handlerEntry.Host)) {
                    eventsHandlers.Add(handlerEntry.Host);
                }
            });

            eventFilters.ForEach(filterEntry => {
                filterEntry.Filter.DynamicInvoke(eventData, eventsHandlers);
            });

            // Example: handlers on hosts A, A and B give hosts [A, B]. A filter removing A leaves
            // [B]; the counts 3 and 1 differ, so both A handlers are dropped.
            if (handlers.Count != eventsHandlers.Count)
            {
                if (handlers.Count < eventsHandlers.Count)
                {
                    // Reached only when a filter leaves more host entries than there are handlers.
                    throw new Exception(String.Format("Event '{0}' filters return incorrect filtered objects count !", t));
                }

                var filteredList = new List<HandlerEntry>(handlers);
                filteredList.RemoveAll(h => { return !eventsHandlers.Contains(h.Host); });
                handlers = filteredList;
            }
        }

        return handlers;
    }

    //поиск событий, которые имеют атрибуты вопределённых методах сервисов 
    public ISubscriber AutoSubscribe(object obj)
    {
        // Registers one handler per method that has exactly one parameter whose type derives from
        // a BaseEvent specialization and that carries EventHandler without DontHandle. A
        // subscriber is returned even when no method qualifies.
        var type = obj.GetType();
        var guids = new List<Guid>();
        foreach (var m in type.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public))
        {
            var args = m.GetParameters();
            if (args == null || args.Length != 1)
            {
                continue;
            }

            var eventBase = Get_BaseEventType(args[0].ParameterType);
            if (eventBase == null)
            {
                continue;
            }

            var attribs = (EventHandlerAttribute[])m.GetCustomAttributes(typeof(EventHandlerAttribute), true);
            if (attribs == null || attribs.Length == 0)
            {
                continue;
            }
            var attrib = attribs[0];
            if (attrib.DontHandle)
            {
                continue;
            }

            // Handlers are keyed by BaseEvent's first argument, the event class. For example, a
            // PickAtScreen parameter resolves to BaseEvent<PickAtScreen, GameObject> and is filed
            // under PickAtScreen.
            Type parameter = eventBase.GetGenericArguments()[0];
            Type result = eventBase.GetGenericArguments()[1];

            var callData = new CallWrap
            {
                Target = obj,
                Method = m,
                ParameterType = parameter,
                ResultType = result
            };
            // Wrapping through CallWrap gives every reflected method the same object-in,
            // object-out shape for DynamicInvoke.
            CallDelegate del = new CallDelegate(callData.Call);
            var guid = Guid.NewGuid();
            var handlers = GetHandlers(parameter, true);
            // Recording Host lets event filters include or exclude handlers by their owning
            // object.
            handlers.Add(new HandlerEntry
            {
                Handler = del,
                Id = guid,
                Host = obj
            });
            guids.Add(guid);
        }

        return new GenericSubscriber(guids) { Marker = obj };
    }


    #endregion

    #region TypeTools
    /// <summary>
    /// Walks upward from t's base class, never checking t itself. It stops with null at a type
    /// whose base is null. For PickAtScreen, it skips FuncEvent&lt;PickAtScreen, GameObject&gt; and
    /// stops at BaseEvent&lt;PickAtScreen, GameObject&gt;.
    /// </summary>
    private static Type Get_BaseEventType(Type t)
    {
        Type result = null;
        var baseType = t;
        do
        {
            baseType = baseType.BaseType;
            if (baseType == null || baseType.BaseType == null)
            {
                break;
            }
            if (baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(BaseEvent<,>))
            {
                result = baseType;
            }
        } while (result == null);

        return result;
    }

    static HandlerRequirementType GetHandlerRequirment(Type eventType)
    {
        var attribs = (EventDescriptionAttribute[])eventType.GetCustomAttributes(typeof(EventDescriptionAttribute), true);
        if (attribs == null || attribs.Length == 0)
        {
            return HandlerRequirementType.Default;
        }
        return (attribs[0]).HandlerRequirement;
    }

    #endregion



    #region IGEventsInternal
    /// <summary>
    /// Dispatch depends on the handler count and result type: zero applies the requirement rule,
    /// one returns that handler's result, several with a real result take the first, and several
    /// void handlers all run.
    /// </summary>
    Result IGEventsInternal.InvokeEvent<XEvent, Result>(XEvent param)
    {
        var handlers = GetFilteredHandlers(param);
        Result result = default(Result);
        if (handlers == null || handlers.Count == 0)
        {
            switch (GetHandlerRequirment(typeof(XEvent)))
            {
                case HandlerRequirementType.Default:
                    Logs.LogW("No Subscribers for '{0}' - event !", typeof(XEvent));
                    break;
                case HandlerRequirementType.Required:
                    throw new EventRequirementException(typeof(XEvent));
                case HandlerRequirementType.NotRequired:
                    break;
            }
        }
        else if (handlers.Count == 1)
        {
            //если есть только 1 обработчик, то делаем его
            result = (Result)handlers[0].Handler.DynamicInvoke(param);
        }
        else if (typeof(Result) != typeof(VoidType))
        {
            // Example: H1 throws IgnoreCallException, H2 returns X and H3 returns Y. The result is
            // X, and H3's return logs a warning and stops the loop, so any later handlers are not
            // called.
            bool resultFlag = false;
            foreach (var h in handlers)
            {
                try
                {
                    var r = (Result)h.Handler.DynamicInvoke(param);
                    if (resultFlag)
                    {
                        Logs.LogW("There is more than 1 subscriber for FuncEvent '{0}'", typeof(XEvent));
                        break;
                    }
                    result = r;
                    resultFlag = true;
                }
                catch (IgnoreCallException)
                {
                }
                catch (Exception e)
                {
                    if (!(e.InnerException is IgnoreCallException))
                        throw;
                }
            }
        }
        else
        {
            // Every handler runs in order and results are discarded. An exception from one handler
            // stops the rest and reaches the caller.
            handlers.ForEach(entry => entry.Handler.DynamicInvoke(param));
        }

        return result;
    }

    /// <summary>
    /// Only clears the initialized flag; registered handlers and filters stay in place.
    /// </summary>
    void IGEventsInternal.CloseScene()
    {
        m_isInitialized = false;
    }

    /// <summary>
    /// Handlers are invoked now just to obtain their enumerators, and nothing advances until the
    /// returned routine is iterated. There is no requirement check, so with no handlers the routine
    /// ends on its first step after calling the callback.
    /// </summary>
    IEnumerator IGEventsInternal.PrepareAsyncEvent<XEvent>(XEvent param, Action<XEvent> callback)
    {
        var handlers = GetFilteredHandlers(param);
        List<IEnumerator> routines = new List<IEnumerator>();
        handlers.ForEach(
            entry => routines.Add((IEnumerator) entry.Handler.DynamicInvoke(param)));
        
        return AsyncEvent_Routine(param, callback, routines);
    }

    /// <summary>
    /// Scans every event type's list, because a Guid does not record which event it belongs to.
    /// </summary>
    void IGEventsInternal.Unsubscribe(IList<Guid> entriesId)
    {
        foreach (var entryPair in m_handlers)
        {
            entryPair.Value.RemoveAll(entry => ContainsHandler(entriesId, entry));
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// The action is adapted into a Func returning VoidType so InvokeEvent can cast every handler's
    /// result to Result the same way.
    /// </summary>
    public ISubscriber Subscribe<XEvent>(Action<XEvent> handler) where XEvent : ActionEvent<XEvent>
    {
        var handlersContainer = GetHandlers(typeof(XEvent),true);

        Func<XEvent, VoidType> resultAction = 
            e =>
            {
                handler(e);
                return VoidType.Value;
            };
        var guid = Guid.NewGuid();
        handlersContainer.Add(new HandlerEntry { 
            Handler = resultAction, 
            Id = guid
        });
        return new GenericSubscriber(guid);
    }

    public ISubscriber Subscribe<XEvent, Result>(Func<XEvent, Result> handler) where XEvent : FuncEvent<XEvent, Result>
    {
        var handlersContainer = GetHandlers(typeof(XEvent), true);

        var guid = Guid.NewGuid();
        handlersContainer.Add(new HandlerEntry { 
            Handler = handler, 
            Id = guid 
        });
        return new GenericSubscriber(guid);
    }

    public ISubscriber SubscribeAsync<XEvent>(Func<XEvent, IEnumerator> handler) where XEvent : AsyncEvent<XEvent>
    {
        var handlersContainer = GetHandlers(typeof(XEvent), true);

        var guid = Guid.NewGuid();
        handlersContainer.Add(new HandlerEntry
        {
            Handler = handler,
            Id = guid
        });
        return new GenericSubscriber(guid);
    }

    /// <summary>
    /// Filters for one event type run in ascending priority order, and the list is re-sorted on
    /// each add. List.Sort is not stable, so filters with equal priority have no fixed order. The
    /// returned Guid is the key for RemoveEventsFilter.
    /// </summary>
    public Guid RegisterEventsFilter<XEvent>(int priority, Action<XEvent, List<object>> filter)
    {
        var entry = new FilterEntry
        {
            Priority = priority,
            Filter = filter,
            Uid = Guid.NewGuid()
        };

        if (m_filters == null)
        {
            m_filters = new Dictionary<Type, List<FilterEntry>>();
        }

        List<FilterEntry> typeFilters;
        if (m_filters.TryGetValue(typeof(XEvent), out typeFilters) == false)
        {
            typeFilters = new List<FilterEntry>();
            m_filters.Add(typeof(XEvent), typeFilters);
        }
        typeFilters.Add(entry);
        typeFilters.Sort((e1, e2) => e1.Priority.CompareTo(e2.Priority));

        return entry.Uid;
    }

    /// <summary>
    /// Removes the first filter found with this Guid and stops; a Guid matching no filter changes
    /// nothing.
    /// </summary>
    public void RemoveEventsFilter(Guid g)
    {
        foreach (var pair in m_filters)
        {
            int index = pair.Value.FindIndex(e => e.Uid == g);
            if (index >= 0)
            {
                pair.Value.RemoveAt(index);
                break;
            }
        }
    }
    #endregion

    #region PRIVATE CLASSES
    private delegate object CallDelegate(object p_param);

    private class CallWrap
    {
        public Object Target;
        public MethodInfo Method;
        public Type ResultType;
        public Type ParameterType;

        public object Call(object p_param)
        {
            object result = null;
            if (ParameterType == typeof(VoidType))
            {
                result = Method.Invoke(Target, null);
            }
            else
            {
                result = Method.Invoke(Target, new object[] { p_param });
            }

            // For void events, whatever the method returned is replaced with null.
            return ResultType == typeof(VoidType) ? VoidType.Value : result;
        }
    }

    private class HandlerEntry
    {
        /// <summary>
        /// Null for handlers added through Subscribe or SubscribeAsync, since only AutoSubscribe
        /// sets it.
        /// </summary>
        public Object Host;
        public Guid Id;
        public Delegate Handler;
    }


    /// <summary>
    /// All handler routines share one RoutineManager, and the routine yields once per pass until
    /// every one has finished. Only then does the callback receive the same event object.
    /// </summary>
    private IEnumerator AsyncEvent_Routine<XEvent>(XEvent param, Action<XEvent> callback, IEnumerable<IEnumerator> routines)
    {
        RoutineManager routineManager = new RoutineManager();
        foreach (var routine in routines)
        {
            routineManager.RunRoutine(routine);
        }
        while (routineManager.Update())
        {
            yield return null;
        }
        if (callback != null)
        {
            callback(param);
        }
    }
  #endregion

  /// <summary>
  /// Linear search over the Guids, run once per handler entry during Unsubscribe.
  /// </summary>
  private static bool ContainsHandler(IEnumerable<Guid> entriesId, HandlerEntry handler)
    {
        foreach (var guid in entriesId)
        {
            if (Object.Equals(guid, handler.Id))
            {
                return true;
            }
        }
        return false;
    }
}
