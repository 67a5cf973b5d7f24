/*
 * Parses the "Test" section of a drive model's configuration into on/off flags for board input,
 * key and pulse tests. Extract reads the BoardTest table, and BoardTestItems stays null until
 * Extract has run.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Bravevia.IMotion.Config;

namespace Bravevia.IMotion.Servo
{
    public class TestConfig : AbstractBaseConfig
    {
        /// <summary>
        /// 开发板输入
        /// </summary>
        public const string BoardTestInput = "Input";
        /// <summary>
        /// 开发板按键
        /// </summary>
        public const string BoardTestKey = "Key";
        /// <summary>
        /// 开发板输出
        /// </summary>
        public const string BoardTestPulse = "Pulse";

        public Dictionary<string, bool> BoardTestItems { get; private set; }

        /// <summary>
        /// 测试配置
        /// </summary>
        /// <param name="model">驱动器型号配置</param>
        public TestConfig(DriveConfigItem model) : base(model, "Test")
        {

        }

        /// <summary>
        /// 配置解析
        /// </summary>
        /// <param name="dataSet">配置集合</param>
        public override void Extract(DataSet dataSet)
        {
            InitBoardTest(dataSet.Tables["BoardTest"]);
        }

        private void InitBoardTest(DataTable dataTable)
        {
            BoardTestItems = new Dictionary<string, bool>();
            // Only the first row is used. An empty table leaves the dictionary with no keys.
            var row = dataTable.Select().FirstOrDefault();
            if (row != null)
            {
                // Only the exact text "1" counts as on; "true" or "0" gives false.
                BoardTestItems[BoardTestInput] = row[BoardTestInput].ToString() == "1";
                BoardTestItems[BoardTestKey] = row[BoardTestKey].ToString() == "1";
                BoardTestItems[BoardTestPulse] = row[BoardTestPulse].ToString() == "1";
            }
        }
    }
}
