/*
 * Runs two drive-test steps against one drive through a HostComputer. The first zeroes the
 * encoder; the second is a timed speed run that records speed, torque and current waveforms and
 * grades them. Both steps clear alarms and check a fresh status read first, then poll status every
 * DriveTestStatusPollMs while the drive works, failing on a lost read or an alarm. The speed run
 * follows a fixed timeline measured from the start of capture: enable, target zero, disable. It
 * feeds parsed chunks to the live chart, then analyzes the plateau and current. Its finally block
 * disables a motor still on, stops capture still armed, saves any samples to CSV and flushes a
 * pending failure headline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Threading;
using System.IO;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Protocol;
using Bravevia.IMotion.CAN.StatusMonitor;
using Bravevia.IMotion.CAN.Wave;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.BoardTest
{
	public partial class DriveBoardMachineTestForm : Common.CanOffice2007FormBase
	{
		/// <summary>
		/// Returns (true, null) on success, otherwise false with a localized reason. The device
		/// call runs on the thread pool while this method polls status and keeps a countdown on the
		/// encoder step label. Every exit after the call starts restores that label to its default
		/// text.
		/// </summary>
		private async Task<(bool ok, string error)> StepEncoderZeroAsync(
			HostComputer host,
			int driveIndex,
			CancellationToken ct,
			Action<string> log,
			string stepTitle)
		{
			// The index is set when the test plan is built. A negative value means the plan has no
			// encoder-zero step, so there is no label to drive and the step fails at once.
			var encIx = _encoderZeroStepUiIndex;
			if (encIx < 0)
				return (false, Ican.T("ICAN.DriveTest.Err.EncoderZeroNotInPlan"));
			log(stepTitle);

			// Alarms left from an earlier step must be cleared before zeroing; the helper logs its
			// own progress and failure detail.
			var (alarmOk, alarmErr) = TryClearAlarmWithinStep(host, driveIndex, log);
			if (!alarmOk)
				return (false, alarmErr);

			log(Ican.F("ICAN.DriveTest.Log.EncoderZeroStartFmt", EncoderZeroTotalWaitSeconds));
			// A direct read confirms the drive answers and is alarm-free before the long-running
			// command is sent.
			if (!host.ReadStatus1(driveIndex, out var st0) || st0 == null)
				return (false, Ican.T("ICAN.DriveTest.Err.EncoderZeroPreStatusFail"));
			if (StatusPayloadHasAlarm(st0))
			{
				ushort ac0 = StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(st0);
				return (false, Ican.F("ICAN.DriveTest.Err.EncoderZeroPreAlarmFmt", ac0));
			}

			// The same total serves as the timeout handed to the device call and as the countdown
			// shown on the label.
			const int totalMs = EncoderZeroTotalWaitSeconds * 1000;
			// OtherModeControl blocks until it finishes or the timeout passes, so it runs apart
			// from this polling loop. Its last execution status is kept to tell a timeout apart
			// from other incomplete results.
			var encTask = Task.Run(() =>
			{
				var ok = host.OtherModeControl(driveIndex, 0x01, 0x0007, totalMs, out var lastExecutionStatus);
				return (ok, lastExecutionStatus);
			});
			var encStartUtc = DateTime.UtcNow;
			// int.MaxValue can never equal a remaining-seconds value, so the first pass always
			// paints the countdown.
			int lastShown = int.MaxValue;
			while (!encTask.IsCompleted)
			{
				if (ct.IsCancellationRequested)
				{
					// The running device call is awaited, with its errors dropped, so it has ended
					// before the step reports that it was stopped.
					try { await encTask; } catch { }
					SafeUi(() => StepLabel(encIx).Text = _stepDefaultTexts[encIx]);
					return (false, Ican.T("ICAN.DriveTest.Err.TestStopped"));
				}

				// A failed status read during zeroing ends the step, since alarms can no longer be
				// watched.
				if (!host.ReadStatus1(driveIndex, out var stPoll) || stPoll == null)
				{
					log(Ican.T("ICAN.DriveTest.Log.EncoderZeroStatusFail"));
					try { await encTask; } catch { }
					SafeUi(() => StepLabel(encIx).Text = _stepDefaultTexts[encIx]);
					return (false, Ican.T("ICAN.DriveTest.Err.EncoderZeroStatusFail"));
				}
				if (StatusPayloadHasAlarm(stPoll))
				{
					ushort ac = StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(stPoll);
					log(Ican.F("ICAN.DriveTest.Log.EncoderZeroAlarmFmt", ac));
					try { await encTask; } catch { }
					SafeUi(() => StepLabel(encIx).Text = _stepDefaultTexts[encIx]);
					return (false, Ican.F("ICAN.DriveTest.Err.EncoderZeroAlarmFmt", ac));
				}

				// Elapsed seconds are truncated. With a 30 s total, 12.7 s elapsed gives 12 and
				// shows 18. Past 30 s the value is clamped at 0.
				var elapsedSec = (int)(DateTime.UtcNow - encStartUtc).TotalSeconds;
				var remaining = EncoderZeroTotalWaitSeconds - elapsedSec;
				if (remaining < 0) remaining = 0;
				// The label is rewritten only when the shown second changes, not on every poll.
				if (remaining != lastShown)
				{
					lastShown = remaining;
					var remCopy = remaining;
					SafeUi(() => StepLabel(encIx).Text =
						Ican.F("ICAN.DriveTest.Step.EncoderCountdownFmt", _stepDefaultTexts[encIx], remCopy));
				}

				// A cancelled wait is swallowed so the next pass sees the token and takes the
				// cancel path, which awaits the device call and restores the label.
				try { await Task.Delay(DriveTestStatusPollMs, ct); } catch (OperationCanceledException) { }
			}

			bool finishedOk;
			byte last;
			// An exception from the device call becomes the step's error message.
			try
			{
				(finishedOk, last) = await encTask;
			}
			catch (Exception ex)
			{
				SafeUi(() => StepLabel(encIx).Text = _stepDefaultTexts[encIx]);
				return (false, ex.Message);
			}

			// The label is restored before the outcome is checked, so it resets on success and
			// failure alike.
			SafeUi(() => StepLabel(encIx).Text = _stepDefaultTexts[encIx]);
			if (finishedOk)
			{
				log(Ican.T("ICAN.DriveTest.Log.EncoderZeroOk"));
				return (true, null);
			}

			// A last status of 0xFE is reported with the timeout message quoting the total wait.
			// Any other failing status is formatted into the incomplete message.
			if (last == 0xFE)
				return (false, Ican.F("ICAN.DriveTest.Err.EncoderZeroTimeoutFmt",
					EncoderZeroTotalWaitSeconds));

			return (false, Ican.F("ICAN.DriveTest.Err.EncoderZeroIncompleteFmt",
				DriverExecutionStatus.Format(last)));
		}

		/// <summary>
		/// Runs one timed speed test at targetSpeed and grades it. The sample lists and flags are
		/// declared outside the try so the finally block can save the samples. The flags also tell
		/// cleanup whether the motor still needs disabling and capture still needs stopping.
		/// </summary>
		private async Task<(bool ok, string error)> StepSpeedRunAsync(
			HostComputer host,
			int driveIndex,
			int targetSpeed,
			CancellationToken ct,
			Action<string> log,
			string stepTitle)
		{
			// Per-sample series in arrival order. Speed and torque are rounded to short; current
			// is kept in amperes.
			var speedSeries = new List<short>();
			var torqueSeries = new List<short>();
			var currentSeries = new List<double>();
			var waveCaptureArmed = false;
			var speedCommandedOn = false;
			var speedCommandedOff = false;
			DateTime? utcSpeedEnableOff = null;
			// Each of the three captured channels is two bytes wide. The same widths go into both
			// the capture request and the chunk parser.
			var waveWidths = new byte[] { 2, 2, 2 };
			var waveFormats = new Waveform02A7PayloadPresentation.CaptureValueFormat[3];
			var waveAddresses = new[] { DriveTestWaveAddrSpeedRpm, DriveTestWaveAddrTorquePct, DriveTestWaveAddrCurrentMa };
			// Speed commands carry the target and then two equal accel/decel values. The off set
			// keeps the ramps but targets 0.
			var numericsOn = new[] { targetSpeed, SpeedAccelDecel, SpeedAccelDecel };
			var numericsOff = new[] { 0, SpeedAccelDecel, SpeedAccelDecel };
			// Read once. If the chart panel is collapsed when the step starts, no live plotting or
			// result chart is drawn for this run.
			var waveChartUi = !splitWaveResults.Panel1Collapsed;
			try
			{
				// Cleared at the start so only a headline set during this run reaches the finally
				// block.
				_pendingAnalysisFailHeadline = null;
				log(stepTitle);

				var (alarmOk, alarmErr) = TryClearAlarmWithinStep(host, driveIndex, log);
				if (!alarmOk)
					return (false, alarmErr);

				if (!host.ReadStatus1(driveIndex, out var st0) || st0 == null)
				{
					// Failures before analysis are recorded through
					// AppendSpeedRunFailOutsideAnalysis as well as being returned.
					AppendSpeedRunFailOutsideAnalysis(Ican.T("ICAN.DriveTest.Err.RunPreStatusFail"));
					return (false, Ican.T("ICAN.DriveTest.Err.RunPreStatusFail"));
				}

				if (StatusPayloadHasAlarm(st0))
				{
					var msg = Ican.F("ICAN.DriveTest.Err.RunPreAlarmFmt", StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(st0));
					AppendSpeedRunFailOutsideAnalysis(msg);
					return (false, msg);
				}

				// Capture is set up before the timeline starts, so sampling is already running
				// when the motor is enabled.
				if (!host.WaveformSetTrigger(driveIndex, null))
				{
					AppendSpeedRunFailOutsideAnalysis(Ican.T("ICAN.DriveTest.Err.WaveTriggerFail"));
					return (false, Ican.T("ICAN.DriveTest.Err.WaveTriggerFail"));
				}

				var startWave = NodeProtocolPayload.BuildWaveform01A6Payload(0x01, 0x28, waveAddresses, waveWidths);
				if (!host.WaveformControl01A6(driveIndex, startWave))
				{
					AppendSpeedRunFailOutsideAnalysis(Ican.T("ICAN.DriveTest.Err.WaveStartFail"));
					return (false, Ican.T("ICAN.DriveTest.Err.WaveStartFail"));
				}

				// From here on, capture must be stopped on exit. This flag tells the post-loop
				// code and the finally block whether that stop is still owed.
				waveCaptureArmed = true;
				if (waveChartUi)
					SafeUi(BeginLiveDriveWaveformChart);

				log(Ican.F("ICAN.DriveTest.Log.WaveAcquirePlanFmt",
					DriveTestWaveAcquireTotalMs,
					DriveTestWaveIntervalMs,
					DriveTestWaveMotorOnDelayMs,
					DriveTestWaveMotorRunMs,
					2500,
					1500));

				// Timeline from capture start: enable after MotorOnDelay, target 0 after a further
				// MotorRun ms, enable off 2500 ms after that, and the loop ends at AcquireTotal.
				// For example, with 500, 3000 and a total of 8000 ms, the drive is enabled at 500,
				// told 0 rpm at 3500 and disabled at 6000.
				var acqStartUtc = DateTime.UtcNow;
				var acqEndUtc = acqStartUtc.AddMilliseconds(DriveTestWaveAcquireTotalMs);
				var motorOnDueUtc = acqStartUtc.AddMilliseconds(DriveTestWaveMotorOnDelayMs);
				var motorTargetZeroDueUtc = motorOnDueUtc.AddMilliseconds(DriveTestWaveMotorRunMs);
				var motorEnableOffDueUtc = motorTargetZeroDueUtc.AddMilliseconds(2500);
				var coastTargetZeroIssued = false;
				// Status poll schedule in ms since capture start. Starting at 0 makes the first
				// pass poll at once.
				var nextStatusPollMs = 0L;

				while (DateTime.UtcNow < acqEndUtc)
				{
					if (ct.IsCancellationRequested)
					{
						// On a user stop, the motor is disabled if it was enabled and not yet off.
						// The stop command's result is not used because the step ends as stopped
						// either way.
						if (speedCommandedOn && !speedCommandedOff)
						{
							host.SpeedControl(driveIndex, 0x00, numericsOff);
							speedCommandedOff = true;
							utcSpeedEnableOff = DateTime.UtcNow;
						}

						log(Ican.T("ICAN.DriveTest.Log.RunAbortedByUser"));
						return (false, Ican.T("ICAN.DriveTest.Err.TestStopped"));
					}

					var wallElapsedMs = (long)(DateTime.UtcNow - acqStartUtc).TotalMilliseconds;

					// Each timed command is sent once, guarded by its flag. A failed send ends the
					// step, and the finally block disables the motor if it was already enabled.
					if (!speedCommandedOn && DateTime.UtcNow >= motorOnDueUtc)
					{
						if (!host.SpeedControl(driveIndex, 0x01, numericsOn))
						{
							AppendSpeedRunFailOutsideAnalysis(Ican.T("ICAN.DriveTest.Err.SpeedEnableOnFail"));
							return (false, Ican.T("ICAN.DriveTest.Err.SpeedEnableOnFail"));
						}

						speedCommandedOn = true;
						log(Ican.F("ICAN.DriveTest.Log.RunCmdSentFmt", DriveTestWaveMotorOnDelayMs));
					}

					// This sends the same mode as the enable command but with a 0 rpm target. Only
					// the later mode 0x00 command sets speedCommandedOff.
					if (speedCommandedOn && !speedCommandedOff && DateTime.UtcNow >= motorTargetZeroDueUtc &&
					    !coastTargetZeroIssued)
					{
						if (!host.SpeedControl(driveIndex, 0x01, numericsOff))
						{
							AppendSpeedRunFailOutsideAnalysis(Ican.T("ICAN.DriveTest.Err.SpeedCoastZeroFail"));
							return (false, Ican.T("ICAN.DriveTest.Err.SpeedCoastZeroFail"));
						}

						coastTargetZeroIssued = true;
						log(Ican.F("ICAN.DriveTest.Log.CoastZeroFmt", 2500));
					}

					if (speedCommandedOn && !speedCommandedOff && coastTargetZeroIssued &&
					    DateTime.UtcNow >= motorEnableOffDueUtc)
					{
						if (!host.SpeedControl(driveIndex, 0x00, numericsOff))
						{
							AppendSpeedRunFailOutsideAnalysis(Ican.T("ICAN.DriveTest.Err.SpeedEnableOffFail"));
							return (false, Ican.T("ICAN.DriveTest.Err.SpeedEnableOffFail"));
						}

						speedCommandedOff = true;
						utcSpeedEnableOff = DateTime.UtcNow;
						// The logged value is the ms from the scheduled enable time to now,
						// rounded half away from zero.
						log(Ican.F("ICAN.DriveTest.Log.EnableOffFmt",
							(int)Math.Round((DateTime.UtcNow - motorOnDueUtc).TotalMilliseconds, MidpointRounding.AwayFromZero)));
					}

					// The schedule advances one period per poll, so after a stall polls run on
					// consecutive passes until they catch up. With a 100 ms period and the loop
					// resuming at 350 ms, the polls due at 100, 200 and 300 fire on the next three
					// passes.
					if (wallElapsedMs >= nextStatusPollMs)
					{
						if (!host.ReadStatus1(driveIndex, out var st1) || st1 == null)
						{
							// A lost status read or an alarm disables the motor before the step
							// fails, so it does not keep turning.
							if (speedCommandedOn && !speedCommandedOff)
							{
								host.SpeedControl(driveIndex, 0x00, numericsOff);
								speedCommandedOff = true;
								utcSpeedEnableOff = DateTime.UtcNow;
							}

							AppendSpeedRunFailOutsideAnalysis(Ican.T("ICAN.DriveTest.Err.RunStatusFail"));
							return (false, Ican.T("ICAN.DriveTest.Err.RunStatusFail"));
						}

						if (StatusPayloadHasAlarm(st1))
						{
							if (speedCommandedOn && !speedCommandedOff)
							{
								host.SpeedControl(driveIndex, 0x00, numericsOff);
								speedCommandedOff = true;
								utcSpeedEnableOff = DateTime.UtcNow;
							}

							var runAlarm = StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(st1);
							var am = Ican.F("ICAN.DriveTest.Err.RunAlarmFailFmt", runAlarm);
							AppendSpeedRunFailOutsideAnalysis(am);
							// The recorded line and the returned message use different text keys
							// for the same alarm code.
							return (false, Ican.F("ICAN.DriveTest.Err.RunAlarmFmt", runAlarm));
						}

						nextStatusPollMs += DriveTestStatusPollMs;
					}

					// A chunk is used only if it parses into at least one row. Each row gives one
					// value per channel in capture-address order: speed, torque, current.
					if (host.WaveformTransferPoll(driveIndex, out var chunk) && chunk != null && chunk.Length > 0)
					{
						var perCh = new List<double>[3];
						perCh[0] = new List<double>();
						perCh[1] = new List<double>();
						perCh[2] = new List<double>();
						if (Waveform02A7PayloadPresentation.TryParseMultiWavePayload(chunk, waveWidths, waveFormats,
							    perCh, out var rows) && rows > 0)
						{
							var addSpd = new List<double>(rows);
							var addTq = new List<double>(rows);
							var addCur = new List<double>(rows);
							for (var r = 0; r < rows; r++)
							{
								var ds = perCh[0][r];
								var dt = perCh[1][r];
								// Current arrives raw and is converted to amperes. Speed and
								// torque are stored rounded, so 1499.5 becomes 1500 and -2.5
								// becomes -3.
								var curA = DriveTestWaveCurrentPresentation.RawSampleToCurrentA(perCh[2][r]);
								addSpd.Add(ds);
								addTq.Add(dt);
								addCur.Add(curA);

								speedSeries.Add((short)Math.Round(ds, MidpointRounding.AwayFromZero));
								torqueSeries.Add((short)Math.Round(dt, MidpointRounding.AwayFromZero));
								currentSeries.Add(curA);
							}

							if (waveChartUi)
							{
								// Monitor and chart references are read here and passed in, so the
								// UI callback works on the objects that were current when the
								// chunk arrived.
								var monS = _driveWaveMonSpeed;
								var monT = _driveWaveMonTorque;
								var monC = _driveWaveMonCurrent;
								var xyRef = _driveWaveChartXy;
								SafeUiBegin(() => ApplyLiveDriveWaveformChunkUi(addSpd, addTq, addCur, monS, monT, monC, xyRef));
							}
						}
					}

					// Short pause between passes. Cancellation here throws out of the loop, and
					// the finally block still disables the motor and stops capture.
					await Task.Delay(5, ct);
				}

				// Reached when acquisition ended before the scheduled enable-off. Here a failed
				// disable does fail the step.
				if (speedCommandedOn && !speedCommandedOff)
				{
					if (!host.SpeedControl(driveIndex, 0x00, numericsOff))
					{
						AppendSpeedRunFailOutsideAnalysis(Ican.T("ICAN.DriveTest.Err.SpeedEnableOffFail"));
						return (false, Ican.T("ICAN.DriveTest.Err.SpeedEnableOffFail"));
					}

					speedCommandedOff = true;
					utcSpeedEnableOff = DateTime.UtcNow;
					log(Ican.T("ICAN.DriveTest.Log.RunStoppedTail"));
				}

				log(Ican.T("ICAN.DriveTest.Log.WaveAcquireStopping"));

				if (waveCaptureArmed)
				{
					// Waits out the rest of the interval measured from utcSpeedEnableOff, then
					// stops capture. Stop errors are ignored because the samples are already held.
					await WaitRemainingMsAfterEnableOffBeforeWaveStopAsync(utcSpeedEnableOff, ct);
					try
					{
						host.WaveformControl01A6(driveIndex, NodeProtocolPayload.BuildWaveformControlPayload(0x00));
					}
					catch
					{
						// ignore secondary stop failures after run
					}

					// Cleared so the finally block does not stop capture a second time.
					waveCaptureArmed = false;
				}

				// 力矩序列与速度点数一致时才参与转速段 + 矩值稳定性分析；不一致则分析环节跳过力矩
				var torqueForAnalysis =
					torqueSeries.Count == speedSeries.Count && torqueSeries.Count > 0 ? torqueSeries : null;
				// 与速度/力矩同批拉录；采样点数不一致时跳过电流段
				var currentForAnalysis =
					currentSeries.Count == speedSeries.Count && currentSeries.Count > 0 ? currentSeries : null;

				// Only speed is always analyzed; torque joins only when aligned with it. The
				// outputs are one or two description lines, the plateau's first and last indices
				// and its mean speed. Later code treats negative indices or a NaN mean as having
				// no usable plateau.
				var analysisOk = DriveTestSpeedRunAnalysis.TryAnalyzeSpeedRun(
					speedSeries,
					targetSpeed,
					out var analyzeFailReason,
					out var analysisL1,
					out var analysisL2,
					out var plateauFirst,
					out var plateauLast,
					out var plateauAvgRpm,
					torqueForAnalysis);

				if (!analysisOk)
				{
					// 不合格：两段说明 + 图表
					_suppressNextStepErrLog = true;
					// The suppress flag marks the returned text as already reported. The pending
					// headline is cleared so the finally block adds nothing to the sample table.
					_pendingAnalysisFailHeadline = null;
					var speedDiffFail = !double.IsNaN(plateauAvgRpm)
						? Math.Abs(plateauAvgRpm - targetSpeed)
						: double.NaN;
					var dialogText = string.IsNullOrEmpty(analysisL2)
						? analysisL1
						: analysisL1 + Environment.NewLine + analysisL2;
					SafeUi(() => ShowAnalysisFailDialog(
						Ican.T("ICAN.DriveTest.Dlg.AnalysisFailTitle"),
						dialogText));

					// The chart gets a speed average line only with both plateau indices and a
					// real mean. A torque mean is added only when torque was analyzed and the
					// range is ordered.
					double? avgForChart = plateauFirst < 0 || plateauLast < 0 || double.IsNaN(plateauAvgRpm)
						? (double?)null
						: plateauAvgRpm;
					double? tFailAvg = null;
					if (torqueForAnalysis != null && plateauFirst >= 0 && plateauLast >= plateauFirst)
					{
						var m = DriveTestSpeedRunAnalysis.MeanTorqueInPlateau(torqueSeries, plateauFirst, plateauLast);
						if (!double.IsNaN(m))
							tFailAvg = m;
					}

					if (waveChartUi)
					{
						// Without plateau indices the chart falls back to the raw live series.
						if (plateauFirst >= 0 && plateauLast >= 0)
							SafeUi(() => PlotChartAndSampleTableForAnalysisFail(avgForChart, tFailAvg));
						else
							SafeUi(() => PlotChartAndTableFromLiveSeries());
					}

					return (false, dialogText);
				}

				// Thresholds depend on the target speed. With neither threshold above 0, the
				// current check is skipped.
				TryGetUserCurrentThresholdsA(targetSpeed, out var maxThA, out var meanThA);

				if (maxThA > 0 || meanThA > 0)
				{
					// Current is checked only over the plateau found by the speed analysis.
					// currentForAnalysis is null when its sample count did not match the speed
					// series.
					if (!DriveTestSpeedRunAnalysis.TryCheckCurrentInPlateau(
						    currentForAnalysis,
						    plateauFirst,
						    plateauLast,
						    maxThA,
						    meanThA,
						    out var currentFailReason,
						    out _,
						    out var plateauMaxA,
						    out var plateauMeanA))
					{
						_suppressNextStepErrLog = true;
						_pendingAnalysisFailHeadline = null;
						var speedDiffFail = Math.Abs(plateauAvgRpm - targetSpeed);
						// A current failure is reported as speed, torque and current lines joined
						// into one dialog text.
						DriveTestSpeedRunAnalysis.BuildSpeedRunFailLines(
							currentFailReason,
							plateauAvgRpm,
							speedDiffFail,
							targetSpeed,
							torqueForAnalysis,
							plateauFirst,
							plateauLast,
							currentForAnalysis,
							maxThA,
							meanThA,
							out var failSpeedLine,
							out var failTorqueLine,
							out var failCurrentLine);
						var curDialog = DriveTestSpeedRunAnalysis.JoinSpeedRunVerdictLines(
							failSpeedLine, failTorqueLine, failCurrentLine);
						SafeUi(() => ShowAnalysisFailDialog(
							Ican.T("ICAN.DriveTest.Dlg.AnalysisFailTitle"),
							curDialog));

						double? avgForChart = plateauFirst < 0 || plateauLast < 0 || double.IsNaN(plateauAvgRpm)
							? (double?)null
							: plateauAvgRpm;
						double? tFailAvg = null;
						if (torqueForAnalysis != null && plateauFirst >= 0 && plateauLast >= plateauFirst)
						{
							var m = DriveTestSpeedRunAnalysis.MeanTorqueInPlateau(torqueSeries, plateauFirst, plateauLast);
							if (!double.IsNaN(m))
								tFailAvg = m;
						}

						if (waveChartUi)
						{
							if (plateauFirst >= 0 && plateauLast >= 0)
								SafeUi(() => PlotChartAndSampleTableForAnalysisFail(avgForChart, tFailAvg));
							else
								SafeUi(() => PlotChartAndTableFromLiveSeries());
						}

						return (false, curDialog);
					}
				}

				// The pass report gets the plateau mean, its distance from the target, and the
				// aligned torque and current series with their thresholds.
				var speedDiffPass = Math.Abs(plateauAvgRpm - targetSpeed);
				AppendSpeedRunPassReport(
					plateauAvgRpm,
					speedDiffPass,
					targetSpeed,
					torqueForAnalysis,
					plateauFirst,
					plateauLast,
					currentForAnalysis,
					maxThA,
					meanThA);

				// 通过：转速段均值、矩值段内均值
				if (waveChartUi)
				{
					double? pAvg = double.IsNaN(plateauAvgRpm) ? (double?)null : plateauAvgRpm;
					double? pT = null;
					if (torqueForAnalysis != null && plateauFirst >= 0 && plateauLast >= plateauFirst)
					{
						var m = DriveTestSpeedRunAnalysis.MeanTorqueInPlateau(torqueSeries, plateauFirst, plateauLast);
						if (!double.IsNaN(m))
							pT = m;
					}
					SafeUi(() => PlotChartAndSampleTableWithPassStats(pAvg, pT));
				}
				return (true, null);
			}
			finally
			{
				// Runs on every exit, including exceptions and cancellation. It disables a motor
				// still on, ignoring errors, then stops capture after the synchronous wait
				// measured from the disable time.
				if (speedCommandedOn && !speedCommandedOff)
				{
					try
					{
						host.SpeedControl(driveIndex, 0x00, numericsOff);
					}
					catch
					{
						// ignore
					}

					speedCommandedOff = true;
					utcSpeedEnableOff = DateTime.UtcNow;
				}

				if (waveCaptureArmed)
				{
					WaitRemainingMsAfterEnableOffBeforeWaveStop(utcSpeedEnableOff);
					try
					{
						host.WaveformControl01A6(driveIndex, NodeProtocolPayload.BuildWaveformControlPayload(0x00));
					}
					catch
					{
						// ignore
					}

					waveCaptureArmed = false;
				}

				if (waveChartUi)
					SafeUi(EndLiveDriveWaveformChart);

				// 与 Panel2 表体同源：只包含真实拉到的波形帧数据。
				var trace = BuildWaveSampleRows(speedSeries, torqueSeries, currentSeries);
				if (trace.Count > 0)
				{
					// Files go to the session folder when one was prepared, otherwise to the speed
					// log folder.
					var dir = !string.IsNullOrEmpty(_driveTestSessionLogDir)
						? _driveTestSessionLogDir
						: GetSpeedLogDirectory();
					// Invariant culture keeps the numbers plain. Slot 2 at 1500 rpm gives
					// Slot2_Target1500rpm; a local-time suffix is added only without a session
					// folder, and _Waveform completes the name.
					var stem = string.Format(CultureInfo.InvariantCulture,
						"Slot{0}_Target{1}rpm",
						driveIndex,
						targetSpeed);
					if (string.IsNullOrEmpty(_driveTestSessionLogDir))
						stem += "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture);
					var wavePath = TrySaveDriveTestWaveCsv(trace, dir, stem + "_Waveform");
					if (wavePath != null)
					{
						log(Ican.F("ICAN.DriveTest.Log.WaveSavedFmt", trace.Count, wavePath));
						// The saved file's folder becomes the default folder for browsing records.
						s_lastDriveTestRecordsBrowseDirectory = Path.GetDirectoryName(wavePath);
					}
					else
						log(Ican.T("ICAN.DriveTest.Log.WaveSaveFail"));
				}

				// The headline is read and cleared before the UI call, so it is applied at most
				// once.
				var pendingHead = _pendingAnalysisFailHeadline;
				_pendingAnalysisFailHeadline = null;
				if (!string.IsNullOrEmpty(pendingHead))
					SafeUi(() => AppendSpeedRunFailIntoPanel2SampleTable(pendingHead));
			}
		}

		/// <summary>
		/// Designer components are released only on explicit disposal; the base form then releases
		/// its own resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
