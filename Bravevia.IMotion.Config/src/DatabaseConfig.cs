/*
 * Loads the "Database" classification with no model filter. Each row of its History table becomes
 * a version, date and content tuple.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using Bravevia.IMotion.Lib;
using System.Linq;
namespace Bravevia.IMotion.Config
{
    public class DatabaseConfig : AbstractBaseConfig
    {
        public ReadOnlyCollection<(string Version,DateTime Date,string Content)> Histories
        {
            get;
            private set;
        }
        public DatabaseConfig() : base(null, "Database")
        {
            // Starts as an empty list, so Histories is never null before a successful Analyse.
            Histories = Array.AsReadOnly(new(string,DateTime,string)[0]);
        }
        public override void Extract(DataSet dataSet)
        {
            // A missing History table makes the indexer return null, and the resulting exception
            // is logged by Analyse. The previous list is kept.
            Histories = Array.AsReadOnly(dataSet.Tables["History"].Select().Select(row =>
            {
                var Version = row.GetFieldContent<string>("Version");
                var Date = row.GetFieldContent("Date", DateTime.MinValue);
                var Content = row.GetFieldContent<string>("Content");
                return (Version,Date,Content);
            }).ToArray());
        }
    }
}
