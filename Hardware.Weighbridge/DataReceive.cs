/*
 * Declares a callback type that takes one received data string.
 */
namespace Hardware.Weighbridge
{
    public delegate void DataReceive(string redata);
}
