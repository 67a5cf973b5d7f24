/*
 * Resolves drive model strings and option choices through DriveConfig against the parameter
 * database the build produces. GetDriveModel turns a string such as CDA-072 into its series,
 * power, voltage and axis group, or returns null when no offered option matches. GetModel goes the
 * other way, composing the model from chosen options. SqliteDataProvider loads the parameter
 * tables for an axis group.
 */
using System.Linq;
using Bravevia.IMotion.Config;
using Xunit;

namespace Bravevia.IMotion.Tests.Config
{
    /// <summary>
    /// Model strings and model choices resolved against the parameter database iMotion(zh-CN) that the build makes.
    /// </summary>
    public class DriveConfigTests
    {
        [Fact]
        public void ModelStringResolvesToItsOptionsAndAxisGroup()
        {
            // The hyphen is optional: CDA042, used further down, resolves as well.
            var drive = DriveConfig.GetDriveModel("CDA-072");

            Assert.Equal("CDA-072", drive.DisplayedModel);
            Assert.Equal("750W", drive.Powers.Single().Description);
            Assert.Equal("220V", drive.Voltage.Description);
            Assert.Equal("CDA", drive.Series.Code);
            Assert.Equal("1", drive.AxisGroup.AxisConfigs.Single().Id);
        }

        [Theory]
        [InlineData("CDA-099")] // power code the model does not offer
        [InlineData("CDB-072")] // CDB offers only 400W
        [InlineData("")]
        public void ModelStringOutsideTheOptionsIsRejected(string model)
        {
            // An unknown power code, a power the series does not offer, and an empty string all
            // give null.
            Assert.Null(DriveConfig.GetDriveModel(model));
        }

        [Fact]
        public void SeriesCarryTheirTypeAndOnlyEnabledOnesLoad()
        {
            Assert.Equal(new[] { "CDA", "CDB" }, DriveConfig.SeriesConfigs.Select(p => p.Code).OrderBy(p => p));
            Assert.All(DriveConfig.SeriesConfigs, p => Assert.Equal(SeriesType.DriverNode, p.SeriesType));
        }

        [Fact]
        public void ChosenOptionsComposeTheModelString()
        {
            var model = DriveConfig.ModelConfigs["2"];
            var group = model.AxisGroupOptions.Single();

            // Passing all of model 2's power options, the first of each other option list, and
            // null for the last two yields CDB044, displayed with a hyphen after the series code.
            var drive = DriveConfig.GetModel(model, group, model.PowerOptions, model.VoltageOptions[0], model.CommOptions[0], model.EncoderOptions[0], model.MotorOptions[0], null, null);

            Assert.Equal("CDB044", drive.OriginalModel);
            Assert.Equal("CDB-044", drive.DisplayedModel);
            Assert.Same(group, drive.AxisGroup);
        }

        [Fact]
        public void ParameterTablesLoadForTheAxisGroup()
        {
            var group = DriveConfig.GetDriveModel("CDA042").AxisGroup;

            // LoadData returns one data set per name requested. For "Parameter" and this axis
            // group, it holds an Info table with 21 rows and a Category table with 6.
            var dataSet = SqliteDataProvider.Instance.LoadData(new[] { "Parameter" }, group).Single();

            Assert.Equal(21, dataSet.Tables["Info"].Rows.Count);
            Assert.Equal(6, dataSet.Tables["Category"].Rows.Count);
        }
    }
}
