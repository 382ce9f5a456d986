/*
 * Tracks a processed-of-total progress count through events and mirrors every change to
 * ServiceText.SetDefaultProgress. InitializeProgress sets the total. ProgressAdd, ProgressRemove
 * and ProgressTotalAdd adjust the counts, ProgressReset overwrites either value, and
 * GetProgressInfo returns a snapshot. A total of -1 marks progress as uninitialized. ProgressDone
 * is raised only when an add brings processed exactly to the total.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(AutoSubscriber))]
public class ProgressTextHelper: MonoBehaviour
{
    [GEvents.EventDescription(HandlerRequirement=GEvents.HandlerRequirementType.Required)]
    public class InitializeProgress: GEvents.ActionEvent<InitializeProgress>
    {
        public int Total;

        public static void Call(int total)
        {
            GEvents.ActionEvent<InitializeProgress>.Call(new InitializeProgress(){Total = total});
        }
    }

    [GEvents.EventDescription(HandlerRequirement=GEvents.HandlerRequirementType.Required)]
    public class ProgressAdd: GEvents.ActionEvent<ProgressAdd>
    {
        public int Count = 1;

        public static void Call(int count)
        {
            GEvents.ActionEvent<ProgressAdd>.Call(new ProgressAdd(){Count = count});
        }
    }

    [GEvents.EventDescription(HandlerRequirement=GEvents.HandlerRequirementType.Required)]
    public class ProgressRemove: GEvents.ActionEvent<ProgressRemove>
    {
        public int Count = 1;

        public static void Call(int count)
        {
            GEvents.ActionEvent<ProgressRemove>.Call(new ProgressRemove(){Count = count});
        }
    }

    [GEvents.EventDescription(HandlerRequirement=GEvents.HandlerRequirementType.Required)]
    public class ProgressTotalAdd: GEvents.ActionEvent<ProgressTotalAdd>
    {
        public int Count = 1;

        public static void Call(int count)
        {
            GEvents.ActionEvent<ProgressTotalAdd>.Call(new ProgressTotalAdd(){Count = count});
        }
    }

    [GEvents.EventDescription(HandlerRequirement=GEvents.HandlerRequirementType.Required)]
    public class ProgressReset: GEvents.ActionEvent<ProgressReset>
    {
        /// <summary>
        /// A value of -1 in either field leaves that value unchanged. The default constructor
        /// therefore resets processed to 0 and keeps the total, while ProgressReset(total) keeps
        /// processed.
        /// </summary>
        public int Total = -1;
        public int Processed;

        public ProgressReset()
        {
        }

        public ProgressReset(int total, int processed)
        {
            this.Total = total;
            this.Processed = processed;
        }

        public ProgressReset(int total) : this(total, -1)
        {
        }
    }

    [GEvents.EventDescription(HandlerRequirement=GEvents.HandlerRequirementType.NotRequired)]
    public class ProgressDone: GEvents.ActionEvent<ProgressDone>
    {
    }

    private int m_processed = 0;
    /// <summary>
    /// -1 means no total has been set yet; until one is, add and remove are ignored and
    /// ProgressTotalAdd throws.
    /// </summary>
    private int m_total = -1;

    #region Event handlers

    [GEvents.EventHandler]
    private void HandleInitializeProgress(InitializeProgress ev)
    {
        m_total = ev.Total;
        // Processed is left untouched here, and only the total is passed on.
        GEvents.ActionEvent<ServiceText.SetDefaultProgress>.Call(new ServiceText.SetDefaultProgress{ Total = this.m_total });
    }

    [GEvents.EventHandler]
    private void HandleProgressAdd(ProgressAdd ev)
    {
        if (m_total < 0)
            return;

        m_processed += ev.Count;
        // For example, with total 3 and processed 2, adding 1 gives 3 and raises ProgressDone,
        // while adding 2 gives 4 and throws with processed already at 4.
        if (m_processed > m_total)
            throw new System.Exception(string.Format("Progress added [{0}], but new value is greater than total [{1}] !", ev.Count, m_total));

        GEvents.ActionEvent<ServiceText.SetDefaultProgress>.Call(new ServiceText.SetDefaultProgress { Total = this.m_total, Processed = this.m_processed });

        if (m_processed == m_total)
        {
            GEvents.ActionEvent<ProgressDone>.Call();
        }
    }

    [GEvents.EventHandler]
    private void HandleProgressRemove(ProgressRemove ev)
    {
        if (m_total < 0)
            return;

        m_processed -= ev.Count;
        // Removal clamps at zero and never raises ProgressDone.
        if (m_processed < 0)
            m_processed = 0;

        GEvents.ActionEvent<ServiceText.SetDefaultProgress>.Call(new ServiceText.SetDefaultProgress { Total = this.m_total, Processed = this.m_processed });
    }

    [GEvents.EventHandler]
    private void HandleProgressReset(ProgressReset ev)
    {
        // Negative fields are skipped, and reaching the total through a reset doesn't raise
        // ProgressDone.
        if (ev.Total >= 0)
            m_total = ev.Total;

        if (ev.Processed >= 0)
            m_processed = ev.Processed;

        GEvents.ActionEvent<ServiceText.SetDefaultProgress>.Call(new ServiceText.SetDefaultProgress { Total = this.m_total, Processed = this.m_processed });
    }

    [GEvents.EventHandler]
    private ProgressInfo HandleGetProgressInfo(GetProgressInfo ev)
    {
        // A fresh object is built on each call, so callers can't alter the tracked counts through
        // it.
        return new ProgressInfo { Total = this.m_total, Processed = this.m_processed };
    }

    [GEvents.EventHandler]
    private void HandleProgressTotalAdd(ProgressTotalAdd ev)
    {
        if (m_total < 0)
            throw new BrokenLogicException("Call ProgressTotalAdd, but total currenly isn't initialized");

        // Only the total changes. A positive count moves a finished progress back below
        // completion, with no event other than the display update.
        m_total += ev.Count;

        GEvents.ActionEvent<ServiceText.SetDefaultProgress>.Call(new ServiceText.SetDefaultProgress { Total = this.m_total, Processed = this.m_processed });
    }

    #endregion

    public class ProgressInfo
    {
        public int Total;
        public int Processed;
    }

    [GEvents.EventDescription(HandlerRequirement=GEvents.HandlerRequirementType.Required)]
    public class GetProgressInfo: GEvents.FuncEvent<GetProgressInfo, ProgressInfo>
    {
    }
}
