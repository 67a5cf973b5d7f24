/*
 * Extends MotorModel with a supplier model; the copy constructor takes only WiseModel and accepts
 * a null source.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 电机型号及供应商型号
    /// </summary>
    public class MotorModel_Full : MotorModel
    {
        public string SupplyModel { get; set; }


        public MotorModel_Full() { }

        public MotorModel_Full(MotorModel model)
        {
            WiseModel = model?.WiseModel;
        }
    }
}
