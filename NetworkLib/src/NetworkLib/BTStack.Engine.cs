/*
 * The phone-link engine: reads the phone's messages from the bytes a stack hands it and answers each.
 *
 * Frame (both ways): 0xA0, big-endian u16 length counting the 3 header bytes, payload.
 * PC fixed replies: OK = A0 00 03; command result = A0 00 05 'T' 1|0; bad request = A0 00 04 'B'.
 * Phone payload: a kind byte, then fields. Strings are UTF-8 ending in 0; numbers are big-endian u16
 * unless noted, data values s32. Every phone message gets one reply frame, except 'X'.
 *   'H' hello: password, device, client version, release (u8 1-4), MIDP version, width and height
 *       portrait, width and height landscape -> 'T' 1 (ClientConnected) or 'T' 0 (wrong password)
 *   'P' ping -> OK            'X' closing -> no reply, the session ends
 *   'L' profile list -> long reply 'L': count, names
 *   'R' profile: name -> long reply 'R' (below), 'T' 0 if unknown
 *   'M' menu page: menu, item, page -> long reply 'M': the page's MenuBrowser records (page 0 starts
 *       again, page n starts where page n-1 stopped), 'T' 0 if unknown
 *   'N' next packet of the current long reply ('B' if none)
 *   0x10 + ClientCommandType: profile, then code (all kinds but SendDataSource);
 *       FormMenuCommand: + menu, item; TriggerMenuCommand: + menu, item, context menu index and item
 *       index; SendDataSource: data ID, data (s32) -> 'T' 1 (CommandReceived)
 * A long reply goes in packets of at most GetPacketSize() bytes: kind, more (u8, 1 = ask with 'N'),
 * the next slice of the body. Before an accepted hello only 'H', 'P' and 'X' are served ('T' 0).
 * Profile body: name, type (u8), close key, landscape (u8); controls: count, each kind (u8: 1 button,
 * 2 text box, 3 progress bar, 4 image, 5 other), name, x, y, width, height, border width, then
 * button: code, text; text box: text; progress bar: data source ID, value; image: image ID;
 * dialogs: count, each type (u8), name, launch code, close code, title, text;
 * menus: count, each name, launch, close and search codes, items (below);
 * items: count, each name, command ID, output type (u8), sub-items.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BTRemote;
using EvriNo.RemoteProfiles;

namespace NetworkLib
{
    public abstract partial class BTStack
    {
        public const byte FrameStart = 0xA0;
        private const byte FirstCommandKind = 0x10;

        private readonly List<byte> received = new List<byte>();
        private readonly object engineLock = new object();
        private byte pendingKind;
        private byte[] pendingBody;
        private int pendingPos;

        /// <summary>
        /// Hands bytes read from the phone to the engine. A partial message is kept until the rest
        /// arrives. Returns false when the bytes held only part of a message: nothing was answered,
        /// so the stack must read again.
        /// </summary>
        public bool ProcessMessage(byte[] data, int length)
        {
            bool handled = false;
            lock (engineLock)
            {
                for (int i = 0; i < length; i++)
                    received.Add(data[i]);

                while (received.Count >= 3)
                {
                    int frameLength = (received[1] << 8) | received[2];
                    if (received[0] != FrameStart || frameLength < 4)
                    {
                        received.Clear();
                        SendBadRequest();
                        return true;
                    }
                    if (received.Count < frameLength)
                        break;

                    byte[] frame = received.GetRange(0, frameLength).ToArray();
                    received.RemoveRange(0, frameLength);
                    HandleMessage(frame);
                    handled = true;
                }
            }
            return handled;
        }

        public unsafe bool ProcessMessage(byte* data, int length)
        {
            byte[] copy = new byte[length];
            for (int i = 0; i < length; i++)
                copy[i] = data[i];
            return ProcessMessage(copy, length);
        }

        /// <summary>
        /// The phone has gone (link closed or silent): ends the session and calls CloseClientConnection.
        /// </summary>
        public void ClientGone()
        {
            lock (engineLock)
            {
                clientConnected = false;
                received.Clear();
                pendingBody = null;
            }
            CloseClientConnection();
        }

        private void HandleMessage(byte[] frame)
        {
            byte kind = frame[3];
            Fields fields = new Fields(frame);
            try
            {
                switch (kind)
                {
                    case (byte)'H':
                        Hello(fields);
                        return;
                    case (byte)'P':
                        SendOk();
                        return;
                    case (byte)'X':
                        ClientGone();
                        return;
                }

                bool known = kind == 'L' || kind == 'R' || kind == 'M' || kind == 'N'
                    || (kind >= FirstCommandKind && kind <= FirstCommandKind + (int)ClientCommandType.ClientCmd_TriggerMenuCommand);
                if (!known)
                    SendBadRequest();
                else if (!clientConnected)
                    SendCommandOk(false);
                else if (kind == 'L')
                    SendLongReply(kind, ProfileListBody());
                else if (kind == 'R')
                    SendProfile(fields.Text());
                else if (kind == 'M')
                    SendMenuPage(fields.Text(), fields.Text(), fields.U16());
                else if (kind == 'N')
                    SendNextPacket();
                else
                    Command((ClientCommandType)(kind - FirstCommandKind), fields);
            }
            catch (FormatException)
            {
                SendBadRequest();
            }
        }

        private void Hello(Fields fields)
        {
            string password = fields.Text();
            ClientDetails details = new ClientDetails();
            details.DeviceName = fields.Text();
            details.MidletVersion = fields.Text();
            details.MidletReleaseType = fields.U8();
            details.MIDPVersion = fields.Text();
            details.ScreenWidthPortrait = fields.U16();
            details.ScreenHeightPortrait = fields.U16();
            details.ScreenWidthLandscape = fields.U16();
            details.ScreenHeightLandscape = fields.U16();

            if (btController.IsPasswordEnabled() && password != btController.GetPassword())
            {
                clientConnected = false;
                btController.StackMessage("Client refused: wrong password");
                SendCommandOk(false);
                return;
            }
            clientConnected = true;
            btController.ClientConnected(details);
            SendCommandOk(true);
        }

        private void Command(ClientCommandType type, Fields fields)
        {
            string profile = fields.Text();
            RemoteCommand command;
            switch (type)
            {
                case ClientCommandType.ClientCmd_FormMenuCommand:
                    command = new RemoteCommand(profile, type, fields.U16(), fields.Text(), fields.Text());
                    break;
                case ClientCommandType.ClientCmd_SendDataSource:
                    command = new RemoteCommand(profile, type, fields.U16(), fields.S32());
                    break;
                case ClientCommandType.ClientCmd_TriggerMenuCommand:
                    command = new RemoteCommand(profile, type, fields.U16(), fields.Text(), fields.Text(), fields.U16(), fields.U16());
                    break;
                default:
                    command = new RemoteCommand(profile, type, fields.U16());
                    break;
            }
            btController.CommandReceived(command);
            SendCommandOk(true);
        }

        private byte[] ProfileListBody()
        {
            List<string> names = btController.GetProfileList() ?? new List<string>();
            List<byte> body = new List<byte>();
            PutU16(body, names.Count);
            foreach (string name in names)
                PutText(body, name);
            return body.ToArray();
        }

        private void SendProfile(string profileName)
        {
            byte[] body = ProfileBody(profileName);
            if (body == null)
                SendCommandOk(false);
            else
                SendLongReply((byte)'R', body);
        }

        private void SendMenuPage(string menuName, string itemName, int page)
        {
            ProfileMenuItem item = FindMenuItem(menuName, itemName);
            if (item == null || page > item.PageIndexList.Count)
            {
                SendCommandOk(false);
                return;
            }
            SendLongReply((byte)'M', LoadMenuPage(item, page));
        }

        /// <summary>
        /// Page n starts where page n-1 stopped (MenuBrowser records it in PageIndexList).
        /// </summary>
        private static unsafe byte[] LoadMenuPage(ProfileMenuItem item, int page)
        {
            lock (item.DataBoundItemsAccess ?? item)
            {
                item.PageIndex = page == 0 ? 0 : item.PageIndexList[page - 1];
                item.PageIndexList.RemoveRange(page, item.PageIndexList.Count - page);
                List<byte> data = new List<byte>();
                int loaded = 0;
                MenuBrowser.LoadMenuItems(item, data, 0, item.MenuOutput, &loaded, true,
                    item.SubMenu != null && item.SubMenu.Count > 0);
                return data.ToArray();
            }
        }

        /// <summary>
        /// The item of that name in the active profile's menu of that name, at any depth.
        /// </summary>
        protected virtual ProfileMenuItem FindMenuItem(string menuName, string itemName)
        {
            RemoteProfile profile = btController.GetActiveProfile();
            if (profile == null || profile.Menus == null)
                return null;
            foreach (ProfileMenu menu in profile.Menus)
            {
                if (menu.Name == menuName)
                {
                    ProfileMenuItem item = FindItem(menu.MenuItems, itemName);
                    if (item != null)
                        return item;
                }
            }
            return null;
        }

        private static ProfileMenuItem FindItem(List<ProfileMenuItem> items, string itemName)
        {
            if (items == null)
                return null;
            foreach (ProfileMenuItem item in items)
            {
                if (item.Name == itemName)
                    return item;
                ProfileMenuItem found = FindItem(item.SubMenu, itemName);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The profile sized for the phone, made the active one; null if the host has none of that name.
        /// </summary>
        private byte[] ProfileBody(string profileName)
        {
            RemoteProfile profile = btController.GetRemoteProfile(profileName);
            if (profile == null || profile.ProfileName != profileName)
                return null;
            profile.ProfileActive = true;

            List<byte> body = new List<byte>();
            PutText(body, profile.ProfileName);
            body.Add((byte)profile.ProfileType);
            PutU16(body, profile.CloseProfileKey);
            body.Add((byte)(profile.Landscape ? 1 : 0));

            List<ControlDescriptor> controls = profile.ControlDescriptors ?? new List<ControlDescriptor>();
            PutU16(body, controls.Count);
            foreach (ControlDescriptor control in controls)
            {
                ButtonDescriptor button = control as ButtonDescriptor;
                TextBoxDescriptor textBox = control as TextBoxDescriptor;
                ProgressBarDescriptor progressBar = control as ProgressBarDescriptor;
                ImageDescriptor image = control as ImageDescriptor;
                body.Add((byte)(button != null ? 1 : textBox != null ? 2 : progressBar != null ? 3 : image != null ? 4 : 5));
                PutControl(body, control);
                if (button != null)
                {
                    PutU16(body, button.CommandCode);
                    PutText(body, button.Text);
                }
                else if (textBox != null)
                    PutText(body, textBox.Text);
                else if (progressBar != null)
                {
                    PutU16(body, progressBar.DataSourceID);
                    PutU16(body, progressBar.ProgressValue);
                }
                else if (image != null)
                    PutU16(body, image.ImageID);
            }

            List<ProfileDialog> dialogs = profile.Dialogs ?? new List<ProfileDialog>();
            PutU16(body, dialogs.Count);
            foreach (ProfileDialog dialog in dialogs)
            {
                body.Add((byte)dialog.DialogType);
                PutText(body, dialog.ControlName);
                PutU16(body, dialog.DialogLaunchCode);
                PutU16(body, dialog.DialogCloseCode);
                PutText(body, dialog.Title);
                PutText(body, dialog.Text);
            }

            List<ProfileMenu> menus = profile.Menus ?? new List<ProfileMenu>();
            PutU16(body, menus.Count);
            foreach (ProfileMenu menu in menus)
            {
                PutText(body, menu.Name);
                PutU16(body, menu.MenuLaunchCode);
                PutU16(body, menu.MenuCloseCode);
                PutU16(body, menu.MenuSearchCode);
                PutItems(body, menu.MenuItems);
            }
            return body.ToArray();
        }

        private static void PutControl(List<byte> body, ControlDescriptor control)
        {
            PutText(body, control.ControlName);
            PutU16(body, control.XLocation);
            PutU16(body, control.YLocation);
            PutU16(body, control.Width);
            PutU16(body, control.Height);
            PutU16(body, control.BorderWidth);
        }

        private static void PutItems(List<byte> body, List<ProfileMenuItem> items)
        {
            items = items ?? new List<ProfileMenuItem>();
            PutU16(body, items.Count);
            foreach (ProfileMenuItem item in items)
            {
                PutText(body, item.Name);
                PutU16(body, item.MenuCommandID);
                body.Add((byte)item.MenuOutput);
                PutItems(body, item.SubMenu);
            }
        }

        private void SendLongReply(byte kind, byte[] body)
        {
            pendingKind = kind;
            pendingBody = body;
            pendingPos = 0;
            SendNextPacket();
        }

        private void SendNextPacket()
        {
            if (pendingBody == null)
            {
                SendBadRequest();
                return;
            }
            // 3 header bytes, kind and more
            int count = Math.Min(btController.GetPacketSize() - 5, pendingBody.Length - pendingPos);
            bool more = pendingPos + count < pendingBody.Length;
            byte[] frame = new byte[count + 5];
            frame[0] = FrameStart;
            frame[1] = (byte)(frame.Length >> 8);
            frame[2] = (byte)frame.Length;
            frame[3] = pendingKind;
            frame[4] = (byte)(more ? 1 : 0);
            Array.Copy(pendingBody, pendingPos, frame, 5, count);
            pendingPos += count;
            if (!more)
                pendingBody = null;
            SendMessageManaged(frame);
        }

        private static void PutU16(List<byte> body, int value)
        {
            body.Add((byte)(value >> 8));
            body.Add((byte)value);
        }

        private static void PutText(List<byte> body, string text)
        {
            if (text != null)
                body.AddRange(Encoding.UTF8.GetBytes(text));
            body.Add(0);
        }

        /// <summary>
        /// Reads a message's fields in order; a field that runs past the end is a FormatException.
        /// </summary>
        private class Fields
        {
            private readonly byte[] frame;
            private int pos = 4;

            public Fields(byte[] frame)
            {
                this.frame = frame;
            }

            public int U8()
            {
                Need(1);
                return frame[pos++];
            }

            public int U16()
            {
                Need(2);
                pos += 2;
                return (frame[pos - 2] << 8) | frame[pos - 1];
            }

            public int S32()
            {
                Need(4);
                pos += 4;
                return (frame[pos - 4] << 24) | (frame[pos - 3] << 16) | (frame[pos - 2] << 8) | frame[pos - 1];
            }

            public string Text()
            {
                int end = Array.IndexOf(frame, (byte)0, pos);
                if (end < 0)
                    throw new FormatException("unterminated text");
                string text = Encoding.UTF8.GetString(frame, pos, end - pos);
                pos = end + 1;
                return text;
            }

            private void Need(int count)
            {
                if (pos + count > frame.Length)
                    throw new FormatException("message too short");
            }
        }
    }
}
