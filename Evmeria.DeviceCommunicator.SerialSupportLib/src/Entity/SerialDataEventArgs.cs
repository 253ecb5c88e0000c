/*
 * Event data that carries one block of bytes received over a serial connection.
 */
using System;

namespace Evmeria.DeviceCommunicator.SerialSupportLib.Entity
{
    public class SerialDataEventArgs : EventArgs
    {
        public byte[] Data;

        public SerialDataEventArgs(byte[] dataInByteArray)
        {
            // Keeps the caller's array as passed, so later changes to it show through Data.
            Data = dataInByteArray;
        }
    }
}
