using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// FFT分析功能目标类
    /// </summary>
    [TargetDescription("FftAnalysis", new[] { "fftanalysis" })]
    public class FFTAnalysisTarget : Target
    {
        /// <summary>
        /// FFT分析数据长度
        /// </summary>
        public const ushort DATALENGTH = 512;
        /// <summary>
        /// 最大频率
        /// </summary>
        public const int MAXFREQ = 4000;
        /// <summary>
        /// 最小频率
        /// </summary>
        public const int MINFREQ = 8;

        /// <summary>
        /// 荻取FFT分析数据流
        /// </summary>
        public MemoryStream[] FFTDataStreams { get; }

        /// <summary>
        /// 初始化FFT分析目标类实例
        /// </summary>
        /// <param name="driver">当前驱动器</param>
        public FFTAnalysisTarget(Driver driver) : base(driver)
        {
            // One stream per servo axis, indexed by axis number, so axis must be below
            // ServoAxisNum.
            FFTDataStreams = Enumerable.Range(0, driver.ServoAxisNum).Select(p => new MemoryStream()).ToArray();
        }

        /// <summary>
        /// 启用反馈FFT分析
        /// </summary>
        /// <param name="axis">指定的轴</param>
        /// <returns>成功返回true，否则返回false</returns>
        public bool BeginReadFFTData(byte axis)
        {
            // The axis buffer is emptied before the looped read starts, so data from an earlier
            // run is never mixed into the new one.
            FFTDataStreams[axis].SetLength(0);
            return Driver.Communicator.ReadFFTData(axis, 0, ExecuteMode.Loop, out var _);
        }

        /// <summary>
        /// 停止反馈FFT分析
        /// </summary>
        /// <param name="axis">指定的轴</param>
        /// <returns>成功返回true，否则返回false</returns>
        public bool EndReadFFTData(byte axis)
        {
            return Driver.Communicator.ReadFFTData(axis, 0, ExecuteMode.Revoke, out var _);
        }

        /// <summary>
        /// 初始化FFT分析数据
        /// </summary>
        /// <param name="axis">指定的轴</param>
        /// <param name="data">FFT分析数据集合</param>
        public void InitFFTData(byte axis, IEnumerable<int> data)
        {
            var stream = FFTDataStreams[axis];
            // New samples are always appended at the end. The reader's position is then restored,
            // so a consumer reading the stream does not lose its place.
            var position = stream.Position;
            stream.Position = stream.Length;
            StreamHelper.WriteInt32(stream, false, data.ToArray());
            stream.Position = position;
        }

        /// <summary>
        /// 根据指定的分析数据和频率获取增益值
        /// </summary>
        /// <param name="data">分析数据</param>
        /// <param name="freq">指定的频率</param>
        /// <returns>成功则返回实际的增益，否则返回0</returns>
        public double GetValueFromFreq(int[] data, double freq)
        {
            // Frequencies outside 8..4000 return 0, the same value as a real zero gain.
            if (freq < MINFREQ || freq > MAXFREQ) return 0;
            // This is the bin width of 4000 / 512. Bin k sits at k * 7.8125.
            const double stepping = 7.8125; //频率间隔
            // This is linear interpolation between bin k and bin k+1; k stops at the last pair of
            // bins, whose line carries on up to 4000. For example, freq 100 gives k = 12 at 93.75,
            // and the result is data[12] + 6.25 * (data[13] - data[12]) / 7.8125.
            var indexUp = Math.Min((int)(freq / stepping), data.Length - 2);
            double value1 = data[indexUp];
            double value2 = data[indexUp + 1];
            var slope = (value2 - value1) / stepping;
            var freq1 = indexUp * stepping;
            return (freq - freq1) * slope + value1;
        }
    }
}
