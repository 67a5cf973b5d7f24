namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 寄存器（注册）信息
    /// </summary>
    public class RegisterInfo
    {
        public int Count { get; set; }

        public int Remain { get; set; }

        public string Company { get; set; }


        public RegisterInfo() { }

        /// <summary>
        /// From the four register values read from EEPROM: count, remaining hours, company base and
        /// assembly type (the last two are not kept).
        /// </summary>
        public RegisterInfo(int count, int remain, int servoBase, int assemblyType)
        {
            Count = count;
            Remain = remain;
        }
    }
}
