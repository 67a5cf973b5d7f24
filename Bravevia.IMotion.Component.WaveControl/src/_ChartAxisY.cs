/*
 * Keeps a Y axis visible only while at least one of its monitor items is enabled, by listening to
 * each item's PropertyChanged. Items added to the collection are subscribed. When the axis gets a
 * parent, all current items are resubscribed, and when it loses its parent they are unsubscribed.
 */
using System.ComponentModel;
using System.Linq;
using DevComponents.DotNetBar.Charts;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Component.WaveControl
{
    public class _ChartAxisY : BaseChartAxisY
    {
        /// <summary>
        /// Created on the first read of MonitorItems, so a collection obtained that way always has
        /// the change handler attached.
        /// </summary>
        private CustomCollection<IMonitorItem> _MonitorItems;

        public ChartXy ChartXy
        {
            get { return Parent as ChartXy; }
        }

        public _ChartAxisY()
        {
            ParentChanged += ChartAxisY_ParentChanged;
        }

        public _ChartAxisY(string name)
            : base(name)
        {
            ParentChanged += ChartAxisY_ParentChanged;
        }

        public _ChartAxisY(string name, object minValue, object maxValue)
            : base(name, minValue, maxValue)
        {
            ParentChanged += ChartAxisY_ParentChanged;
        }

        private void ChartAxisY_ParentChanged(object sender, System.EventArgs e)
        {
            if (Parent != null)
            {
                foreach (IMonitorItem item in MonitorItems)
                {
                    // Removing the handler before adding it leaves one handler per item, even for
                    // items that were already subscribed when they were added.
                    item.PropertyChanged -= MonitorItem_PropertyChanged;
                    item.PropertyChanged += MonitorItem_PropertyChanged;
                }
            }
            else
            {
                foreach (IMonitorItem item in MonitorItems)
                {
                    item.PropertyChanged -= MonitorItem_PropertyChanged;
                }
            }
        }

        public CustomCollection<IMonitorItem> MonitorItems
        {
            get
            {
                if (_MonitorItems == null)
                {
                    _MonitorItems = new CustomCollection<IMonitorItem>();
                    _MonitorItems.CollectionChanged += MonitorItems_CollectionChanged;
                }
                return _MonitorItems;
            }
            set
            {
                // Replacing the collection moves the change handler to the new one. Items already
                // in it are not subscribed until the parent changes.
                if (value != _MonitorItems)
                {
                    if (_MonitorItems != null)
                    {
                        _MonitorItems.CollectionChanged -= MonitorItems_CollectionChanged;
                    }
                    _MonitorItems = value;
                    if (_MonitorItems != null)
                    {
                        _MonitorItems.CollectionChanged += MonitorItems_CollectionChanged;
                    }
                }
            }
        }

        private void MonitorItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add actions subscribe items here.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (IMonitorItem item in e.NewItems.Cast<IMonitorItem>())
                {
                    item.PropertyChanged += MonitorItem_PropertyChanged;
                }
            }
        }

        private void MonitorItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IMonitorItem.Enabled))
            {
                // Any returns false for an empty collection, so the axis hides when no item is
                // enabled.
                Visible = MonitorItems.Any(p => p.Enabled);
            }
        }
    }
}
