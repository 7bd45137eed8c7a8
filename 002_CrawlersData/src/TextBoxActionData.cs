/*
 * Describes a text pop-up action made of pages. After the base type tag, Save writes a one-byte
 * page count and then each page as a two-byte length plus its text. Load reads the same layout
 * back into the private pages list, which AddPage, the indexer and Count expose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CrawlersData
{
    /// <summary>
    /// This class is the action used for telling the front-end to display a text pop-up.
    /// VERSIONS
    ///  0 - The beginning
    /// </summary>
    public class TextBoxActionData : ActionData
    {
        public const ushort CURRENT_VERSION = 0;

        private List<Page> pages = new List<Page>();

        public TextBoxActionData()
        {
            actionType = ActionType.TextBox;
        }

        public override void Save(QualaFen.BinaryStreamWriter writer)
        {
            base.Save(writer);

            // The page count is one byte, so at most 255 pages can be stored.
            writer.Write((byte)pages.Count);
            foreach (var page in pages)
            {
                page.Save(writer);
            }
        }

        public static new ActionData Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
        {
            TextBoxActionData textData = new TextBoxActionData();

            byte pageCount = reader.ReadByte();
            for (byte i = 0; i < pageCount; ++i)
            {
                textData.pages.Add(Page.Load(reader, loadedVersion));
            }

            return textData;
        }

        public void AddPage(Page page)
        {
            pages.Add(page);
        }

        //indexers
        public Page this[int index]
        {
            get
            {
                // Getting an index outside the list throws, unlike the setter.
                return pages[index];
            }
            set
            {
                // Any index at or past the end appends instead of placing, so setting index 5 on a
                // two-page box adds the value as page index 2.
                if (index >= pages.Count)
                {
                    pages.Add(value);
                }
                else
                {
                    pages[index] = value;
                }
            }
        }

        //properties
        public int Count
        {
            get
            {
                return pages.Count;
            }
        }

        //subclasses
        public class Page
        {
            public Page(string text)
            {
                PageText = text;
            }

            public void Save(QualaFen.BinaryStreamWriter writer)
            {
                //text
                writer.Write((ushort)PageText.Length);
                writer.Write(PageText);
            }

            public static Page Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
            {
                // This length matches the ushort length Save writes before the text.
                ushort strLen = reader.ReadUShort();
                return new Page(reader.ReadString(strLen));
            }

            public string PageText { get; set; }
        }
    }
}
