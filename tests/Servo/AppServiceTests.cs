using Bravevia.IMotion.Config;
using Bravevia.IMotion.Servo;
using Xunit;

namespace Bravevia.IMotion.Tests.Servo
{
    /// <summary>
    /// Functions a drive offers come from Driver_Module of the parameter database, per model and mode.
    /// </summary>
    [Collection("Servo commands")]
    public class AppServiceTests
    {
        [Fact]
        public void FunctionsFollowTheModelAndItsMode()
        {
            try
            {
                Assert.False(AppService.SupportAny("parameter"));
                AppService.InitializeSimu(DriveConfig.GetDriveModel("CDA042"));

                Assert.True(AppService.SupportAny("Parameter", "motor"));
                Assert.False(AppService.SupportAny("motor"));

                AppService.InitFuncs("CDA-042", true);
                Assert.False(AppService.SupportAny("parameter"));
                Assert.True(AppService.SupportAny("firmware"));

                AppService.InitFuncs("CDX042", false);
                Assert.False(AppService.SupportAny("firmware"));
            }
            finally
            {
                AppService.Clear();
            }
        }
    }

    /// <summary>
    /// Runs alone: the driver config cache and the command counter are shared statics.
    /// </summary>
    [CollectionDefinition("Servo commands", DisableParallelization = true)]
    public class ServoCommandsCollection
    {
    }
}
