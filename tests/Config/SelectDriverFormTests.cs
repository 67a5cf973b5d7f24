/*
 * Shows the series and model selection dialogs as real forms and checks what they offer and
 * compose. In the series dialog, each SeriesControl carries a series id in Tag, which maps back to
 * a series code. In the model dialog, clicking the power button 07 changes the selected model from
 * CDA-042 to CDA-072.
 */
using System.Linq;
using System.Windows.Forms;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Tests.BoardTest;
using DevComponents.DotNetBar;
using Xunit;

namespace Bravevia.IMotion.Tests.Config
{
    /// <summary>
    /// The series and model dialogs, shown for real (under Xvfb) over the parameter database.
    /// </summary>
    [Collection(Bravevia.IMotion.Tests.Drive.SimulatedDrive.Collection)]
    public class SelectDriverFormTests
    {

        [Fact]
        public void SeriesDialogListsTheDatabaseSeries()
        {
            // The predicate keeps only DriverNode series, which here are CDA and CDB.
            using (var form = new SelectDriverSeriesForm(null, p => p.SeriesType == SeriesType.DriverNode))
            {
                form.Show();

                Assert.Equal(new[] { "CDA", "CDB" }, Workbench.All(form).OfType<SeriesControl>().Select(p => p.Tag as string).Select(id => DriveConfig.SeriesConfigs.Single(s => s.Id == id).Code).OrderBy(p => p));
                form.Close();
            }
        }

        [Fact]
        public void ModelDialogComposesTheModelFromTheCheckedOptions()
        {
            using (var form = new SelectDriverModelButtonForm(null, "1"))
            {
                form.Show();
                Assert.Equal("CDA-042", form.SelectedModel.DisplayedModel);

                // PerformClick runs the button's handler, which immediately recomposes
                // SelectedModel.
                Workbench.All(form).OfType<ButtonX>().Single(p => p.Text == "07").PerformClick();

                Assert.Equal("CDA-072", form.SelectedModel.DisplayedModel);
                Assert.Equal("750W", form.SelectedModel.Powers.Single().Description);
                form.Close();
            }
        }
    }
}
