/*
 * Tests MenuBrowser.LoadMenuItems, which appends one record per item of a menu to a byte list and
 * reports how many records it added. Record builds the expected bytes, and the tests cover the
 * option byte, the 99-byte text limit, resuming from PageIndex, and the page budget. When not
 * everything fits and next pages are allowed, the call adds a next-page record at the front and
 * stores where the next page starts in PageIndex and PageIndexList.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvriNo.RemoteProfiles;
using NetworkLib;
using Xunit;

namespace NetworkLib.Tests
{
    public class MenuBrowserTests
    {
        /// <summary>
        /// LoadMenuItems takes the running byte count as an int*, and a ref parameter's address
        /// cannot be taken. The value is therefore copied into a local, passed by address, and
        /// written back. The start offset is the list's current length.
        /// </summary>
        static unsafe int Load(ProfileMenuItem item, List<byte> data, MenuOutputType type, ref int loaded, bool nextPage = true, bool more = false)
        {
            int n = loaded;
            int added = MenuBrowser.LoadMenuItems(item, data, data.Count, type, &n, nextPage, more);
            loaded = n;
            return added;
        }

        static byte[] Record(string text, byte option, int commandId)
        {
            // Record layout: byte 96, UTF-8 text, a NUL, the option byte, the command id high byte
            // then low byte, then byte 97. That is the text length plus 6, so "x" gives 7 bytes
            // and 94 characters give 100.
            return new byte[] { 96 }.Concat(Encoding.UTF8.GetBytes(text)).Concat(new byte[] { 0, option, (byte)(commandId >> 8), (byte)commandId, 97 }).ToArray();
        }

        [Fact]
        public void EachItemBecomesOneRecordWithTheOptionByteOfItsListType()
        {
            ProfileMenuItem item = new ProfileMenuItem("Albums") { MenuCommandID = 0x1234, DataBoundItems = new List<string> { "Abbey Road", "Kind of Blue" } };
            List<byte> data = new List<byte>();
            int loaded = 0;

            Assert.Equal(2, Load(item, data, MenuOutputType.MenuList, ref loaded));

            Assert.Equal(Record("Abbey Road", 1, 0x1234).Concat(Record("Kind of Blue", 1, 0x1234)), data);
            // The counter ends equal to the list length because it started at 0 on an empty list.
            Assert.Equal(data.Count, loaded);
        }

        [Theory]
        [InlineData(MenuOutputType.MenuSelection, false, 0)]
        [InlineData(MenuOutputType.MenuPagedList, false, 2)]
        [InlineData(MenuOutputType.MenuPagedList, true, 5)]
        [InlineData(MenuOutputType.Undefined, false, 3)]
        [InlineData(MenuOutputType.Command, false, 0)]
        public void OptionByteFollowsTheOutputType(MenuOutputType type, bool more, byte option)
        {
            ProfileMenuItem item = new ProfileMenuItem("m") { MenuCommandID = 7, DataBoundItems = new List<string> { "x" } };
            List<byte> data = new List<byte>();
            int loaded = 0;
            // With more set, a paged list's option is 5 instead of 2. Selection and Command both
            // use 0.
            Load(item, data, type, ref loaded, true, more);
            Assert.Equal(Record("x", option, 7), data);
        }

        [Fact]
        public void TextIsCutTo99BytesAndLoadingResumesFromPageIndex()
        {
            ProfileMenuItem item = new ProfileMenuItem("m") { MenuCommandID = 1, DataBoundItems = new List<string> { "skipped", new string('a', 120) } };
            // PageIndex 1 skips "skipped", so only the 120-character item is loaded.
            item.PageIndex = 1;
            List<byte> data = new List<byte> { 0xEE };
            // The counter starts at 1 to count the 0xEE byte already in the list, and the new
            // bytes are added after it.
            int loaded = 1;

            Assert.Equal(1, Load(item, data, MenuOutputType.MenuList, ref loaded));

            Assert.Equal(new byte[] { 0xEE }.Concat(Record(new string('a', 99), 1, 1)), data);
            // 99 bytes of text plus 6 makes a 105-byte record, on top of the existing 1.
            Assert.Equal(1 + 105, loaded);
        }

        [Fact]
        public void AFullPageGetsTheNextPageRecordOnceAtItsStartAndRemembersWhereToResume()
        {
            // 100 items of 94 bytes: a record is 100 bytes, and 81 records stay under the page budget.
            List<string> items = Enumerable.Range(0, 100).Select(i => i.ToString("D2") + new string('x', 92)).ToList();
            ProfileMenuItem item = new ProfileMenuItem("m") { MenuCommandID = 0x0102, DataBoundItems = items };
            List<byte> data = new List<byte>();
            int loaded = 0;

            int added = Load(item, data, MenuOutputType.MenuPagedList, ref loaded);

            byte[] next = Record(MenuBrowser.nextPageMssg, 4, 0x0102);
            // The next-page record counts in the returned number: 81 items plus 1.
            Assert.Equal(81 + 1, added);
            Assert.Equal(next.Length + 81 * 100, data.Count);
            Assert.Equal(next, data.Take(next.Length));
            Assert.Equal(Record(items[80], 2, 0x0102), data.Skip(data.Count - 100));
            Assert.Equal(Record(items[0], 2, 0x0102), data.Skip(next.Length).Take(100));
            // PageIndex now points at the first item that did not fit, and PageIndexList has
            // recorded that start.
            Assert.Equal(81, item.PageIndex);
            Assert.Equal(new List<int> { 81 }, item.PageIndexList);
            Assert.Equal(data.Count, loaded);

            // the next page starts at the first item that did not fit
            List<byte> page2 = new List<byte>();
            int loaded2 = 0;
            // 100 - 81 = 19 items remain. They all fit, so no next-page record comes first and
            // page2 starts with items[81].
            Assert.Equal(19, Load(item, page2, MenuOutputType.MenuPagedList, ref loaded2));
            Assert.Equal(Record(items[81], 2, 0x0102), page2.Take(100));
        }

        [Fact]
        public void WithoutNextPageSupportItemsThatDoNotFitAreDropped()
        {
            List<string> items = Enumerable.Range(0, 100).Select(i => new string('y', 94)).ToList();
            ProfileMenuItem item = new ProfileMenuItem("m") { MenuCommandID = 3, DataBoundItems = items };
            List<byte> data = new List<byte>();
            int loaded = 0;

            // With next pages disallowed, the same 81 records of 100 bytes fit and the other 19
            // are left out. PageIndex is not moved.
            Assert.Equal(81, Load(item, data, MenuOutputType.MenuList, ref loaded, nextPage: false));
            Assert.Equal(8100, data.Count);
            Assert.Equal(0, item.PageIndex);
        }
    }
}
