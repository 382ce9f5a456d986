/*
 * Runs enumerator-based async operations on a single background thread instead of Unity's main
 * loop. Create wraps a sequence factory in an AsyncOp, and Run checks the parameter and queues the
 * op's InternalExecutionState through Push, which wakes the thread. ProcessExecution advances each
 * active sequence by one MoveNext per pass. A yielded WaitOperation suspends the parent until the
 * awaited state finishes, a CancelOperation ends the sequence with an exception, and any other
 * non-null value becomes the result. When a state finishes it is marked done, which releases any
 * thread blocked in Wait and requeues a suspended parent. Result then returns the last yielded
 * value or rethrows the captured exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Tornevio.Threading
{
  /// <summary>
  /// Джедайский трюк: С++ного-подобные корутины , аля .Net4. Избегая callback/ callback хелл.
  /// </summary>
  [PersistentSingleton]
  public sealed class Async : Singleton<Async>, Internal.IAsyncHost
  {
    /// <summary>
    /// Это состояние асинхронного выполнения. 
    /// Используйте [Async.AsyncState.Seq] - чтобы получить последуюущий [IEnumerator]
    /// </summary>
    private class InternalExecutionState
    {
      private Internal.IAsyncHost m_host = null;
      private System.Delegate     m_init = null;
      private object              m_initParam = null;
      private Type                m_parameterType = null;
      private Type                m_resultType = null;
      private IEnumerator         m_sequence = null;
      private InternalExecutionState    m_parent = null;
      private bool                m_runIsCalled = false;
      private AutoResetEvent      m_syncWait = null;

      private bool  m_isDone = false;
      private object m_lastResult = null;

      public string Name = string.Empty;

      public InternalExecutionState(Internal.IAsyncHost host, Delegate init, Type parameterType, Type resultType)
      {
        m_host = host;
        m_init = init;
        m_parameterType = parameterType;
        m_resultType = resultType;
      }

      /// <summary>
      /// Creates the enumerator lazily on first access by invoking the init delegate with the
      /// stored parameter. After completion it returns null, which ExecuteState treats as Finish.
      /// </summary>
      public IEnumerator Seq
      {
        get
        {
          if (GetIsDone())
          {
            return null;
          }

          if (m_sequence == null)
          {
            m_sequence = (IEnumerator)m_init.DynamicInvoke(m_initParam);
          }

          return m_sequence;
        }
      }

      public InternalExecutionState Parent
      {
        get { return m_parent; }
      }

      /// <summary>
      /// An execution can be awaited by only one parent, because finishing resumes a single Parent;
      /// a second waiter throws.
      /// </summary>
      public void SetParent(InternalExecutionState parent)
      {
        if (m_parent != null)
        {
          throw new InvalidOperationException("Async parent already set !");
        }

        m_parent = parent;
      }

      /// <summary>
      /// Allowed once per state. A parameter of the wrong type does not throw here; CheckParam
      /// stores it as the result.
      /// </summary>
      public void Run(object param)
      {
        if (m_runIsCalled)
        {
          throw new InvalidOperationException(Logs.Fmt("Run called more than once. Async: ({0})", Name));
        }
        m_runIsCalled = true;
        CheckParam(param);
        m_initParam = param;
        m_host.Push(this);
      }

      public void Wait()
      {
        // Blocking the processing thread would stop the very loop that has to finish this
        // execution, so such a call throws.
        if (Thread.CurrentThread.Equals(this.m_host.ProcessThread))
        {
          throw new System.InvalidOperationException("Can't using Wait within async execution thread. Use Async.Run instead");
        }

        if (GetIsDone())
        {
          return;
        }

        // Done is checked again under the same lock that SetIsDone takes, so completion cannot
        // slip in between the check and registering the event and leave WaitOne blocked forever.
        lock (this)
        {
          if (m_isDone)
          {
            return;
          }
          m_syncWait = m_host.GetSyncEvent();
        }

        m_syncWait.WaitOne();

        // The event goes back to the host pool for reuse once the wait ends.
        m_host.ReleaseSyncEvent(m_syncWait);
      }

      private void CheckParam(object param)
      {
        try
        {
          if (param != null && (!m_parameterType.IsAssignableFrom(param.GetType())))
          {
            throw new InvalidCastException(Logs.Fmt("Parameter: ({0}), but expected: ({1})", param.GetType(), m_parameterType));
          }
        }
        catch( Exception e)
        {
          SetIsDone();
          SetLastResult(e);
        }
      }

      public bool GetIsDone()
      {
        bool isDone = false;
        lock (this)
        {
          isDone = m_isDone;
        }
        return isDone;
      }

      public void SetIsDone()
      {
        lock (this)
        {
          m_isDone = true;
          if (m_syncWait != null)
            m_syncWait.Set();
        }
      }

      public  void SetLastResult(object lastResult)
      {
        m_lastResult = lastResult;
      }

      /// <summary>
      /// A null result is returned as is. A stored exception is rethrown wrapped in a new
      /// Exception, and a value that is not assignable to the result type throws
      /// InvalidOperationException.
      /// </summary>
      public object GetResult()
      {
        if (!GetIsDone())
        {
          throw new InvalidOperationException("Execution isn't finished !");
        }

        if (m_lastResult != null)
        {
          if (m_lastResult is Exception)
          {
            throw new Exception("Async exception", (Exception)m_lastResult);
          }
          else if (!m_resultType.IsAssignableFrom(m_lastResult.GetType()))
          {
            throw new InvalidOperationException(Logs.Fmt("Async operation return: ({0}), but expected: ({1})", m_lastResult.GetType(), m_resultType));
          }
        }

        return m_lastResult;
      }
    }


    private class AsyncOpBase<P,R> : IInternalStateHolder, IAsyncOpBase<R>
    {
      protected InternalExecutionState m_state = null;

      public AsyncOpBase( Async host, Func<P, IEnumerator> init)
      {
        m_state = new InternalExecutionState(host, init, typeof(P), typeof(R));
      }

      InternalExecutionState IInternalStateHolder.GetInternalState()
      {
        return m_state;
      }

      public string Name
      {
        get { return m_state.Name; }
        set { m_state.Name = value; }
      }

      public R Result
      {
        get { return (R)m_state.GetResult(); }
      }

      public bool IsDone
      {
        get { return m_state.GetIsDone(); }
      }

      public void Wait()
      {
        m_state.Wait();
      }

    }


    private class AsyncOp<P, R> : AsyncOpBase<P,R>, IAsyncOp<P, R>
    {
      public AsyncOp(Async host, Func<P, IEnumerator> init) : base(host, init) { }

      public void Run(P param)
      {
        m_state.Run(param);
      }
    }

    /// <summary>
    /// Variant without a parameter: it uses VoidType as the parameter type and always runs with
    /// VoidType.Value.
    /// </summary>
    private class AsyncOp<R> : AsyncOpBase<VoidType, R>, IAsyncOp<R>
    {
      public AsyncOp(Async host, Func<IEnumerator> init) : base(host, (_) => init()) { }

      public void Run()
      {
        m_state.Run(VoidType.Value);
      }
    }


    /// <summary>
    /// Внутренний элемент корутины указывающий на отмену корутины. Не подлежит использованию в приложении
    /// </summary>
    private class CancelOperation
    {
      private string m_message;
      public CancelOperation(string message)
      {
        m_message = message;
      }
      public string Message
      {
        get { return m_message; }
      }
    }

    /// <summary>
    /// Внутренний элемент корутины указывающий на обращения на ожидание выполения корутины. Не подлежит использованию в приложении
    /// </summary>
    private class WaitOperation
    {
      private InternalExecutionState   m_state;

      public WaitOperation( InternalExecutionState state)
      {
        m_state = state;
      }

      public InternalExecutionState State
      {
        get { return m_state; }
      }
    }

    private enum ExecuteResult
    {
      Finish,
      Suspend,
      Continue,
    }


    private interface IInternalStateHolder
    {
      InternalExecutionState GetInternalState();
    }

    private System.Threading.Thread        m_thread;
    private List<InternalExecutionState>  m_activeExecutions = new List<InternalExecutionState>();
    private List<InternalExecutionState>  m_newExecutions = new List<InternalExecutionState>();
    /// <summary>
    /// Pool of AutoResetEvents shared by the Wait calls of all executions; it is locked because
    /// callers on any thread take and return events.
    /// </summary>
    private Stack<AutoResetEvent>          m_syncEvents = new Stack<AutoResetEvent>();

    private bool                          m_isActive = true;
    /// <summary>
    /// Signalled by Push and Close to wake the loop when it is idle with no active executions.
    /// </summary>
    private EventWaitHandle               m_threadSync = new System.Threading.AutoResetEvent(false);

    AutoResetEvent Internal.IAsyncHost.GetSyncEvent()
    {
      AutoResetEvent ev = null;
      lock (m_syncEvents)
      {
        ev = m_syncEvents.Count == 0 ? new AutoResetEvent(false) : m_syncEvents.Pop();
      }

      return ev;
    }

    void Internal.IAsyncHost.ReleaseSyncEvent(AutoResetEvent ev)
    {
      if (ev != null)
      {
        lock (m_syncEvents)
        {
          m_syncEvents.Push(ev);
        }
      }
    }

    Thread Internal.IAsyncHost.ProcessThread
    {
      get { return m_thread; }
    }

    /// <summary>
    /// The state is queued before the signal so that the woken loop finds it when it merges new
    /// executions.
    /// </summary>
    void Internal.IAsyncHost.Push(object execution)
    {
      var state = (InternalExecutionState)execution;
      ResumeExecution(state);
      m_threadSync.Set();
    }


    /// <summary>
    /// Yielding null, which is what Continue returns, keeps the sequence active for the next pass
    /// without changing its result.
    /// </summary>
    public static object Continue { get { return null; } }

    public static object Cancel(string msg)
    {
      
      return new CancelOperation(msg);
    }

    /// <summary>
    /// Works only for ops built by Create, because it casts to the private IInternalStateHolder to
    /// reach their state.
    /// </summary>
    public static object Wait<R>(IAsyncOpBase<R> state)
    {
      var asyncState = (state as IInternalStateHolder);
      return new WaitOperation( asyncState.GetInternalState()) ;
    }

    /// <summary>
    /// Queues a state for the loop to pick up and rejects a finished one. A state already queued is
    /// not added twice, only logged.
    /// </summary>
    private void ResumeExecution(InternalExecutionState execution)
    {
      if (execution.GetIsDone()) { throw new System.InvalidOperationException(Logs.Fmt("Execution ({0}) is finished and can not be restored ", execution.Name)); }

      lock (m_newExecutions)
      {
        if (!m_newExecutions.Contains(execution))
        {
          m_newExecutions.Add(execution);
        }
        else
        {
          Debug.LogWarning(Logs.Fmt("ResumeExecution: Asyn operation ({0}) running more than once", execution.Name));
        }
      }
    }


    /// <summary>
    /// Advances the sequence one step. A WaitOperation on a state that is already done returns
    /// Continue, so the parent goes straight on. Otherwise the parent is recorded and the method
    /// returns Suspend, and the parent is resumed when that state finishes.
    /// </summary>
    private ExecuteResult ExecuteState(InternalExecutionState currentState)
    {
      var seq = currentState.Seq;
      if ((seq == null) || (!seq.MoveNext()))
      {
        return ExecuteResult.Finish;
      }

      object current = seq.Current;
      var result = ExecuteResult.Continue;
      if (current != null)
      {
        if (current is CancelOperation)
        {
          throw new OperationCancelledException((current as CancelOperation).Message);
        }
        else if (current is WaitOperation)
        {
          var wait = current as WaitOperation;
          var state = wait.State;
          if (!state.GetIsDone())
          {
            state.SetParent(currentState);
            result = ExecuteResult.Suspend;
          }
        }
        else if (current is InternalExecutionState)
        {
          throw new System.InvalidOperationException("Async execution yield an AsyncState, but this is illegal ! Use Async.Run instead !");
        }
        else
        {
          currentState.SetLastResult(current);
        }
      }

      return result;      
    }

    /// <summary>
    /// Only this thread touches m_activeExecutions, so it is not locked. RemoveAll keeps only
    /// states that returned Continue, while finished and suspended states leave the list; a
    /// suspended state comes back through m_newExecutions. An exception from a step becomes that
    /// state's result. New executions already active are dropped with a warning before merging.
    /// With nothing active, the thread blocks until signalled.
    /// </summary>
    private void ProcessExecution()
    {
      while (m_isActive)
      {
        m_activeExecutions.RemoveAll(state =>
        {
          // After Close clears m_isActive, the remaining states are removed without being stepped
          // or marked done.
          if (!m_isActive)
            return true;

          var result = ExecuteResult.Finish;
          try
          {
            result = ExecuteState(state);
          }
          catch (Exception e)
          {
            result = ExecuteResult.Finish;
            state.SetLastResult(e);
          }

          if (result == ExecuteResult.Finish)
          {
            state.SetIsDone();
            if (state.Parent != null)
            {
              ResumeExecution(state.Parent);
            }
          }

          return result != ExecuteResult.Continue;
        });

        if (m_isActive)
        {
          lock (m_newExecutions)
          {
            if (m_newExecutions.Count > 0)
            {
              m_newExecutions.RemoveAll(e =>
              {
                var contains = m_activeExecutions.Contains(e);
                if (contains)
                  Debug.LogWarning(Logs.Fmt("Async execution ({0}) running more than once", e.Name));

                return contains;
              });
              m_activeExecutions.AddRange(m_newExecutions);
              m_newExecutions.Clear();
            }
          }

          if (m_activeExecutions.Count == 0)
          {
            m_threadSync.WaitOne();
          }
        }
      }
    }

    protected override void OnAwake()
    {
      m_thread = new System.Threading.Thread( ProcessExecution );
      m_thread.Start();
    }

    void OnDestroy()
    {
      Close();
    }

    public IAsyncOp<R> Create<R>( Func<IEnumerator> execution)
    {
      return new AsyncOp<R>(this, execution);
    }

    public IAsyncOp<P,R> Create<P, R>(Func<P, IEnumerator> execution)
    {
      return new AsyncOp<P, R>(this, execution);
    }

    /// <summary>
    /// Joining blocks the caller until the loop notices m_isActive is false and exits.
    /// </summary>
    private void Close()
    {
      if (m_isActive)
      {
        m_isActive = false;
        m_threadSync.Set();
        m_thread.Join();
      }
    }

  }

  public static class AsyncExtensions
  {
    /// <summary>
    /// A single-yield sequence, so the function's return value becomes the op's result, or its
    /// exception does if it throws.
    /// </summary>
    private static System.Collections.IEnumerator AnonymusSequence<R>(Func<R> f)
    {
      yield return f();
    }

    private static Func<IEnumerator> AnonymusSequenceFactory<R>(Func<R> f)
    {
      return () => AnonymusSequence(f);
    }

    private static Func<P, IEnumerator> AnonymusSequenceFactory<P, R>(Func<P, R> f)
    {
      return param =>
        AnonymusSequence(() => f(param));
    }


    public static IAsyncOp<R> CreateFunc<R>(this Async async, Func<R> f)
    {
      return async.Create<R>(AnonymusSequenceFactory(f));
    }


    public static IAsyncOp<P, R> CreateFunc<P, R>(this Async async, Func<P, R> f)
    {
      return async.Create<P,R>(AnonymusSequenceFactory(f));
    }

    /// <summary>
    /// Returns a Unity coroutine on the given MonoBehaviour that passes the op's IsDone as the
    /// predicate to WaitPredicate.
    /// </summary>
    public static Coroutine Wait<R>(this IAsyncOpBase<R> asyncOp, MonoBehaviour host)
    {
      return host.WaitPredicate(() => asyncOp.IsDone, null);
    }

    /// <summary>
    /// Creates and starts the op in one call, returning the base interface so the caller cannot
    /// call Run a second time.
    /// </summary>
    public static IAsyncOpBase<R> Run<R>(this Async async, Func<IEnumerator> f)
    {
      var sync = async.Create<R>(f);
      sync.Run();
      return sync;
    }

    public static IAsyncOpBase<R> RunFunc<R>(this Async async, Func<R> f)
    {
      var sync = async.CreateFunc<R>(f);
      sync.Run();
      return sync;
    }

    /// <summary>
    /// Если результат асинх. операции не важен  - нужно выполнить этот запрос 
    /// </summary>
    /// <returns></returns>
    public static void VoidResult(this IAsyncOpBase<VoidType> asyncOp)
    {
      // Reading Result throws if the op is unfinished or ended with an exception, so errors are
      // not silently lost.
      VoidType ignore = asyncOp.Result;
    }
  }

  public class OperationCancelledException : Exception
  {
    public OperationCancelledException(string message) : base(message)
    {
    }
  }

}
