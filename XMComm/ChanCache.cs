/*
 * Keeps an in-memory list of channel entries, each a two-string array of channel number and name,
 * and saves it as XML under the user's application-data folder. The constructor loads that file.
 * Add and the indexer setter mark the list changed, and Save writes the file only while a change
 * is pending. Read and Save use the same path, so a new instance starts with what the last Save
 * wrote.
 */
using System;
using System.Collections;

namespace XMComm
{
	internal class ChanCache
	{
		/// <summary>
		/// Each entry is a string[] whose element 0 is the channel number text and element 1 the
		/// name, and Save and Read rely on this layout.
		/// </summary>
		private ArrayList Cache;
		private bool	  Changed;

		public ChanCache()
		{
			Cache	= new ArrayList(255);
			Changed = false;	

			// Loading here means a new cache starts with whatever was last saved, or empty if no
			// file exists or it cannot be read.
			Read();		
		}

		public void Clear()
		{
			Cache.Clear();
		}
		public void Add(string[] chanData)
		{
			Changed = true;
			Cache.Add(chanData);
		}

		public int Count
		{
			get
			{
				return Cache.Count;
			}
		}

		/// <summary>
		/// Compares text, so channel 7 matches "7" but not "07"; returns the first matching index
		/// or -1.
		/// </summary>
		public int ChannelPresent(int Channel)
		{
			string[] data;

			if(Cache.Count == 0)
				return -1;

			for(int i = 0; i < Cache.Count; i++)
			{
				data = (string[])Cache[i];
				if(data[0] == Channel.ToString())
					return i;
			}

			return -1;
		}

		public string[] this[int index]
		{
			get
			{
				if(index >= 0 && Cache.Count > index)
				{
					return (string[])Cache[index];
				}
				else
				{
					return null;
				}
			}
			set 
			{
				if(index >= 0 && Cache.Count > index)
				{
					Cache[index] = value;
				}

				Changed = true;
			}
		}

		public void Save()
		{
			// When nothing has changed, the file is left untouched.
			if(Changed)
			{
				try
				{
					string DataPath = Environment.GetFolderPath(
						Environment.SpecialFolder.ApplicationData) + @"\MJSGadgets\XMComm";
					string DataFile = DataPath + @"\ChannelCache.xml";

					if(!System.IO.Directory.Exists(DataPath))
						System.IO.Directory.CreateDirectory(DataPath);

					using System.Xml.XmlTextWriter xw = new System.Xml.XmlTextWriter(DataFile,null);
					xw.Formatting = System.Xml.Formatting.Indented;
		 
					xw.WriteStartDocument();
					xw.WriteStartElement("XMChannels"); //start the new section
					foreach(string[] ChanData in Cache)
					{
						xw.WriteElementString("CNum",ChanData[0]);
						xw.WriteElementString("CName",ChanData[1]);
					}

					xw.WriteEndElement();
					xw.WriteEndDocument();

					xw.Flush();
					xw.Close();
				}
				catch
				{
				}
				finally
				{
					// Reset even when writing fails, so a failed save is not retried until another
					// change is made.
					Changed = false;
				}
			}
		}

		public void Read()
		{
			string CNum			 = "";
			string CName		 = "";

			Cache.Clear();
			try
			{
				string DataFile = Environment.GetFolderPath(
					Environment.SpecialFolder.ApplicationData) + 
					@"\MJSGadgets\XMComm\ChannelCache.xml";

				if(System.IO.File.Exists(DataFile))
				{
					using System.Xml.XmlTextReader xr = new System.Xml.XmlTextReader(DataFile);
					// A null resolver stops the reader from fetching external resources named in
					// the file.
					xr.XmlResolver = null;
					while (xr.Read()) 
					{
						if (xr.NodeType == System.Xml.XmlNodeType.Element) 
						{
							if(xr.Name == "CNum")
								CNum = xr.ReadElementString();

							if(xr.Name == "CName")
							{
								CName = xr.ReadElementString();
									// Each CName is paired with the most recent CNum read before
									// it.
									Cache.Add(new string[]{CNum, CName});
							}
						}
					}

					xr.Close();
				}
			}
			catch
			{
				// A read error discards any partly loaded entries.
				Cache.Clear();
			}
		}

	}
}
