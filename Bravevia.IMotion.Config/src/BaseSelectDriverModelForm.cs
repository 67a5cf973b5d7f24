/*
 * Form that lets the user compose a drive model from one series. Form_Load collects the series'
 * models and, for each option kind, builds a row when several candidates survive the optional
 * predicate, or otherwise records the single candidate as fixed. GetSelectedModel resets the
 * current choices to the fixed values, lets FilterSelectedModels narrow the models (the selector
 * lambdas record the chosen option in a field as they match), adds drive type and axis group rows
 * while the choice is still open, and, once exactly one model remains, composes the result through
 * DriveConfig.GetModel. finishLoad blocks calls before loading ends, and isgettingmodel turns
 * nested calls into no-ops.
 */
#region Using Directives

using DevComponents.DotNetBar;

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Bravevia.IMotion.Component;
using Bravevia.IMotion.Lib;

#endregion

namespace Bravevia.IMotion.Config
{
    public partial class BaseSelectDriverModelForm : BusinessForm
    {
        #region Variables

        private readonly Form father;
        private readonly string seriesId;
        /// <summary>
        /// Optional filters on the candidate options; a null predicate lets every candidate
        /// through.
        /// </summary>
        private readonly Func<PowerConfigItem, bool> predicate_power;
        private readonly Func<VoltageConfigItem, bool> predicate_voltage;
        private readonly Func<CommConfigItem, bool> predicate_comm;
        private readonly Func<BaseConfigItem, bool> predicate_encoder;
        private readonly Func<BaseConfigItem, bool> predicate_motor;
        private readonly Func<BaseConfigItem, bool> predicate_size;

        /// <summary>
        /// Models of the requested series, filled once in Form_Load; GetSelectedModel filters
        /// copies of it.
        /// </summary>
        private ModelConfigItem[] models;
        /// <summary>
        /// Values used when an option kind has at most one candidate and therefore no row;
        /// GetSelectedModel restores them at the start of each pass.
        /// </summary>
        private PowerConfigItem[] fixedpowers;
        private VoltageConfigItem fixedvoltage;
        private CommConfigItem fixedcomm;
        private BaseConfigItem fixedencoder;
        private BaseConfigItem fixedmotor;
        private BaseConfigItem fixedsize;

        /// <summary>
        /// Current choices: reset from the fixed values in every pass and then overwritten by the
        /// selector lambdas of rows that have a selection.
        /// </summary>
        private PowerConfigItem[] powers;
        private VoltageConfigItem voltage;
        private CommConfigItem comm;
        private BaseConfigItem encoder;
        private BaseConfigItem motor;
        private BaseConfigItem size;

        /// <summary>
        /// Stays false until Form_Load has built every row, so GetSelectedModel calls triggered
        /// while rows are being placed do nothing.
        /// </summary>
        private bool finishLoad = false;
        /// <summary>
        /// Set while GetSelectedModel runs, so a call that arrives during the pass returns at once
        /// instead of recursing.
        /// </summary>
        private bool isgettingmodel = false;

        #endregion

        #region Construct

        public BaseSelectDriverModelForm()
        {
            this.EnableGlass = false;
            // Form_Load runs from the Load event, which is raised inside base.OnLoad after
            // BusinessForm has restored Extra.
            this.Load += Form_Load;
        }

        public BaseSelectDriverModelForm(Form father,
                                         string seriesId,
                                         Func<PowerConfigItem, bool> predicate_power = null,
                                         Func<VoltageConfigItem, bool> predicate_voltage = null,
                                         Func<CommConfigItem, bool> predicate_comm = null,
                                         Func<BaseConfigItem, bool> predicate_encoder = null,
                                         Func<BaseConfigItem, bool> predicate_motor = null,
                                         Func<BaseConfigItem, bool> predicate_size = null) : this()
        {
            this.father = father; this.seriesId = seriesId; this.predicate_power = predicate_power; this.predicate_voltage = predicate_voltage; this.predicate_comm = predicate_comm; this.predicate_encoder = predicate_encoder; this.predicate_motor = predicate_motor; this.predicate_size = predicate_size;
        }

        #endregion

        #region Overrides

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Centring is done after base.OnLoad, so it happens once the options have been built,
            // and only for an owned form opened with CenterParent.
            if (this.Owner != null && this.StartPosition == FormStartPosition.CenterParent)
            {
                this.CenterToParent();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The base versions return null; GetSelectedModel uses the label and the drive type and
        /// axis group panels directly, so a derived form must return real controls.
        /// </summary>
        protected virtual LabelX LabelSelectedModel { get; }

        protected virtual TableLayoutPanel PanelAxisGroup { get; }
        protected virtual TableLayoutPanel PanelOptions { get; }
        protected virtual TableLayoutPanel PanelDriveType { get; }

        /// <summary>
        /// Set only when a single model and a complete option set produce a result; RefreshControls
        /// clears it first.
        /// </summary>
        public virtual DriveConfigItem SelectedModel { get; protected set; }

        #endregion

        #region Functions

        void Form_Load(object sender, EventArgs e)
        {
            // Nothing is loaded in the designer, where the configuration tables are not wanted.
            if (this.DesignMode || LicenseManager.UsageMode != LicenseUsageMode.Runtime)
            {
                return;
            }
            Lang.SetLanguage(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
            // Models whose Series is null, for example those whose series row is disabled, are
            // skipped.
            this.models = (from p in DriveConfig.ModelConfigs.Values where p.Series != null && p.Series.Id == seriesId select p).ToArray();
            int panelindex = 0;
            //尺寸
            var pa = (from p in this.models from q in p.SizeOptions ?? new BaseConfigItem[0] select q).Distinct().Where(p => p != null && (this.predicate_size == null || this.predicate_size(p))).ToArray();
            // One candidate is fixed without a row; none leaves the size null.
            if (pa.Length > 1)
            {
                // The selector answers whether model p offers option q and, when it does, records
                // q as the current size, so filtering also records the selection.
                this.InitPanel(this.PanelOptions, panelindex++, Lang.GetText("size"), pa, (p, q) =>
                {
                    if ((p.SizeOptions ?? new BaseConfigItem[0]).Contains(q))
                    {
                        this.size = q;
                        return true;
                    }
                    return false;
                });
            }
            else
            {
                this.fixedsize = pa.Length == 1 ? pa[0] : null;
            }
            //额定功率
            var pci = (from p in this.models select p.PowerNum).Max();
            // Both arrays have one slot per power position; selector writes go into powers by
            // index.
            this.fixedpowers = new PowerConfigItem[pci]; this.powers = new PowerConfigItem[pci];
            // Every power row gets the same candidate list.
            var pb = (from p in this.models from q in p.PowerOptions select q).Distinct().Where(p => this.predicate_power == null || this.predicate_power(p)).ToArray();
            // Unlike the other kinds, power rows are always placed, even when only one candidate
            // remains. Example: PowerNum values 1 and 2 give pci = 2, so two rows follow, labelled
            // with the translated text plus "1" and "2".
            for (int i = 0; i < pci; i++)
            {
                // The copy gives each lambda its own index; the for variable itself is shared by
                // all iterations, so capturing it would make every selector write slot pci.
                var ii = i;
                this.InitPanel(this.PanelOptions, panelindex++, Lang.GetText("power specification") + (pci > 1 ? (i + 1).ToString() : null), pb, (p, q) =>
                {
                    if (p.PowerOptions.Contains(q))
                    {
                        this.powers[ii] = q as PowerConfigItem;
                        return true;
                    }
                    return false;
                });
            }
            //额定电压
            var pc = (from p in this.models from q in p.VoltageOptions select q).Distinct().Where(p => this.predicate_voltage == null || this.predicate_voltage(p)).ToArray();
            if (pc.Length > 1)
            {
                this.InitPanel(this.PanelOptions, panelindex++, Lang.GetText("voltage specification"), pc, (p, q) =>
                {
                    if (p.VoltageOptions.Contains(q))
                    {
                        this.voltage = q as VoltageConfigItem;
                        return true;
                    }
                    return false;
                });
            }
            else
            {
                // Zero candidates leave the fixed voltage null; one candidate becomes it.
                this.fixedvoltage = pc == null ? null : pc.FirstOrDefault();
            }
            //通信类型
            var pd = (from p in this.models from q in p.CommOptions select q).Distinct().Where(p => this.predicate_comm == null || this.predicate_comm(p)).ToArray();
            if (pd.Length > 1)
            {
                this.InitPanel(this.PanelOptions, panelindex++, Lang.GetText("communication specification"), pd, (p, q) =>
                {
                    if (p.CommOptions.Contains(q))
                    {
                        this.comm = q as CommConfigItem;
                        return true;
                    }
                    return false;
                });
            }
            else
            {
                this.fixedcomm = pd == null ? null : pd.FirstOrDefault();
            }
            //编码器
            var pe = (from p in this.models from q in p.EncoderOptions select q).Distinct().Where(p => this.predicate_encoder == null || this.predicate_encoder(p)).ToArray();
            if (pe.Length > 1)
            {
                this.InitPanel(this.PanelOptions, panelindex++, Lang.GetText("encoder specification"), pe, (p, q) =>
                {
                    if (p.EncoderOptions.Contains(q))
                    {
                        this.encoder = q;
                        return true;
                    }
                    return false;
                });
            }
            else
            {
                this.fixedencoder = pe == null ? null : pe.FirstOrDefault();
            }
            //电机类型
            var pf = (from p in this.models from q in p.MotorOptions select q).Distinct().Where(p => this.predicate_motor == null || this.predicate_motor(p)).ToArray();
            if (pf.Length > 1)
            {
                this.InitPanel(this.PanelOptions, panelindex++, Lang.GetText("motor type"), pf, (p, q) =>
                {
                    if (p.MotorOptions.Contains(q))
                    {
                        this.motor = q;
                        return true;
                    }
                    return false;
                });
            }
            else
            {
                this.fixedmotor = pf == null ? null : pf.FirstOrDefault();
            }
            //显示当前结果
            this.finishLoad = true;
            this.GetSelectedModel();
        }

        protected virtual void GetSelectedModel()
        {
            if (!this.finishLoad || this.isgettingmodel)
            {
                return;
            }
            try
            {
                this.isgettingmodel = true;
                //显示选择结果
                this.powers = this.fixedpowers;
                this.voltage = this.fixedvoltage;
                this.comm = this.fixedcomm;
                this.encoder = this.fixedencoder;
                this.motor = this.fixedmotor;
                this.size = this.fixedsize;
                // Filtering works on a copy so the loaded model list stays whole for the next
                // pass.
                var models = this.models.ToList();
                this.FilterSelectedModels(this.PanelOptions, models);
                // The drive type row is shown only while more than one model is left.
                this.PanelDriveType.Visible = models.Count > 1;
                if (models.Count > 1)
                {
                    // The drive type row is built only when it has no selection yet; its selector
                    // matches a model by identity and shows Description as text.
                    if (!this.GetSelectedValue(this.PanelDriveType, 0, out ModelConfigItem model))
                    {
                        this.InitPanel(this.PanelDriveType, 0, Lang.GetText("drive type"), models, (p, q) => p == q, p => p.Description);
                    }
                    // A second filtering pass applies the drive type selection to the remaining
                    // models.
                    this.FilterSelectedModels(this.PanelDriveType, models);
                }
                // With zero or several models nothing is composed, so the label and SelectedModel
                // keep their values; RefreshControls clears them first.
                if (models.Count == 1)
                {
                    var axr = models[0].AxisGroupOptions;
                    // The first axis group is the default, or null when the model has none.
                    AxisGroupConfigItem axis = axr.FirstOrDefault();
                    this.PanelAxisGroup.Visible = axr.Length > 1;
                    if (axr.Length > 1)
                    {
                        // The axis group row is built only when unselected; its selector accepts
                        // options the model offers.
                        if (!this.GetSelectedValue(this.PanelAxisGroup, 0, out axis))
                        {
                            this.InitPanel(this.PanelAxisGroup, 0, Lang.GetText("axis group"), axr, (p, q) => p.AxisGroupOptions.Contains(q), p => p.Description);
                        }
                        // Because axis is an out argument, this read replaces the first-option
                        // default with whatever the panel now reports.
                        this.GetSelectedValue(this.PanelAxisGroup, 0, out axis);
                    }
                    // GetModel returns null when the model, power list, voltage, comm, motor or
                    // the model's first servo axis is missing; encoder may be null.
                    var m = DriveConfig.GetModel(models[0], axis, this.powers, this.voltage, this.comm, this.encoder, this.motor, null, this.size);
                    if (m != null)
                    {
                        // A null DisplayedModel shows as "--"; returning here still runs the
                        // finally block.
                        this.LabelSelectedModel.Text = (this.SelectedModel = m).DisplayedModel ?? "--";
                        return;
                    }
                }
            }
            finally
            {
                // The flag is cleared even if a hook throws, so later passes are not blocked.
                this.isgettingmodel = false;
            }
        }

        protected virtual void RefreshControls()
        {
            // Label and selection are cleared before recomputing, so they stay empty when no
            // single model can be composed.
            this.LabelSelectedModel.Text = null;
            this.SelectedModel = null;
            GetSelectedModel();
        }

        protected virtual void ClearPanel(TableLayoutPanel panel)
        {
            // Controls, row styles and row count are all reset so the panel can be refilled from
            // row 0.
            panel.Controls.Clear();
            panel.RowStyles.Clear();
            panel.RowCount = 0;
        }

        #endregion
    }
}
