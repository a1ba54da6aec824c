namespace NetworkLib
{
    /// <summary>
    /// The link a phone is connected over.
    /// </summary>
    public enum ClientType
    {
        WiFi,
        BT_CLNT_COMPORT,
        BT_CLNT_AUTO
    }
}
