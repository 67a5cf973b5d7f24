/*
 * Exercises the EtherCAT layer in three ways: a drive tree built from the model's database with no
 * bus, a live tree over an adapter whose slaves keep their objects in byte-array dictionaries, and
 * an object-parameter target and channel that reach a ServoSim drive through a slave's mailbox
 * exchange. The target tests set up the static AppService and its command queue, so each clears
 * them in finally, and the class sits in the non-parallel collection. Background reads queued when
 * the target is taken must finish before a test reads or writes anything.
 */
using System;
using System.Linq;
using System.Threading;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Servo;
using ServoSim;
using Xunit;

namespace Bravevia.IMotion.Tests.Servo
{
    /// <summary>
    /// The EtherCAT layer as a host joins it: drive trees over the master stand-in (stubs/EtherCATMaster), and the
    /// Channel and the object-dictionary target through a slave's mailbox to ServoSim's drive.
    /// </summary>
    [Collection("Servo commands")]
    public class EtherCATTests
    {
        /// <summary>
        /// Model is looked up in the drive config and set on every simulated drive; every EC_Slave
        /// gets SlaveName.
        /// </summary>
        private const string Model = "WSDA2R82ECSB", SlaveName = "WSDA_EC";

        [Fact]
        public void SimulatedTreeListsTheModelsSdosAndPushesWithoutABus()
        {
            // A tree built without an adapter is simulated: one slave node for the model, whose
            // group nodes carry the model's SDOs.
            var tree = new AdapterNode();
            tree.Nodes.Add(new SlaveNode(DriveConfig.GetDriveModel(Model)));

            // Goes from the adapter to its only slave, then to that slave's only child, and picks
            // the one group holding objects at index 0x3001; Single throws if there are none or
            // several.
            var gains = tree.Nodes.Single().Nodes.Single().Nodes.OfType<GroupNode>().Single(p => p.SdoInfos.Any(q => q.ECIndex == 0x3001));
            var gain = gains.SdoInfos.Single(p => p.Address == "P01.00(3001:01h)");
            // With no bus the value comes from the database; the live test reads the same 480 from
            // a slave seeded with the defaults.
            Assert.Equal(480, gain.EEPValue);
            // Push succeeds although no slave exists, so a simulated tree accepts writes without a
            // bus.
            Assert.True(gains.Push());
        }

        [Fact]
        public void LiveTreeReadsAndWritesTheSlavesObjects()
        {
            // Both slaves have the same name, so their nodes list the same SDOs; only the object
            // data tells them apart.
            var slaves = new[] { new EC_Slave { Name = SlaveName }, new EC_Slave { Name = SlaveName } };
            var tree = new AdapterNode(new EC_Adapter("sim", slaves));
            // Seeds every listed object with its default as the four bytes of an Int32, so Init
            // and Pull find data for each one; Convert.ToInt32 throws if a default is not numeric.
            foreach (var p in tree.SdoInfos) p.Slave.Objects[(p.ECIndex, p.ECSubIndex)] = BitConverter.GetBytes(Convert.ToInt32(p.DEFValue));
            // The second slave's gain differs from the first, so the read-back must give 480 then
            // 600 if each SDO is bound to its own slave.
            slaves[1].Objects[(0x3001, 1)] = BitConverter.GetBytes(600);

            Assert.True(tree.Init());
            Assert.Equal("1.23.04", tree.Nodes.OfType<SlaveNode>().Last().DSPVersion);
            Assert.True(tree.Pull());
            var gains = tree.SdoInfos.Where(p => p.ECIndex == 0x3001 && p.ECSubIndex == 1).ToArray();
            // EEPValue holds boxed ints, so the expected values are given as objects.
            Assert.Equal(new object[] { 480, 600 }, gains.Select(p => p.EEPValue));

            gains[0].EEPValue = 500;
            gains[1].EEPValue = 650;
            Assert.True(tree.Push());
            // Push wrote into each slave's byte arrays; these are read back as Int32 in slave
            // order.
            Assert.Equal(new[] { 500, 650 }, slaves.Select(p => BitConverter.ToInt32(p.Objects[(0x3001, 1)], 0)));
            // Once this object is read-only on the second slave, its write fails and Push reports
            // false for the whole tree.
            slaves[1].ReadOnly.Add((0x1010, 1));
            Assert.False(tree.Push());
        }

        [Fact]
        public void ObjectTargetReadsAndWritesTheDrivesObjects()
        {
            var drive = new ServoDrive(Channel.ServoJobTests.CatalogSql) { Model = Model };   // knows the objects' properties, so the target's background property read keeps them enabled
            // The target reads its objects in this order, 0x6060 then 0x6081, which the asserts on
            // objects[0] and objects[1] rely on.
            drive.Objects[(0x6060, 0)] = 7;
            drive.Objects[(0x6081, 0)] = 120000;
            try
            {
                // The device info comes over the slave's mailbox from the drive; AppService must
                // be initialized before Target can return the object target.
                AppService.Initialize(new EtherCATTransmitter(new EC_Slave { Name = SlaveName, Drive = drive.Exchange }).GetChannel().GetDeviceInfo());
                var target = AppService.Target<ObjectParamTarget>();
                var objects = target.EffectiveParameters;
                // Must come before the first read, so that no queued background read can land
                // after the values set below.
                AwaitBackgroundReads();

                Assert.True(target.ReadEEPValues(objects, ExecuteMode.Sync, true));
                Assert.Equal(new[] { "7", "120000" }, objects.Select(p => p.EEPValue.ToString()));   // the target's own objects
                objects[0].EEPValue = 3;
                objects[1].EEPValue = 5000;
                // Both objects go in one call, and the drive's dictionary then holds 3 and 5000.
                Assert.True(target.WriteMultipleParams(objects, ExecuteMode.Sync));
                Assert.Equal(3, drive.Objects[(0x6060, 0)]);
                Assert.Equal(5000, drive.Objects[(0x6081, 0)]);
            }
            finally
            {
                AppService.Clear();
            }
        }

        [Fact]
        public void ObjectTargetReadsPropertiesStoresAndResetsTheDrivesObjects()
        {
            var drive = new ServoDrive(Channel.ServoJobTests.CatalogSql) { Model = Model };
            // The drive's own properties for 0x6060: the reset below expects it back at 8, and the
            // property read expects its Max to be 9.
            drive.ObjectInfo[(0x6060, 0)] = (8, 0, 9, 1);
            try
            {
                AppService.Initialize(new EtherCATTransmitter(new EC_Slave { Name = SlaveName, Drive = drive.Exchange }).GetChannel().GetDeviceInfo());
                var target = AppService.Target<ObjectParamTarget>();
                var objects = target.EffectiveParameters;
                AwaitBackgroundReads();

                // With && the property read runs only when the value read has succeeded.
                Assert.True(target.ReadEEPValues(objects, ExecuteMode.Sync, true) && target.ReadInfoValues(objects, ExecuteMode.Sync));
                Assert.All(objects, p => Assert.Equal(ParameterReadedStatus.AllReaded, p.ReadedState));
                Assert.Equal(9, objects[0].Max);   // the drive's limit, not the database's 10
                // The value changes on the drive behind the target, so only a fresh read of that
                // one object can return 7000.
                drive.Objects[(0x6081, 0)] = 7000;
                Assert.Equal("7000", objects[1].ReadEEPValueSync().ToString());   // one object read

                objects[1].EEPValue = 5000;
                // Save copies the current values into the drive's stored objects, so 5000 appears
                // there.
                Assert.True(target.Save(0, ExecuteMode.Sync));
                Assert.Equal(5000, drive.StoredObjects[(0x6081, 0)]);
                // The reset puts the drive's defaults back (8 for 0x6060 and 100000 for 0x6081),
                // not the 5000 that was stored.
                Assert.True(target.RollBackParam(0, ExecuteMode.Sync, out _));
                Assert.Equal(new[] { 8, 100000 }, new[] { drive.Objects[(0x6060, 0)], drive.Objects[(0x6081, 0)] });
            }
            finally
            {
                AppService.Clear();
            }
        }

        /// <summary>
        /// Taking the target queues background reads of its objects at Low priority; a late one would overwrite the
        /// values a test sets. A command queued behind them comes up after them all.
        /// </summary>
        private static void AwaitBackgroundReads()
        {
            // A Low command joins the back of the Low commands and is served in arrival order, so
            // it is answered after every earlier background read.
            var last = new Command(CmdCode.ReadDriverVersion, ExecuteMode.Low);
            AppService.Driver.Communicator.EnqueueCommandDown(last);
            // Waits up to 10 seconds for the reply; if the flag is still down, the assert fails.
            Assert.True(SpinWait.SpinUntil(() => last.IsUp, 10000));
        }

        [Fact]
        public void EtherCATChannelCarriesRequestsThroughTheSlavesMailbox()
        {
            // No catalogue is passed here; parameter (1, 0) is preset to 650 on the drive.
            var drive = new ServoDrive { Model = Model };
            drive.Parameters[(1, 0)].Eep = 650;

            var channel = new EtherCATTransmitter(new EC_Slave { Name = SlaveName, Drive = drive.Exchange }).GetChannel();

            Assert.IsType<EtherCATChannel>(channel);
            Assert.Equal(Model, channel.GetDeviceInfo().OriginalModel);
            // The read of parameter (1, 0) returns the 650 set on the drive, so the request went
            // through the mailbox and back.
            Assert.True(channel.ReadParameterEEPValue(0, 1, 0, out var gain));
            Assert.Equal(650, gain);
        }
    }
}
