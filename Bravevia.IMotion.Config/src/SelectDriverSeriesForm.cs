/*
 * Lets the user pick a drive series from a grid of tiles, then opens SelectDriverModelButtonForm
 * for that series and returns its chosen DriveConfigItem through SelectedModel with
 * DialogResult.OK. Optional predicates filter the choices: the series predicate filters the tiles
 * here, and the rest are passed on to the model form. If exactly one series passes the filter, the
 * grid is never visible and the model form opens at once. The last chosen model is kept in
 * FormConfig, which is read and replaced through Extra, and can be picked again with one button.
 */
using System;
using DevComponents.DotNetBar;
using System.Linq;
using Bravevia.IMotion.Component;
using static Bravevia.IMotion.Config.DriveConfig;
using System.Windows.Forms;

namespace Bravevia.IMotion.Config
{
    /// <summary>
    /// 选择驱器的系列
    /// </summary>
    public class SelectDriverSeriesForm : BusinessForm
    {
        /// <summary>
        /// Owner for the model dialog. When it is null, this form is the owner.
        /// </summary>
        private readonly Form father;

        /// <summary>
        /// A null predicate means no filtering at that step.
        /// </summary>
        private readonly Func<SeriesConfigItem, bool> predicate_series;
        private readonly Func<PowerConfigItem, bool> predicate_power;
        private readonly Func<VoltageConfigItem, bool> predicate_voltage;
        private readonly Func<CommConfigItem, bool> predicate_comm;
        private readonly Func<BaseConfigItem, bool> predicate_encoder;
        private readonly Func<BaseConfigItem, bool> predicate_motor;
        private readonly Func<BaseConfigItem, bool> predicate_size;

        /// <summary>
        /// Starts as an empty instance, so the last-model lookup in Load works before Extra is ever
        /// set.
        /// </summary>
        private FormConfig formConfig = new FormConfig();

        /// <summary>
        /// 选定的型式
        /// </summary>
        public DriveConfigItem SelectedModel { get; private set; }

        /// <summary>
        /// 是否强制下载Boot
        /// </summary>
        public bool IsForceBoot { get; private set; }

        /// <summary>
        /// Removes the designer placeholder controls from panelSeries, so the Load handler fills an
        /// empty grid.
        /// </summary>
        public SelectDriverSeriesForm()
        {
            this.InitializeComponent();
            this.panelSeries.Controls.Clear();
        }

        public SelectDriverSeriesForm(Form form, Func<SeriesConfigItem, bool> predicate_series = null, Func<PowerConfigItem, bool> predicate_power = null, Func<VoltageConfigItem, bool> predicate_voltage = null, Func<CommConfigItem, bool> predicate_comm = null, Func<BaseConfigItem, bool> predicate_encoder = null, Func<BaseConfigItem, bool> predicate_motor = null, Func<BaseConfigItem, bool> predicate_size = null)
            : this ()
        {
            this.father = form;

            this.predicate_series = predicate_series;
            this.predicate_power = predicate_power;
            this.predicate_voltage = predicate_voltage;
            this.predicate_comm = predicate_comm;
            this.predicate_encoder = predicate_encoder;
            this.predicate_motor = predicate_motor;
            this.predicate_size = predicate_size;
        }

        /// <summary>
        /// Centres only when the form has an Owner and asks for CenterParent.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (this.Owner != null && this.StartPosition == FormStartPosition.CenterParent)
            {
                this.CenterToParent();
            }
        }

        private void SelectDriverSeriesForm_Load(object sender, EventArgs e)
        {
            var list = SeriesConfigs.Where(p => this.predicate_series == null || this.predicate_series(p));
            var filtered = list.OrderBy(p => p.Id).ToArray();

            // With zero series the grid stays empty and the last-model row is left as the designer
            // set it.
            switch (filtered.Length)
            {
                case 0:
                    break;
                case 1:
                    // The form is made invisible and waits for Shown before it opens the modal
                    // model form. The handler removes itself first, so it runs once. Passing
                    // closeOnCancel=true closes this form on cancel, because there is no grid to
                    // return to.
                    this.Opacity = 0;
                    EventHandler onShown = null;
                    onShown = (s, ev) =>
                    {
                        this.Shown -= onShown;
                        this.OpenModelFormForSeries(filtered[0].Id, true);
                    };
                    this.Shown += onShown;
                    break;
                default:
                    // Groups tiles by the first character of Id, one row per group, each row
                    // sorted by Id. For example, Ids "A1", "A2" and "B1" give 2 rows and 2 columns
                    // (the longest group), and cell (1,1) stays empty.
                    var groups = System.Linq.Enumerable.ToArray(from p in filtered group p by p.Id[0] into g orderby g.Key select g);

                    var columns = groups.Max(p => p.Count());
                    this.panelSeries.ColumnCount = columns;
                    this.panelSeries.ColumnStyles.Clear();
                    for (int i = 0; i < columns; i++)
                    {
                        this.panelSeries.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
                    }

                    var rows = groups.Count();
                    this.panelSeries.RowCount = rows;
                    this.panelSeries.RowStyles.Clear();
                    for (int i = 0; i < rows; i++)
                    {
                        this.panelSeries.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
                    }

                    for (int i = 0; i < groups.Length; i++)
                    {
                        var group = groups[i].OrderBy(p => p.Id).ToArray();
                        for (int j = 0; j < group.Length; j++)
                        {
                            // Relative path built from Code, for example Code "X" gives
                            // "Resources\X.png".
                            var imageFileName = string.Format("Resources\\{0}.png", group[j].Code);

                            var control = new SeriesControl(
                                group[j].Code,
                                group[j].Description,
                                imageFileName)
                            {
                                Tag = group[j].Id
                            };
                            control.Dock = DockStyle.Fill;
                            control.Click += Control_Click;
                            this.panelSeries.Controls.Add(control, j, i);
                        }
                    }

                    // Finds the remembered model by DisplayedModel, ignoring case. The assignment
                    // inside the if shows the last-model row only when a match is found.
                    var lastModel = DriveConfig.AllDriveModels.FirstOrDefault(
                        p => string.Equals(p.DisplayedModel, this.formConfig.LastSelectedModel, StringComparison.InvariantCultureIgnoreCase));
                    if (this.tableLayoutPanel2.Visible = (lastModel != null))
                    {
                        this.lblLastSelectedModel.Text = lastModel.DisplayedModel;
                        this.lblLastSelectedModel.Tag = lastModel;
                    }
                    break;
            }
        }

        private void Control_Click(object sender, EventArgs e)
        {
            this.OpenModelFormForSeries((sender as SeriesControl).Tag as string);
        }

        /// <summary>
        /// Hides this form while the modal model form is open. On OK it copies the model, records
        /// it in formConfig and closes with OK. On cancel it either closes with Cancel or shows
        /// itself again at the model form's last location.
        /// </summary>
        private void OpenModelFormForSeries(string seriesId, bool closeOnCancel = false)
        {
            this.Hide();

            var form = new SelectDriverModelButtonForm(
                this,
                seriesId,
                predicate_power,
                predicate_voltage,
                predicate_comm,
                predicate_encoder,
                predicate_motor,
                predicate_size)
            {
                StartPosition = FormStartPosition.CenterParent,
            };
            // The model form is disposed once its dialog returns, after its Location has been
            // read.
            using (form)
            if (DialogResult.OK == form.ShowDialog(this.father ?? this))
            {
                this.SelectedModel = form.SelectedModel;
                this.DialogResult = DialogResult.OK;
                this.formConfig.LastSelectedModel = this.SelectedModel.DisplayedModel;
                this.formConfig.LastSelectedBoot = this.IsForceBoot;
                this.Close();
            }
            else
            {
                if (closeOnCancel)
                {
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                }
                else
                {
                    this.Location = form.Location;
                    this.Show();
                }
            }
        }

        /// <summary>
        /// Tag is set only when Load found a matching model, so the null check makes the button do
        /// nothing otherwise.
        /// </summary>
        private void btnSelectLast_Click(object sender, EventArgs e)
        {
            var temp = this.lblLastSelectedModel.Tag as DriveConfigItem;
            if (temp != null)
            {
                this.SelectedModel = temp;
                this.IsForceBoot = this.formConfig.LastSelectedBoot;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void SelectSeriesForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// Settings object returned by Extra: the last model's display name and the stored boot
        /// flag.
        /// </summary>
        public class FormConfig
        {
            public string LastSelectedModel { get; set; }
            public bool LastSelectedBoot { get; set; }
        }

        /// <summary>
        /// The getter returns the live instance, so edits made in this form are seen by whoever
        /// holds it. The setter replaces it using base.TryConvert.
        /// </summary>
        public override object Extra
        {
            get { return this.formConfig; }
            set { base.TryConvert(value, out this.formConfig); }
        }

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TableLayoutPanel panelSeries;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private DevComponents.DotNetBar.ButtonX btnSelectLast;
        private DevComponents.DotNetBar.LabelX labelX1;
        private DevComponents.DotNetBar.LabelX lblLastSelectedModel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private DevComponents.DotNetBar.ButtonX buttonX1;
        private DevComponents.DotNetBar.Controls.ReflectionLabel reflectionLabel1;

        /// <summary>
        /// Disposes the designer container before the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: tableLayoutPanel1 puts the last-model row in row 0 and the series grid
        /// in row 1.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectDriverSeriesForm));
            this.panelSeries = new System.Windows.Forms.TableLayoutPanel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.buttonX1 = new DevComponents.DotNetBar.ButtonX();
            this.reflectionLabel1 = new DevComponents.DotNetBar.Controls.ReflectionLabel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.labelX1 = new DevComponents.DotNetBar.LabelX();
            this.lblLastSelectedModel = new DevComponents.DotNetBar.LabelX();
            this.btnSelectLast = new DevComponents.DotNetBar.ButtonX();
            this.panelSeries.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelSeries
            // 
            resources.ApplyResources(this.panelSeries, "panelSeries");
            this.panelSeries.Controls.Add(this.pictureBox1, 0, 0);
            this.panelSeries.Controls.Add(this.buttonX1, 1, 0);
            this.panelSeries.Controls.Add(this.reflectionLabel1, 2, 0);
            this.panelSeries.Name = "panelSeries";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = null;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // buttonX1
            // 
            this.buttonX1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.buttonX1.BackColor = System.Drawing.Color.Transparent;
            this.buttonX1.BackgroundImage = null;
            resources.ApplyResources(this.buttonX1, "buttonX1");
            this.buttonX1.ColorTable = DevComponents.DotNetBar.eButtonColor.Office2007WithBackground;
            this.buttonX1.Name = "buttonX1";
            this.buttonX1.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.buttonX1.TextColor = System.Drawing.Color.Red;
            // 
            // reflectionLabel1
            // 
            this.reflectionLabel1.BackgroundStyle.BackgroundImage = null;
            this.reflectionLabel1.BackgroundStyle.BackgroundImagePosition = DevComponents.DotNetBar.eStyleBackgroundImage.Tile;
            this.reflectionLabel1.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            resources.ApplyResources(this.reflectionLabel1, "reflectionLabel1");
            this.reflectionLabel1.Name = "reflectionLabel1";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panelSeries, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.btnSelectLast, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.lblLastSelectedModel, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.labelX1, 0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // labelX1
            // 
            resources.ApplyResources(this.labelX1, "labelX1");
            this.labelX1.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.labelX1.FontBold = true;
            this.labelX1.Name = "labelX1";
            // 
            // lblLastSelectedModel
            // 
            resources.ApplyResources(this.lblLastSelectedModel, "lblLastSelectedModel");
            this.lblLastSelectedModel.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblLastSelectedModel.FontBold = true;
            this.lblLastSelectedModel.Name = "lblLastSelectedModel";
            // 
            // btnSelectLast
            // 
            this.btnSelectLast.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnSelectLast.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
            resources.ApplyResources(this.btnSelectLast, "btnSelectLast");
            this.btnSelectLast.Name = "btnSelectLast";
            this.btnSelectLast.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btnSelectLast.Click += new System.EventHandler(this.btnSelectLast_Click);
            // 
            // SelectDriverSeriesForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(207, 221, 238);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.Name = "SelectDriverSeriesForm";
            this.ShowIcon = false;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SelectSeriesForm_FormClosed);
            this.Load += new System.EventHandler(this.SelectDriverSeriesForm_Load);
            this.panelSeries.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
