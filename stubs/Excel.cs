// Replacement for FlexFramework.Excel (the plug-in that reads .xlsx workbooks): reads the workbook's
// sheets, shared strings, inline strings and numbers with SharpZipLib's zip and System.Xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace FlexFramework.Excel
{
    public class WorkBook
    {
        Dictionary<string, WorkSheet> sheets = new Dictionary<string, WorkSheet>();

        public WorkBook(byte[] bytes)
        {
            using (ZipFile zip = new ZipFile(new MemoryStream(bytes)))
            {
                Dictionary<string, string> paths = new Dictionary<string, string>();
                List<string> shared = new List<string>();
                foreach (XmlElement rel in Load(zip, "xl/_rels/workbook.xml.rels").GetElementsByTagName("Relationship"))
                {
                    string target = rel.GetAttribute("Target");
                    string path = target.StartsWith("/") ? target.Substring(1) : "xl/" + target;
                    paths[rel.GetAttribute("Id")] = path;
                    if (rel.GetAttribute("Type").EndsWith("/sharedStrings"))
                    {
                        foreach (XmlElement si in Load(zip, path).GetElementsByTagName("si"))
                            shared.Add(Text(si));
                    }
                }

                string relNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
                foreach (XmlElement sheet in Load(zip, "xl/workbook.xml").GetElementsByTagName("sheet"))
                {
                    XmlDocument doc = Load(zip, paths[sheet.GetAttribute("id", relNs)]);
                    sheets[sheet.GetAttribute("name")] = new WorkSheet(doc, shared);
                }
            }
        }

        public WorkSheet this[string name]
        {
            get { return sheets[name]; }
        }

        static XmlDocument Load(ZipFile zip, string path)
        {
            XmlDocument doc = new XmlDocument();
            using (Stream stream = zip.GetInputStream(zip.GetEntry(path)))
            {
                doc.Load(stream);
            }
            return doc;
        }

        // The text of a shared or inline string: its <t> parts, without phonetic runs.
        internal static string Text(XmlElement element)
        {
            string text = "";
            foreach (XmlElement t in element.GetElementsByTagName("t"))
            {
                if (t.ParentNode.Name != "rPh")
                    text += t.InnerText;
            }
            return text;
        }
    }

    public class WorkSheet
    {
        public List<Row> Rows = new List<Row>();

        internal WorkSheet(XmlDocument doc, List<string> shared)
        {
            int width = 0;
            foreach (XmlElement r in doc.GetElementsByTagName("row"))
            {
                int index = int.Parse(r.GetAttribute("r")) - 1;
                while (Rows.Count <= index)
                    Rows.Add(new Row());
                Row row = Rows[index];
                foreach (XmlElement c in r.GetElementsByTagName("c"))
                {
                    int column = Column(c.GetAttribute("r"));
                    while (row.Count <= column)
                        row.Cells.Add(new Cell(""));
                    row.Cells[column] = new Cell(Value(c, shared));
                }
                width = Math.Max(width, row.Count);
            }
            foreach (Row row in Rows)
            {
                while (row.Count < width)
                    row.Cells.Add(new Cell(""));
            }
        }

        public int Count
        {
            get { return Rows.Count; }
        }

        public Row this[int i]
        {
            get { return Rows[i]; }
        }

        // "D7" -> 3
        static int Column(string reference)
        {
            int column = 0;
            foreach (char ch in reference)
            {
                if (!char.IsLetter(ch))
                    break;
                column = column * 26 + ch - 'A' + 1;
            }
            return column - 1;
        }

        static string Value(XmlElement c, List<string> shared)
        {
            string type = c.GetAttribute("t");
            if (type == "inlineStr")
                return WorkBook.Text((XmlElement)c.GetElementsByTagName("is")[0]);
            XmlNode v = c.GetElementsByTagName("v")[0];
            if (v == null)
                return "";
            if (type == "s")
                return shared[int.Parse(v.InnerText)];
            if (type == "" || type == "n")
                return double.Parse(v.InnerText, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            return v.InnerText;
        }
    }

    public class Row
    {
        internal List<Cell> Cells = new List<Cell>();

        public int Count
        {
            get { return Cells.Count; }
        }

        public Cell this[int j]
        {
            get { return Cells[j]; }
        }
    }

    public class Cell
    {
        string text;

        internal Cell(string text)
        {
            this.text = text;
        }

        public T Convert<T>()
        {
            return (T)System.Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
