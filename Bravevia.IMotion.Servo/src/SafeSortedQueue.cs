/*
 * Holds Command objects until they are dequeued, and commands dropped along the way are finalized
 * with false. SafeSortedDownQueue keeps three lists behind a one-slot semaphore. Sync commands go
 * out first; then the sorted async head and the loop head compete by Weight, and a served loop
 * command is put back so it repeats. SafeSortedUpQueue is a first-in-first-out list under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>提供安全排序队列的容器基类</summary>
    public abstract class SafeSortedQueue
    {
        /// <summary>进队操作</summary>
        public abstract void Enqueue(Command command);
        /// <summary>尝试出队</summary>
        public abstract bool TryDequeue(out Command command);
        /// <summary>清除命令</summary>
        public abstract void Clear();
        /// <summary>队列可用性</summary>
        public bool Enabled { get; set; }

        #region 受保护的方法
        /// <summary>
        /// Every dropped command is finalized with false before the list is emptied.
        /// </summary>
        protected void Clear(List<Command> list)
        {
            list.ForEach(p => p.Finalize(false));
            list.Clear();
        }

        /// <summary>
        /// Matches on both command code and GUID; the overload with priority also requires the
        /// queued command's ExecuteModeHelper.Priority to be at most the given value.
        /// </summary>
        protected int Remove(List<Command> list, CmdCode code, string guid)
            => Remove(list, p => p.CmdCode == code && p.GUID == guid);

        protected int Remove(List<Command> list, CmdCode code, string guid, int priority)
            => Remove(list, p => p.CmdCode == code && p.GUID == guid && ExecuteModeHelper.Priority(p.ExecuteMode) <= priority);

        /// <summary>
        /// Copies the matches with ToList first so the list is not changed while it is being
        /// enumerated. Each match is finalized with false, and the number removed is returned.
        /// </summary>
        protected int Remove(List<Command> list, Func<Command, bool> predicate)
        {
            var commands = list.Where(predicate).ToList();
            foreach (var command in commands)
            {
                command.Finalize(false);
                list.Remove(command);
            }
            return commands.Count;
        }
        #endregion 受保护的方法
    }

    public class SafeSortedDownQueue : SafeSortedQueue, IDisposable
    {
        /// <summary>
        /// Initial and maximum count 1, so it acts as a mutex over the three lists, and every path
        /// that waits on it must release it exactly once.
        /// </summary>
        private readonly Semaphore semaphore = new Semaphore(1, 1);
        private readonly List<Command> syncCommands = new List<Command>();
        private readonly List<Command> asyncCommands = new List<Command>();
        private readonly List<Command> loopCommands = new List<Command>();

        #region 抽象成员重载
        /// <summary>
        /// The ExecuteMode flags are checked in a fixed order, Revoke, Sync, Loop, then High,
        /// Medium or Low, so a command carrying several flags takes the first matching branch. A
        /// command with none of them is neither queued nor finalized.
        /// </summary>
        public override void Enqueue(Command command)
        {
            try
            {
                // A disabled queue finalizes the command with false at once; Enabled starts false,
                // so nothing is queued until it is set.
                if (!Enabled)
                {
                    command.Finalize(false);
                    return;
                }

                semaphore.WaitOne();
                var subcommands = (command as CantainerCommand)?.GetSubCommands();
                // A revoke is never queued. It removes every command with its code and GUID, and
                // those of its sub-commands, from all three lists, and is then itself finalized
                // with true.
                if (command.ExecuteMode.HasFlag(ExecuteMode.Revoke))
                {
                    Remove(syncCommands, command.CmdCode, command.GUID);
                    Remove(asyncCommands, command.CmdCode, command.GUID);
                    Remove(loopCommands, command.CmdCode, command.GUID);

                    subcommands?.ForEach(p => Remove(syncCommands, p.CmdCode, p.GUID));
                    subcommands?.ForEach(p => Remove(asyncCommands, p.CmdCode, p.GUID));
                    subcommands?.ForEach(p => Remove(loopCommands, p.CmdCode, p.GUID));
                    command.Finalize(true);
                    semaphore.Release();
                }
                else if (command.ExecuteMode.HasFlag(ExecuteMode.Sync))
                {
                    // A sync command supersedes matching async commands but is queued whole, not
                    // as its sub-commands.
                    Remove(asyncCommands, command.CmdCode, command.GUID);
                    subcommands?.ForEach(p => Remove(asyncCommands, p.CmdCode, p.GUID));
                    syncCommands.Add(command);
                    semaphore.Release();
                }
                else if (command.ExecuteMode.HasFlag(ExecuteMode.Loop))
                {
                    // Keeps at most one loop command per code and GUID, the newest.
                    Remove(loopCommands, command.CmdCode, command.GUID);
                    loopCommands.Add(command);
                    semaphore.Release();
                }
                else if (command.ExecuteMode.HasFlag(ExecuteMode.High) ||
                    command.ExecuteMode.HasFlag(ExecuteMode.Medium) ||
                    command.ExecuteMode.HasFlag(ExecuteMode.Low))
                {
                    var priority = ExecuteModeHelper.Priority(command.ExecuteMode);
                    // Only queued commands whose priority value does not exceed the new one are
                    // replaced.
                    Remove(asyncCommands, command.CmdCode, command.GUID, priority);
                    subcommands?.ForEach(p => Remove(asyncCommands, p.CmdCode, p.GUID, priority));
                    // A container is queued as its sub-commands rather than itself, and the list
                    // is then re-sorted by Command's own ordering.
                    asyncCommands.AddRange(subcommands ?? new List<Command> { command });
                    asyncCommands.Sort();
                    semaphore.Release();
                }
                else { semaphore.Release(); }
            }
            catch (SemaphoreFullException ex)
            {
                // Raised when Release finds the count already at 1, so it is only logged; any
                // other exception releases the semaphore before logging.
                LogHelper.Error("EnqueueCommand", ex.GetBaseMessage());
            }
            catch (Exception ex)
            {
                semaphore.Release();
                LogHelper.Error("EnqueueCommand", ex.GetBaseMessage());
            }
        }

        public override bool TryDequeue(out Command command)
        {
            command = null;
            try
            {
                semaphore.WaitOne();
                // 如果同步命令队列中有命令
                if (syncCommands.Count > 0)
                {
                    command = syncCommands[0];
                    syncCommands.Remove(command);
                    semaphore.Release();
                    return true;
                }
                // Loop commands whose mode carries the Revoke flag are dropped here without being
                // finalized.
                loopCommands.RemoveAll(p => p.ExecuteMode.HasFlag(ExecuteMode.Revoke));
                loopCommands.Sort();
                // An empty list counts as weight -1, so when both lists are empty nothing is
                // returned, and on equal weights the async head wins. Example: an async head of 50
                // against a loop head of 40 serves the async command, and each loop command gains
                // its Score.
                var asyncHeadWeight = asyncCommands.FirstOrDefault()?.Weight ?? -1;
                var loopHeadWeight = loopCommands.FirstOrDefault()?.Weight ?? -1;
                //1: 无命令则返回 false
                if (asyncHeadWeight < 0 && loopHeadWeight < 0)
                {
                    command = null;
                    semaphore.Release();
                    return false;
                }

                if (asyncHeadWeight >= loopHeadWeight)
                {
                    command = asyncCommands[0];
                    asyncCommands.RemoveAt(0);
                    loopCommands.ForEach(p => p.Weight += p.Score);
                    semaphore.Release();
                }
                else
                {
                    // The served loop command goes back at the end, so it repeats until revoked or
                    // cleared. Its weight drops by 100 when above 100 and is reset to its Score
                    // when Score is below 100. Weight 120 with Score 20 ends at 20; Weight 150
                    // with Score 150 ends at 50.
                    command = loopCommands[0];
                    loopCommands.Remove(command);
                    loopCommands.ForEach(p => p.Weight += p.Score);
                    if (command.Weight > 100) { command.Weight -= 100; }
                    if (command.Score < 100) { command.Weight = command.Score; }
                    loopCommands.Add(command);
                    semaphore.Release();
                }
                return true;
            }
            catch (SemaphoreFullException ex)
            {
                LogHelper.Error("TryDequeueCommand", ex.GetBaseMessage());
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.Error("TryDequeueCommand", ex.GetBaseMessage());
                semaphore.Release();
                return false;
            }
        }

        public override void Clear()
        {
            semaphore.WaitOne();
            Clear(syncCommands);
            Clear(asyncCommands);
            Clear(loopCommands);
            semaphore.Release();
        }
        #endregion 抽象成员重载

        #region 实现 IDisposable
        public void Dispose()
        {
            semaphore.Dispose();
        }
        #endregion 实现 IDisposable
    }

    /// <summary>为上位机发命令提供的容器</summary>
    public class SafeSortedUpQueue : SafeSortedQueue
    {
        private readonly List<Command> commands = new List<Command>();
        private readonly byte[] lockData = new byte[] { };

        #region 抽象成员重载
        public override void Enqueue(Command command)
        {
            lock (lockData)
            {
                if (Enabled)
                {
                    // A loop command can come back before its upload ran: it stays queued once
                    // (its Results hold every chunk) instead of being finalized as failed.
                    if (commands.Contains(command)) return;
                    // Replaces an earlier command with the same code and GUID whose priority value
                    // is at most this one's, then appends, so dequeue order follows arrival order.
                    Remove(commands, command.CmdCode, command.GUID, ExecuteModeHelper.Priority(command.ExecuteMode));
                    commands.Add(command);
                }
                else
                {
                    command.Finalize(false);
                }
            }
        }

        public override bool TryDequeue(out Command command)
        {
            lock (lockData)
            {
                if (commands.Count > 0)
                {
                    command = commands[0];
                    commands.RemoveAt(0);
                    return true;
                }
                else
                {
                    command = null;
                    return false;
                }
            }
        }

        public override void Clear()
        {
            lock (lockData)
            {
                commands.ForEach(p => p.Finalize(false));
                commands.Clear();
            }
        }
        #endregion 抽象成员重载
    }
}
