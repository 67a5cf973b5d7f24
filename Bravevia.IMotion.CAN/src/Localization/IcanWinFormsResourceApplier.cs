/*
 * Reapplies designer-generated resources to a form or control and everything inside it, for the
 * active locale. It walks child controls, DataGridView columns and ToolStrip items recursively,
 * applying the given type's resource set by each object's name. Each apply tries the active locale
 * first and then the other supported locales until one culture's resources load.
 */
namespace Bravevia.IMotion.CAN.Localization
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Resources;
    using System.Windows.Forms;

    /// <summary>
    /// Applies WinForms designer resources for the current UI locale (zh-CN / en-US / ja-JP).
    /// </summary>
    public static class IcanWinFormsResourceApplier
    {
        /// <summary>Apply designer resources to a shell window and every child control.</summary>
        public static void Apply(Form form, Type resourceType)
        {
            if (form is null || resourceType is null)
                return;

            CultureInfo culture = IcanLocalization.GetWinFormsResourceCulture();
            var resources = new ComponentResourceManager(resourceType);
            // Designer resources store a form's own properties under "$this", not under the form's
            // name.
            ApplyResourcesSafe(resources, form, "$this", culture);
            ApplyToControls(form.Controls, resources, culture);
        }

        /// <summary>Apply designer resources to a user control or nested panel.</summary>
        public static void Apply(Control root, Type resourceType)
        {
            if (root is null || resourceType is null)
                return;

            CultureInfo culture = IcanLocalization.GetWinFormsResourceCulture();
            var resources = new ComponentResourceManager(resourceType);
            if (root is Form || root.GetType() == resourceType)
                ApplyResourcesSafe(resources, root, "$this", culture);
            else
                ApplyResourcesSafe(resources, root, root.Name, culture);

            ApplyToControls(root.Controls, resources, culture);
        }

        /// <summary>
        /// Stops at the first locale whose apply raises no MissingManifestResourceException. That
        /// exception is rethrown when it comes from zh-CN, wherever zh-CN sits in the chain, and
        /// skipped for any other locale. With ja-JP active the order is ja-JP, zh-CN, en-US, so a
        /// zh-CN failure ends the loop before en-US is tried. Other exceptions propagate.
        /// </summary>
        private static void ApplyResourcesSafe(
            ComponentResourceManager resources,
            object target,
            string objectName,
            CultureInfo culture)
        {
            foreach (string locale in IcanLocale.EnumerateFallbackLocales(culture.Name))
            {
                try
                {
                    resources.ApplyResources(target, objectName, CultureInfo.GetCultureInfo(locale));
                    return;
                }
                catch (MissingManifestResourceException)
                {
                    if (string.Equals(locale, IcanLocale.ZhCn, StringComparison.OrdinalIgnoreCase))
                        throw;
                }
            }
        }

        private static void ApplyToControls(
            Control.ControlCollection? controls,
            ComponentResourceManager resources,
            CultureInfo culture)
        {
            if (controls is null)
                return;

            foreach (Control control in controls)
            {
                // Controls without a name get no resources, but their children are still visited.
                if (!string.IsNullOrEmpty(control.Name))
                    ApplyResourcesSafe(resources, control, control.Name, culture);

                if (control is DataGridView grid)
                {
                    foreach (DataGridViewColumn column in grid.Columns)
                    {
                        if (!string.IsNullOrEmpty(column.Name))
                            ApplyResourcesSafe(resources, column, column.Name, culture);
                    }
                }

                // ToolStrip items are not in Controls, so they need their own walk.
                if (control is ToolStrip toolStrip)
                    ApplyToolStripItems(toolStrip.Items, resources, culture);

                if (control.Controls.Count > 0)
                    ApplyToControls(control.Controls, resources, culture);
            }
        }

        private static void ApplyToolStripItems(
            ToolStripItemCollection? items,
            ComponentResourceManager resources,
            CultureInfo culture)
        {
            if (items is null)
                return;

            foreach (ToolStripItem item in items)
            {
                if (!string.IsNullOrEmpty(item.Name))
                    ApplyResourcesSafe(resources, item, item.Name, culture);

                // Recurses only into items that report drop-down children, which covers nested
                // menus to any depth.
                if (item is ToolStripDropDownItem drop && drop.HasDropDownItems)
                    ApplyToolStripItems(drop.DropDownItems, resources, culture);
            }
        }
    }
}
