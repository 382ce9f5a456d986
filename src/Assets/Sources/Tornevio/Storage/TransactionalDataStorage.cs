/*
 * Keeps a single open-transaction flag, guarded by a lock on the instance, around begin, rollback
 * and commit steps that subclasses supply. Begin sets the flag before delegating, while Rollback
 * and Commit only check it. Each subclass's rollback and commit must therefore call
 * TransactionIsFinished to clear the flag, or no new transaction can begin.
 */
using System;

namespace Tornevio.Storage
{
    public abstract class TransactionalDataStorage : DataStorage , ITransactionalDataStorage
    {
        private bool m_transactionIsStarted = false;

        void ITransactionalDataStorage.BeginTransaction()
        {
            lock (this)
            {
                if (m_transactionIsStarted)
                {
                    throw new InvalidOperationException("Transaction already started, call for Rollback / Commit first");
                }
                m_transactionIsStarted = true;
            }
            BeginTransactionInternal();
        }

        void ITransactionalDataStorage.Rollback()
        {
            lock (this)
            {
                if (!m_transactionIsStarted)
                {
                    throw new InvalidOperationException("Transaction isn't started yet.");
                }
            }
            RollbackInternal();
        }

        void ITransactionalDataStorage.Commit()
        {
            lock (this)
            {
                if (!m_transactionIsStarted)
                {
                    throw new InvalidOperationException("Transaction isn't started yet.");
                }
            }
            CommitInternal();
        }

        /// <summary>
        /// Throws when no transaction is open, so a subclass must call it once for each finished
        /// transaction.
        /// </summary>
        protected void TransactionIsFinished()
        {
            lock (this)
            {
                if (!m_transactionIsStarted)
                {
                    throw new InvalidOperationException("Transaction isn't started yet - nothing to finish !");
                }
                m_transactionIsStarted = false;
            }
        }

        protected abstract void BeginTransactionInternal();
        protected abstract void RollbackInternal();
        protected abstract void CommitInternal();

    }
}
