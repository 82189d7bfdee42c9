// Part of the front-end stand-in (see SDK.cs): a skin form as the plug-ins reach it.
using System.Collections.Generic;

namespace RoadRunner
{
    /// <summary>
    /// A skin form: its name, its preset list (rows and selected row) and its keyboard text.
    /// </summary>
    public class Form
    {
        public Form(string tag)
        {
            Tag = tag;
        }

        public string Tag { get; }

        public bool IsShowPL
        {
            get { return true; }
        }

        public int PLValue { get; set; } = -1;

        public string OskText { get; set; } = "";

        public List<string> Rows { get; } = new List<string>();

        public void PLClear()
        {
            Rows.Clear();
        }

        public void PLAddItem(string item)
        {
            Rows.Add(item);
        }

        public void PLCenterList()
        {
        }
    }
}
