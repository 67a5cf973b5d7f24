/*
 * Defines the node protocol's function codes and node addresses and packs them into CAN IDs, with
 * a 20-bit function code above an 8-bit node ID. A reply uses the request code plus 0x100, which
 * BuildResponseCanId combines with the responding node; Split reverses the packing.
 */
namespace Bravevia.IMotion.CAN.Common.Protocol
{
    public static class NodeProtocolIds
    {
        /// <summary>
        /// Used as the destination of broadcast requests, such as read-version discovery.
        /// </summary>
        public const byte BroadcastNode = 0xFF;

        public const byte BootModeDefaultNode = 1;

        public const ushort FuncAssignNode = 0x0100;
        public const ushort FuncAssignNodeResponse = 0x0200;
        public const ushort FuncModifyNodeBaud = 0x0101;

        public const ushort FuncWriteParam = 0x01A0;
        public const ushort FuncReadParam = 0x01A1;
        public const ushort FuncReadDefault = 0x01A2;
        public const ushort FuncReadMin = 0x01A3;
        public const ushort FuncReadMax = 0x01A4;
        public const ushort FuncReadAttribute = 0x01A5;
        public const ushort FuncWaveformControl = 0x01A6;
        public const ushort FuncWaveformCapture = 0x01A7;
        public const ushort FuncWaveformSetTrigger = 0x01A8;

        public const ushort FuncSoftReboot = 0x01B0;
        public const ushort FuncEraseFirmware = 0x01B1;
        public const ushort FuncUpgradeFirmware = 0x01B2;
        public const ushort FuncReadVersion = 0x01B3;

        public const ushort FuncDriverWriteNumber = 0x01AB;
        public const ushort FuncReadDriverModel = 0x01AC;
        public const ushort FuncDriverFactoryReset = 0x01A9;
        public const ushort FuncDriverParamSaveEeprom = 0x01AA;

        public const ushort FuncPositionControl = 0x110;
        public const ushort FuncSpeedControl = 0x111;
        public const ushort FuncTorqueControl = 0x112;
        public const ushort FuncOtherModeControl = 0x113;

        public const ushort FuncReadStatus1 = 0x120;
        public const ushort FuncClearAlarm = 0x121;

        public static uint BuildCanId(uint functionCode20, byte nodeId8)
        {
            // For example, function 0x01A1 sent to node 5 gives 0x01A105; any function-code bits
            // above 20 are dropped.
            return ((functionCode20 & 0xFFFFFu) << 8) | nodeId8;
        }

        public static void Split(uint canId, out uint functionCode20, out byte nodeId8)
        {
            functionCode20 = (canId >> 8) & 0xFFFFFu;
            nodeId8 = (byte)(canId & 0xFF);
        }

        public static uint ToResponseFunction(uint requestFunctionCode20)
        {
            // 0x01B3 becomes 0x02B3, and ToResponseFunction(0x0100) equals FuncAssignNodeResponse,
            // 0x0200; the mask wraps codes near the 20-bit limit.
            return (requestFunctionCode20 + 0x100u) & 0xFFFFFu;
        }

        public static uint BuildResponseCanId(uint requestFunctionCode20, byte responderNodeId8)
        {
            return BuildCanId(ToResponseFunction(requestFunctionCode20), responderNodeId8);
        }

        public static bool IsResponseFunction(uint functionCode20)
        {
            // Only codes 0x200 to 0x2FF count as replies, which are the codes derived from
            // requests 0x100 to 0x1FF.
            return functionCode20 >= 0x200 && functionCode20 <= 0x2FF;
        }
    }
}
