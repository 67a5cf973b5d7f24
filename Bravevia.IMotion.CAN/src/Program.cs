/*
 * Starts the WinForms application: it sets rendering defaults, loads language resources and then
 * runs MainForm on an STA thread.
 */
using System;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;
namespace Bravevia.IMotion.CAN
{
    static class Program
    {
        public enum CompilationEnum { Debug, Supplier, Customer, Quality}
        /// <summary>
        /// ParameterUiCustomerBuild is computed from this once, at class initialization. It is
        /// false only for Debug.
        /// </summary>
        public static CompilationEnum Compilation = CompilationEnum.Customer;
        //参数界面客户定制标志
        public static bool ParameterUiCustomerBuild = Compilation != CompilationEnum.Debug;
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            //加载语言资源
            IcanLocalization.Initialize();
            Application.Run(new MainForm());
        }
    }
}
