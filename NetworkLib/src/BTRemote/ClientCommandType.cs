namespace BTRemote
{
    /// <summary>
    /// The kinds of message a phone sends that become a RemoteCommand for the plugin.
    /// </summary>
    public enum ClientCommandType
    {
        ClientCmd_FormCommand,
        ClientCmd_FormMenuCommand,
        ClientCmd_SendComPort,
        ClientCmd_SendDataSource,
        ClientCmd_SendRemoteCommand,
        ClientCmd_ScreenshotComplete,
        ClientCmd_ScreenshotIni,
        ClientCmd_ScreenshotPacket,
        ClientCmd_TriggerMenuCommand
    }
}
