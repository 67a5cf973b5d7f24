/*
 * A connectable device: Connect reports success as a bool, Disconnect returns nothing, and IsOpen
 * gives the current state.
 */
namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 设备接口
    /// 在IMotion中 设备被映射为一个总线，总线下连接若干个驱动器, 将设备抽象涵盖连接与断开方法、Communicator、是否打开属性
    /// </summary>
    public interface IDevice
    {
        Communicator Communicator
        {
            get;
        }

        bool Connect();

        void Disconnect();

        bool IsOpen { get; }

    }
}
