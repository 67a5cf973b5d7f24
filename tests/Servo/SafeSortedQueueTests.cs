/*
 * Checks the order in which the down queue releases commands: Sync first, then High, Medium and
 * Low, with ties in arrival order. Queuing the same code again replaces the waiting command and
 * fails the old one; Revoke removes a queued command; a Loop command that was passed over is
 * served after one other command; a disabled queue fails commands at once.
 */
using System.Collections.Generic;
using Bravevia.IMotion.Servo;
using Xunit;

namespace Bravevia.IMotion.Tests.Servo
{
    /// <summary>
    /// Order in which the queue hands commands to the drive.
    /// </summary>
    [Collection("Servo commands")]
    public class SafeSortedQueueTests
    {
        /// <summary>
        /// Stops at count or as soon as TryDequeue returns false, so asking for more than are
        /// queued simply returns what was there.
        /// </summary>
        private static List<string> Drain(SafeSortedQueue queue, int count)
        {
            var codes = new List<string>();
            for (var i = 0; i < count && queue.TryDequeue(out var command); i++)
            {
                codes.Add(command.CmdCode.ToString());
            }
            return codes;
        }

        [Fact]
        public void SyncCommandsGoFirstThenByPriorityThenInArrivalOrder()
        {
            var queue = new SafeSortedDownQueue { Enabled = true };
            queue.Enqueue(new Command(CmdCode.ReadAlarms, ExecuteMode.Low));
            queue.Enqueue(new Command(CmdCode.ReadWarnings, ExecuteMode.Medium));
            queue.Enqueue(new Command(CmdCode.ClearAlarms, ExecuteMode.High));
            queue.Enqueue(new Command(CmdCode.ReadHistoryAlarms, ExecuteMode.Medium));
            queue.Enqueue(new Command(CmdCode.ReadDriverVersion, ExecuteMode.Sync));

            // Six are asked for but five are queued; the two Medium commands keep their arrival
            // order.
            Assert.Equal(new[] { nameof(CmdCode.ReadDriverVersion), nameof(CmdCode.ClearAlarms), nameof(CmdCode.ReadWarnings), nameof(CmdCode.ReadHistoryAlarms), nameof(CmdCode.ReadAlarms) }, Drain(queue, 6));
        }

        [Fact]
        public void RepeatedCommandReplacesTheQueuedOneAndRevokeRemovesIt()
        {
            var queue = new SafeSortedDownQueue { Enabled = true };
            var first = new Command(CmdCode.ReadAlarms, ExecuteMode.Low) { Status = true };
            queue.Enqueue(first);
            // The same code at Sync replaces the queued Low command, whose Status is set to false.
            queue.Enqueue(new Command(CmdCode.ReadAlarms, ExecuteMode.Sync));
            queue.Enqueue(new Command(CmdCode.ReadWarnings, ExecuteMode.Low));
            // Revoke removes the queued ReadWarnings and is not queued itself.
            queue.Enqueue(new Command(CmdCode.ReadWarnings, ExecuteMode.Revoke));

            Assert.False(first.Status);
            Assert.Equal(new[] { nameof(CmdCode.ReadAlarms) }, Drain(queue, 3));
        }

        [Fact]
        public void PassedOverLoopCommandGetsItsTurn()
        {
            var queue = new SafeSortedDownQueue { Enabled = true };
            queue.Enqueue(new Command(CmdCode.ReadWaveData, ExecuteMode.Loop) { Score = 40 });
            queue.Enqueue(new Command(CmdCode.ReadAlarms, ExecuteMode.Low));
            queue.Enqueue(new Command(CmdCode.ReadWarnings, ExecuteMode.Low));

            // After one Low command is served, the Loop command comes before the second Low
            // command, which is still waiting.
            Assert.Equal(new[] { nameof(CmdCode.ReadAlarms), nameof(CmdCode.ReadWaveData) }, Drain(queue, 2));
        }

        [Fact]
        public void DisabledQueueFailsCommandsAtOnce()
        {
            // Enabled is left false.
            var queue = new SafeSortedDownQueue();
            var command = new Command(CmdCode.ReadAlarms, ExecuteMode.Sync) { Status = true };

            queue.Enqueue(command);

            // The command fails as soon as it is queued, and nothing can be taken out.
            Assert.False(command.Status);
            Assert.Empty(Drain(queue, 1));
        }
    }
}
