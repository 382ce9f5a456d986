/*
 * Contracts for named operations, run with no parameter or with one, that report completion, can
 * be waited on and give a result, and for an internal host that lends AutoResetEvents and accepts
 * pushed executions.
 */
using System.Threading;

namespace Tornevio.Threading
{
    public interface IAsyncOpBase<R>
    {
        R Result { get; }
        bool IsDone { get; }
        void Wait();
        string Name { get; }
    }

    public interface IAsyncOp<R> : IAsyncOpBase<R>
    {
        void Run();
    }

    public interface IAsyncOp<P, R> : IAsyncOpBase<R>
    {
        void Run(P param);
    }

    namespace Internal
    {
        public interface IAsyncHost
        {
            AutoResetEvent GetSyncEvent();
            void ReleaseSyncEvent(AutoResetEvent ev);
            Thread ProcessThread { get; }
            void Push(object execution);
        }
    }
}
