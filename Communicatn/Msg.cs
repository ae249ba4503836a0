namespace Communicatn
{
    /// <summary>
    /// 下发消息的类别（电机开、电机关、LED、默认），随每次发送传入
    /// </summary>
    public enum Msg
    {
        djy,
        djg,
        LED,
        MsgDefault
    }

    /// <summary>
    /// 校验
    /// </summary>
    public static class CRC
    {
        /// <summary>
        /// Modbus CRC-16（多项式0xA001，初值0xFFFF），返回2字节，低字节在前
        /// </summary>
        public static byte[] CRC16(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    // Reflected form: shift right and XOR 0xA001 whenever the bit shifted out is
                    // 1.
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            // Low byte first: a crc of 0x1234 gives {0x34, 0x12}.
            return new byte[] { (byte)crc, (byte)(crc >> 8) };
        }
    }
}
