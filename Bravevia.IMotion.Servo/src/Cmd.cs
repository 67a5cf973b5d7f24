/*
 * Defines the commands queued for the servo controller, each holding a command code, axis, data,
 * execution mode, a result and a ManualResetEvent for waiting threads. Every command takes a
 * rising Id from a static counter, and CompareTo orders commands by mode priority, then Weight,
 * then Id. GUID builds a key from the command's content, and each subclass redefines which content
 * counts. LoopReadCommand tracks target and picked sample counts and switches its own mode to
 * Revoke once done or failed. ParametersCommand splits its parameter list into per-axis
 * sub-commands bounded by Capacity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 下位机命令
    /// </summary>
    public partial class Command : IComparable<Command>
    {
        /// <summary>
        /// Shared by all commands; each constructor pre-increments it, so Ids start at 1 and rise
        /// in creation order.
        /// </summary>
        public static ulong MaxID;

        /// <summary>
        /// 命令代码
        /// </summary>
        public virtual CmdCode CmdCode { get; set; }

        /// <summary>
        /// 轴号
        /// </summary>
        public virtual byte Axis { get; set; }

        /// <summary>
        /// 参数
        /// </summary>
        public virtual object Data { get; set; }

        /// <summary>
        /// 执行模式
        /// </summary>
        public virtual ExecuteMode ExecuteMode { get; set; }

        /// <summary>
        /// 同步锁
        /// </summary>
        public virtual ManualResetEvent SyncEvent { get; private set; }

        /// <summary>
        /// 执行状态
        /// </summary>
        public virtual bool Status { get; set; }

        /// <summary>
        /// 执行结果
        /// </summary>
        public virtual object Result { get; set; }

        /// <summary>
        /// 是否上行命令
        /// </summary>
        public virtual bool IsUp { get; set; }

        /// <summary>
        /// 附加数据
        /// </summary>
        public virtual object Tag { get; set; }

        /// <summary>
        /// 得分
        /// </summary>
        public int Score { get; set; }

        /// <summary>
        /// 权重
        /// </summary>
        public int Weight { get; set; }

        public ulong Id { get; }

        public virtual string GUID
        {
            get
            {
                // Example: Axis 1 and code 5 with no data join as "1|5", and that string's hash
                // becomes the key; Data adds its own hash as a third part.
                var tmp = new List<int> { Axis, (int)CmdCode };
                if (Data != null) tmp.Add(Data.GetHashCode());
                return string.Join("|", tmp).GetHashCode().ToString();
            }
        }

        public DateTime TimeStamp { get; }

        /// <summary>
        /// Numbers the command from the shared MaxID counter and stamps its creation time. A waiting
        /// loop command gains its Score on every pass of the queue, so each one takes its turn;
        /// heavier reads set a larger Score.
        /// </summary>
        public Command()
        {
            Id = ++MaxID;
            TimeStamp = DateTime.Now;
            Score = 10;
        }

        public Command(CmdCode cmdCode, ExecuteMode mode) : this()
        {
            CmdCode = cmdCode;
            ExecuteMode = mode;
        }

        /// <summary>
        /// 如果优先级相同，则以权重大的优先执行，如果权重也相同，那么以命令开始执行的时间先后进行排序
        /// </summary>
        public int CompareTo(Command other)
        {
            // Operands are reversed so the higher rank sorts first: a Sync command (4) against a
            // Low one (1) gives 1.CompareTo(4), which is -1.
            if (other.ExecuteMode.Priority() != ExecuteMode.Priority()) return other.ExecuteMode.Priority().CompareTo(ExecuteMode.Priority());
            // Also reversed, so a larger Weight sorts earlier.
            if (other.Weight != Weight) return other.Weight.CompareTo(Weight);
            // Final tie-break is ascending Id, so the older command comes first.
            return Id.CompareTo(other.Id);
        }

        /// <summary>
        /// Sets Status, then wakes any thread waiting on SyncEvent and drops the event, so a second
        /// call signals nothing. A null status keeps the current Status.
        /// </summary>
        public void Finalize(bool? status = default)
        {
            Status = status ?? Status;
            SyncEvent?.Set();
            SyncEvent = null;
        }
    }

    /// <summary>
    /// 循环读命令。命令可能存在多次读取的情况，直到读取足够的样本数后才会出队列
    /// </summary>
    public class LoopReadCommand : Command
    {
        private int targetNum;
        private int pickNum;
        public int TargetNum
        {
            get => targetNum;
            set
            {
                targetNum = value;
                // Re-checked on every assignment; once finished, the mode becomes Revoke, and no
                // setter here restores the earlier mode.
                ExecuteMode = IsFinish ? ExecuteMode.Revoke : ExecuteMode;
            }
        }

        public int PickNum
        {
            get => pickNum;
            set
            {
                pickNum = value;
                ExecuteMode = IsFinish ? ExecuteMode.Revoke : ExecuteMode;
            }
        }

        /// <summary>
        /// Clamped at zero: target 5 with 2 picked gives 3, and with 7 picked gives 0.
        /// </summary>
        public int WaitNum => Math.Max(0, TargetNum - PickNum);

        public override bool Status
        {
            get => base.Status;
            set
            {
                base.Status = value;
                // A false status revokes the command; true keeps the current mode.
                ExecuteMode = !Status ? ExecuteMode.Revoke : ExecuteMode;
            }
        }

        /// <summary>
        /// Needs at least one pick, so target 0 with 0 picked is not finished, while target 3 with
        /// 3 picked is.
        /// </summary>
        public bool IsFinish => PickNum > 0 && PickNum >= TargetNum;

        public Queue<object> Results { get; } = new Queue<object>();

        public LoopReadCommand(CmdCode cmdCode, ExecuteMode mode) : base(cmdCode, mode)
        {
        }

        /// <summary>
        /// Keyed on the command code alone, so loop reads of one code share a key whatever their
        /// axis or data.
        /// </summary>
        public override string GUID => CmdCode.GetHashCode().ToString();
    }

    /// <summary>
    /// 操作多个参数的命令
    /// </summary>
    public class ParametersCommand : CantainerCommand
    {
        public int Capacity { get; set; }
        public new ParameterInfo[] Data
        {
            // Stores an empty array in place of null, so later reads and GetSubCommands always get
            // an array.
            get => (ParameterInfo[])(base.Data = base.Data ?? new ParameterInfo[0]);
            set => base.Data = value;
        }

        public ParametersCommand() { }

        public ParametersCommand(CmdCode cmdCode, int capacity, ExecuteMode mode) : base(cmdCode, mode)
        {
            Capacity = capacity;
        }

        public override List<Command> GetSubCommands()
        {
            // Groups parameters by axis and passes each group to Split with Capacity, building one
            // command per piece that copies code, mode, Score and Tag.
            return Data.GroupBy(p => p.Axis)
                .SelectMany(p => p.Split(Capacity).Select(q => new ParametersCommand(CmdCode, Capacity, ExecuteMode)
                {
                    Axis = p.Key,
                    Data = q.ToArray(),
                    Score = Score,
                    Tag = Tag
                })).ToList<Command>();
        }

        public override string GUID
        {
            get
            {
                var tmp = new List<int> { (int)CmdCode };
                // Adds axis, index and subindex for each parameter in order, so the same set in
                // another order gives a different hash.
                tmp.AddRange(Data.SelectMany(p => new[] { p.Axis, p.Index, p.SubIndex }));
                return Util.GetMD5(tmp.ToArray());
            }
        }
    }

    public static class ExecuteModeHelper
    {
        public static int Priority(this ExecuteMode mode)
        {
            // Checked from highest rank down, so a mode with several flags takes the highest; a
            // mode with none of these flags gets -1 and sorts after all others.
            if (mode.HasFlag(ExecuteMode.Sync)) return 4;
            if (mode.HasFlag(ExecuteMode.High)) return 3;
            if (mode.HasFlag(ExecuteMode.Medium)) return 2;
            if (mode.HasFlag(ExecuteMode.Low) || mode.HasFlag(ExecuteMode.Loop)) return 1;
            return -1;
        }
    }
}
