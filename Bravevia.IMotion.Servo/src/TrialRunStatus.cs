/*
 * Keeps one axis's state in private fields and exposes each through a property whose setter stores
 * the value and raises PropertyChanged with that property's name, but only when the value differs.
 * Repeating the current value is therefore silent, so a caller can push the same reading again and
 * again without flooding listeners. The setters are independent of one another: no limit, position
 * or flag is checked against another, so callers own those ranges.
 */
using System.ComponentModel;

namespace Bravevia.IMotion.Servo
{
    public class TrialRunStatus : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until something subscribes, which is why every setter uses the
        /// null-conditional invoke.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These ints start at zero, so the limits and position read 0 until the first report sets
        /// them.
        /// </summary>
        private int maxPulse;
        private int minPulse;
        private int curPulse;
        /// <summary>
        /// Any int is stored as given; this class gives the values no meaning.
        /// </summary>
        private int direction;
        /// <summary>
        /// Starting true means the first report of no alarm raises a change, while a first report
        /// of true raises nothing.
        /// </summary>
        private bool hasAlarm = true;
        private bool isServoOn = false;
        private bool isRunning = false;
        private bool isPause = false;

        private byte _axis;
        public byte Axis
        {
            get => _axis;
            // The field is assigned before the event is raised, so a handler that reads Axis sees
            // the new value.
            set { if (_axis != value) { _axis = value; PropertyChanged?.Invoke(                                                                                                                                                                                               this, new PropertyChangedEventArgs(nameof(Axis))); } }
        }

        /// <summary>
        /// 是否有报警
        /// </summary>
        public bool HasAlarm
        {
            get => hasAlarm;
            set
            {
                // Without this check, every repeated status report would notify bound displays
                // even when nothing changed.
                if (hasAlarm != value)
                {
                    hasAlarm = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasAlarm)));
                }
            }
        }

        /// <summary>
        /// 是否伺服上线
        /// </summary>
        public bool IsServoOn
        {
            get => isServoOn;
            set
            {
                if (isServoOn != value)
                {
                    isServoOn = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsServoOn)));
                }
            }
        }

        /// <summary>
        /// 是否运行状态
        /// </summary>
        public bool IsRunning
        {
            get => isRunning;
            set
            {
                if (isRunning != value)
                {
                    isRunning = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRunning)));
                }
            }
        }

        /// <summary>
        /// 正限位
        /// </summary>
        public int MaxPulse
        {
            get => maxPulse;
            set
            {
                if (maxPulse != value)
                {
                    maxPulse = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MaxPulse)));
                }
            }
        }
        /// <summary>
        /// 负限位
        /// </summary>
        public int MinPulse
        {
            get => minPulse;
            set
            {
                if (minPulse != value)
                {
                    minPulse = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MinPulse)));
                }
            }
        }

        /// <summary>
        /// 当前位置
        /// </summary>
        public int CurPulse
        {
            get => curPulse;
            set
            {
                if (curPulse != value)
                {
                    // Each distinct pulse raises one event, so moving from 100 to 105 in one set
                    // gives one notification, not five.
                    curPulse = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurPulse)));
                }
            }
        }

        /// <summary>
        /// 暂停
        /// </summary>
        public bool IsPause
        {
            get => isPause;
            set
            {
                if (isPause != value)
                {
                    isPause = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPause)));
                }
            }
        }

        public int Direction
        {
            get => direction;
            set
            {
                if (direction != value)
                {
                    direction = value;
                    // A change in either direction, such as 1 to -1, raises exactly one
                    // notification.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Direction)));
                }
            }
        }
    }
}
