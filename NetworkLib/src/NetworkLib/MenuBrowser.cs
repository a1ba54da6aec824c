/*
 * Serializes a profile menu item's data-bound strings, from its saved page index onward, into
 * byte-encoded menu entries appended to a buffer. A byte counter owned by the caller limits the
 * output. When an entry would cross the limit and paging is supported, one next-page entry is
 * inserted at this call's start position, the page index is saved for the next call, and the
 * remaining items are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NetworkLib
{
    public class MenuBrowser
    {
        /// <summary>
        /// Returns the number of entries written, counting any next-page entry, or 0 when PageIndex
        /// is not below the item count; *numBytesLoaded keeps growing across calls.
        /// </summary>
        public static unsafe int LoadMenuItems(EvriNo.RemoteProfiles.ProfileMenuItem menuItem, List<byte> menuData, int menuDataStartPos, EvriNo.RemoteProfiles.MenuOutputType menuOutType, int* numBytesLoaded, bool isNextPageCmndSupported, bool subMenuMore)
        {
            byte[] btsArray;
            byte optByte;

            int numCmndsAdded = 0;

            // Every regular entry in this call carries this byte: selection 0, list 1, paged list
            // 2 or 5, undefined 3.
            switch (menuOutType)
            {
                case EvriNo.RemoteProfiles.MenuOutputType.MenuSelection:
                    optByte = 0;
                    break;
                case EvriNo.RemoteProfiles.MenuOutputType.MenuList:
                    optByte = 1;
                    break;
                case EvriNo.RemoteProfiles.MenuOutputType.MenuPagedList:
                    optByte = subMenuMore ? (byte)5 : (byte)2;
                    break;
                case EvriNo.RemoteProfiles.MenuOutputType.Undefined:
                    optByte = 3;
                    break;
                default:
                    optByte = 0;
                    break;
            }

            const int MAX_MENU_DATA_LEN = 8184;

            int menuLen;

            int nextPgBytesLen = System.Text.Encoding.UTF8.GetBytes(nextPageMssg).Length;
            
            // With the default 13-byte message the guard is 8184 - 13 = 8171.
            int guard = MAX_MENU_DATA_LEN - nextPgBytesLen; //if the end of list is reached, guarantee that it tries to add the next/more command, at the end

            bool isNextPgCmndEnabled = false;

            int index;
            int textPos;
            int insertPos;

            index = menuItem.PageIndex;

            if (index < menuItem.DataBoundItems.Count)
            {
                do
                {
                    btsArray = System.Text.Encoding.UTF8.GetBytes(menuItem.DataBoundItems[index]);

                    int commandsz = btsArray.Length;

                    // Uses the untruncated length: with 8160 bytes loaded, a 6-byte item gives
                    // 8160 + 6 + 6 = 8172 >= 8171 and does not fit.
                    if (*numBytesLoaded + commandsz + 6 >= guard)
                    {
                        //The item doesn't fit; add the next page command once, if supported
                        if (isNextPgCmndEnabled || !isNextPageCmndSupported)
                        {
                            // Without paging support only this item is skipped, so later shorter
                            // items may still fit.
                            ++index;
                            continue;
                        }
                        isNextPgCmndEnabled = true;

                        optByte = 4;
                        // The next call resumes from the first item that did not fit.
                        menuItem.PageIndex = index;
                        menuItem.PageIndexList.Add(index);
 
                        
                        menuData.Insert(menuDataStartPos, 96); //List objects are allowed to grow and shrink

                        // The next-page entry lands before this call's earlier entries, with
                        // option byte 4 and the menu's own command ID.
                        insertPos = menuDataStartPos + 1;
                        btsArray = System.Text.Encoding.UTF8.GetBytes(nextPageMssg);
                        menuLen = btsArray.Length;
                        textPos = 0;
                        if (0 < menuLen)
                        {
                            if (menuLen > 99)
                            {
                                menuLen = 99;
                            }
                            do
                            {
                               menuData.Insert(insertPos, btsArray[textPos]);
                               insertPos++;
                               textPos++;
                            } while (textPos < menuLen);
                        }
                        menuData.Insert(insertPos++, 0);
                        menuData.Insert(insertPos++, 4);
                        menuData.Insert(insertPos++, (byte)(menuItem.MenuCommandID >> 8));
                        menuData.Insert(insertPos++, (byte)menuItem.MenuCommandID);
                        menuData.Insert(insertPos, 97);
                        ++numCmndsAdded;
                        *numBytesLoaded += btsArray.Length + 6;
                        ++index;
                        continue;
                    }
                    else if (isNextPgCmndEnabled)
                    {
                        // Once the next-page entry exists, every remaining item is dropped.
                        ++index;
                        continue;
                    }

                    //Regular case - add collection to menu
                    menuData.Add(96);
                                  
                    // An entry is 96, the text, 0, the option byte, two ID bytes and 97, so "Play"
                    // takes 4 + 6 = 10 bytes.
                    menuLen = btsArray.Length;

                    // Text is capped at 99 bytes, so one entry is at most 105 bytes.
                    if (menuLen > 99)
                    {
                        menuLen = 99;
                    }
                    textPos = 0;
                    if (0 < menuLen)
                    {
                        do
                        {
                            menuData.Add(btsArray[textPos]);
                            textPos++;
                        } while (textPos < menuLen);
                    }
                    menuData.Add(0);
                    menuData.Add(optByte);
                    // High byte first: command ID 0x0123 is written as 0x01, 0x23.
                    menuData.Add((byte)(menuItem.MenuCommandID >> 8));
                    menuData.Add((byte)(menuItem.MenuCommandID));
                    menuData.Add(97);
                    ++numCmndsAdded;
                    *numBytesLoaded += (menuLen + 6); //Num used bytes,menu string length,menu string terminating null,command list end marker,sz bytes
                    ++index;
                }   while (index < menuItem.DataBoundItems.Count);
            }
            return numCmndsAdded;            
        }

        /// <summary>
        /// Each call derives the guard from this string's UTF-8 length.
        /// </summary>
        public static string nextPageMssg = "  Next page >";
    }
}
