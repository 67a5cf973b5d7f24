/*
 * Collects CAN frames offered by device code into a bounded log of formatted rows. OfferReceive
 * and OfferTransmit wrap each frame in a CanTrafficRawSample and queue it under one lock. A
 * background thread started in the constructor drains that queue, sleeping 20 ms when it is empty,
 * turns each sample into a CanTrafficLogRow and appends it under a second lock, trimming the
 * oldest rows beyond Capacity. Frames are accepted only while at least one capture session opened
 * by BeginCaptureSession is still open, and GetSnapshot gives readers a copy of the rows.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Bravevia.IMotion.CAN.Common.Device
{
    /// <summary>
    /// CAN 收发帧记录器：设备线程提交已解析的原始帧，后台线程将其格式化为日志行，
    /// 仅保留最近 <see cref="Capacity"/> 行；仅在捕获会话进行中时接收帧。
    /// </summary>
    public sealed class CanTrafficRecorder : IDisposable
    {
        public const int DefaultCapacity = 1000;

        /// <summary>
        /// Upper bound on queued samples that are not yet formatted; when producers outrun the
        /// worker, the oldest samples are dropped first.
        /// </summary>
        private const int MaxPendingSamples = 8000;

        /// <summary>
        /// The worker reads this on every appended row, so a change takes effect with the next row;
        /// values below 1 are treated as 1.
        /// </summary>
        public int Capacity { get; set; } = DefaultCapacity;

        private readonly Thread _backgroundWorker;
        private volatile bool _backgroundWorkerQuit;
        private bool _disposed;

        public string AnalyzerSourceCaption
        {
            get => _analyzerSourceCaption ?? string.Empty;
            set => _analyzerSourceCaption = value ?? string.Empty;
        }

        /// <summary>
        /// Count of open capture sessions. Sessions nest, so frames keep being accepted until every
        /// Begin is matched by an End.
        /// </summary>
        private int _captureSessionCount;

        private volatile string _analyzerSourceCaption = string.Empty;

        public void BeginCaptureSession()
        {
            if (_disposed)
                return;
            Interlocked.Increment(ref _captureSessionCount);
        }

        public void EndCaptureSession()
        {
            // Unbalanced End calls would push the count below zero, so it is reset to 0 and a
            // later Begin reopens capture. Once the count reaches 0, queued samples that are not
            // yet formatted are discarded, while rows already formatted stay.
            int n = Interlocked.Decrement(ref _captureSessionCount);
            if (n < 0)
                Interlocked.Exchange(ref _captureSessionCount, 0);
            if (n > 0)
                return;

            lock (_pendingLock)
            {
                _pending.Clear();
            }
        }

        private readonly object _pendingLock = new object();
        private readonly Queue<CanTrafficRawSample> _pending = new Queue<CanTrafficRawSample>();

        private readonly object _rowsLock = new object();
        private readonly List<CanTrafficLogRow> _rows = new List<CanTrafficLogRow>();

        public CanTrafficRecorder()
        {
            _backgroundWorker = new Thread(BackgroundWorkerLoop)
            {
                IsBackground = true,
                Name = "CAN-TrafficRecorder"
            };
            _backgroundWorker.Start();
        }

        public void OfferReceive(uint canId, byte dlc, uint deviceTimestampUs, byte[] data64,
            int dataByteCount, byte canFdFlags = 0, string analyzerSource = null)
        {
            var raw = new CanTrafficRawSample(
                isReceive: true,
                canId: canId,
                dlc: dlc,
                deviceTimestampUs: deviceTimestampUs,
                data64: data64,
                dataByteCount: dataByteCount,
                canFdFlags: canFdFlags,
                analyzerSource: analyzerSource);
            Enqueue(raw);
        }

        public void OfferTransmit(uint canId, byte dlc, byte[] data64, byte canFdFlags = 0, string analyzerSource = null)
        {
            // Transmit samples take their byte count from the DLC and carry a device timestamp of
            // 0.
            int n = HHSCANFDAnalyzer.GetDataByteCountForDlc(dlc);
            var raw = new CanTrafficRawSample(
                isReceive: false,
                canId: canId,
                dlc: dlc,
                deviceTimestampUs: 0,
                data64: data64,
                dataByteCount: n,
                canFdFlags: canFdFlags,
                analyzerSource: analyzerSource);
            Enqueue(raw);
        }

        private void Enqueue(CanTrafficRawSample sample)
        {
            if (_disposed || _backgroundWorkerQuit)
                return;
            // CompareExchange with equal values acts as an atomic read of the session count.
            if (Interlocked.CompareExchange(ref _captureSessionCount, 0, 0) == 0)
                return;
            lock (_pendingLock)
            {
                _pending.Enqueue(sample);
                // Example: with 8000 samples queued, the 8001st pushes out the oldest one.
                while (_pending.Count > MaxPendingSamples)
                    _pending.Dequeue();
            }
        }

        private void BackgroundWorkerLoop()
        {
            while (!_backgroundWorkerQuit)
            {
                List<CanTrafficRawSample> batch = null;
                // The whole queue is moved into a local batch, so formatting runs outside
                // _pendingLock and producers are blocked only briefly.
                lock (_pendingLock)
                {
                    if (_pending.Count > 0)
                    {
                        batch = new List<CanTrafficRawSample>(_pending.Count);
                        while (_pending.Count > 0)
                            batch.Add(_pending.Dequeue());
                    }
                }

                if (batch == null || batch.Count == 0)
                {
                    Thread.Sleep(20);
                    continue;
                }

                foreach (var raw in batch)
                    AppendFormattedRow(raw);
            }
        }

        private void AppendFormattedRow(CanTrafficRawSample s)
        {
            string src = s.AnalyzerSource;
            var row = CanTrafficLogRow.FromSample(s, src);

            // Example: with Capacity 1000 and 1001 rows, overflow is 1 and the oldest row at index
            // 0 is removed.
            int cap = Math.Max(1, Capacity);
            lock (_rowsLock)
            {
                _rows.Add(row);
                int overflow = _rows.Count - cap;
                if (overflow > 0)
                    _rows.RemoveRange(0, overflow);
            }
        }

        /// <summary>返回已格式化日志行的副本。</summary>
        public CanTrafficLogRow[] GetSnapshot()
        {
            lock (_rowsLock)
            {
                // The copy lets callers iterate over the rows while the worker keeps appending.
                return _rows.ToArray();
            }
        }

        public void Clear()
        {
            // Empties both the unformatted samples and the formatted rows, each under its own
            // lock; the capture session count is left as it is.
            lock (_pendingLock)
            {
                _pending.Clear();
            }
            lock (_rowsLock)
            {
                _rows.Clear();
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            // The quit flag and the zeroed session count make Enqueue reject new samples and end
            // the worker loop after its current pass. Join waits at most two seconds, and the
            // worker is a background thread, so it does not keep the process alive.
            _backgroundWorkerQuit = true;
            Interlocked.Exchange(ref _captureSessionCount, 0);
            lock (_pendingLock)
            {
                _pending.Clear();
            }
            try
            {
                if (_backgroundWorker != null && _backgroundWorker.IsAlive)
                    _backgroundWorker.Join(TimeSpan.FromSeconds(2));
            }
            catch (ThreadStateException)
            {
            }
        }
    }

    /// <summary>一帧收发原始样本。</summary>
    public sealed class CanTrafficRawSample
    {
        /// <summary>
        /// Makes its own 64-byte copy of the payload, so later changes to the caller's buffer do
        /// not reach the log. DataByteCount is clamped to 0..64, so 70 becomes 64, and bytes beyond
        /// the source length stay zero.
        /// </summary>
        public CanTrafficRawSample(
            bool isReceive,
            uint canId,
            byte dlc,
            uint deviceTimestampUs,
            byte[] data64,
            int dataByteCount,
            byte canFdFlags = 0,
            string analyzerSource = null)
        {
            AnalyzerSource = (analyzerSource ?? string.Empty).Trim();
            IsReceive = isReceive;
            CanId = canId;
            Dlc = dlc;
            CanFdFlags = canFdFlags;
            DeviceTimestampUs = deviceTimestampUs;
            // Stamps the local UTC time at the moment the frame is offered; transmit samples have
            // no device timestamp.
            EnqueueTicks = DateTime.UtcNow.Ticks;
            DataByteCount = Math.Max(0, Math.Min(dataByteCount, 64));
            Data64 = new byte[64];
            if (data64 != null && data64.Length > 0)
            {
                Buffer.BlockCopy(data64, 0, Data64, 0, Math.Min(64, data64.Length));
            }
        }

        /// <summary>来源分析仪描述；可为空字符串。</summary>
        public string AnalyzerSource { get; }

        /// <summary> true＝接收帧；false＝发送帧。</summary>
        public bool IsReceive { get; }

        public uint CanId { get; }
        public byte Dlc { get; }
        public byte CanFdFlags { get; }

        /// <summary>设备时间戳（微秒），无时间戳时为 0。</summary>
        public uint DeviceTimestampUs { get; }

        /// <summary>入队时刻（UTC Ticks）。</summary>
        public long EnqueueTicks { get; }

        /// <summary>数据域实有字节数。</summary>
        public int DataByteCount { get; }

        /// <summary>物理数据域 64 字节；仅前 <see cref="DataByteCount"/> 字节有效。</summary>
        public byte[] Data64 { get; }
    }
}
