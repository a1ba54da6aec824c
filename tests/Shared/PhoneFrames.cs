using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// The phone's messages in the wire format of NetworkLib/src/NetworkLib/BTStack.Engine.cs, for the
/// tests that play the phone over WiFi or Bluetooth.
/// </summary>
public static class PhoneFrames
{
    /// <summary>
    /// A frame: 0xA0, length, then each field (byte as is, string UTF-8 with 0, ushort 2 bytes, int 4 bytes).
    /// </summary>
    public static byte[] Frame(params object[] fields)
    {
        List<byte> payload = new List<byte>();
        foreach (object field in fields)
        {
            if (field is byte b) payload.Add(b);
            else if (field is char c) payload.Add((byte)c);
            else if (field is string s) payload.AddRange(Encoding.UTF8.GetBytes(s + "\0"));
            else if (field is ushort u) payload.AddRange(new[] { (byte)(u >> 8), (byte)u });
            else if (field is int i) payload.AddRange(new[] { (byte)(i >> 24), (byte)(i >> 16), (byte)(i >> 8), (byte)i });
        }
        int length = payload.Count + 3;
        return new byte[] { 0xA0, (byte)(length >> 8), (byte)length }.Concat(payload).ToArray();
    }

    public static byte[] Hello(string password, string device = "Nokia N95")
    {
        return Frame('H', password, device, "2.1", (byte)3, "MIDP-2.0", (ushort)240, (ushort)320, (ushort)320, (ushort)240);
    }
}
