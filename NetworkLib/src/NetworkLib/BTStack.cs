using System;

namespace NetworkLib
{
    /// <summary>
    /// The base of every phone-link stack (WiFi, COM port, the Bluetooth radios). A stack moves bytes;
    /// the engine (BTStack.Engine.cs) reads the phone's messages from them and answers through the
    /// send members the stack overrides.
    /// </summary>
    public abstract partial class BTStack
    {
        protected IBTController btController;
        protected bool clientConnected;
        protected ClientType clientType;

        public void SetClientType(ClientType type)
        {
            clientType = type;
        }

        public virtual bool Initialise()
        {
            return true;
        }

        public virtual bool Close()
        {
            return true;
        }

        public virtual unsafe bool SendMessage(byte* message, int length)
        {
            return false;
        }

        /// <summary>
        /// By default the bytes go through SendMessage(byte*, int).
        /// </summary>
        public virtual unsafe bool SendMessageManaged(byte[] message)
        {
            fixed (byte* p = message)
            {
                return SendMessage(p, message.Length);
            }
        }

        public virtual bool SendOk()
        {
            return SendMessageManaged(new byte[] { FrameStart, 0x00, 0x03 });
        }

        public virtual bool SendCommandOk(bool commandResult)
        {
            return SendMessageManaged(new byte[] { FrameStart, 0x00, 0x05, (byte)'T', (byte)(commandResult ? 1 : 0) });
        }

        public virtual bool SendBadRequest()
        {
            return SendMessageManaged(new byte[] { FrameStart, 0x00, 0x04, (byte)'B' });
        }

        public virtual void SetTransmitMTU(int value)
        {
        }

        /// <summary>
        /// The phone has gone: a stack tells the controller (ClientOffline) and waits for the next one.
        /// </summary>
        public virtual void CloseClientConnection()
        {
            btController.ClientOffline();
        }

        public virtual void Reboot()
        {
        }

        public virtual void SetPacketSize(int size)
        {
        }

        public virtual void SetFlowControl(bool value)
        {
        }

        public virtual void Suspend()
        {
        }

        public virtual void Resume()
        {
        }
    }
}
