/*
 * Reads the product's edition and OEM card from AppData.xml beside the executable through one
 * shared AppDataHandler. Each read of CriticalDetails builds a new CriticalDetails object that
 * starts at None for both values. It overwrites only the values named on the file's root element.
 * Nothing is cached, so a change to the file shows on the next read.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using AppDataHandler;
using CyreZo.CommonInterfaces;

namespace CyreZo.CommonInterfaces
{
	public enum ZMEdition
	{
		None,
		Space
	}

	public enum OEMCard
	{
		None,
		TreoBlazer
	}
}

namespace AppDataHandler
{
	/// <summary>
	/// The edition of the product and the OEM card it ships for.
	/// </summary>
	public class CriticalDetails
	{
		private ZMEdition edition = ZMEdition.None;
		private OEMCard oemFlag = OEMCard.None;

		public ZMEdition Edition
		{
			get{return edition;}
			set{edition = value;}
		}

		public OEMCard OEMFlag
		{
			get{return oemFlag;}
			set{oemFlag = value;}
		}
	}
}

namespace CyreZo
{
	/// <summary>
	/// Reads the application's settings from AppData.xml beside the program, e.g.
	/// &lt;AppData Edition="Space" OEMFlag="TreoBlazer"/&gt;.
	/// </summary>
	public class AppDataHandler
	{
		private static readonly AppDataHandler instance = new AppDataHandler();

		private AppDataHandler()
		{
		}

		public static AppDataHandler Instance
		{
			get
			{
				return instance;
			}
		}

		public CriticalDetails CriticalDetails
		{
			get
			{
				CriticalDetails details = new CriticalDetails();
				string path = Path.Combine(Application.StartupPath, "AppData.xml");
				// With no file, the result keeps None for both values.
				if(File.Exists(path))
				{
					XmlDocument document = new XmlDocument();
					// With no resolver, loading does not fetch external DTDs or entities.
					document.XmlResolver = null;
					document.Load(path);
					// A missing attribute keeps None. Enum.Parse is case-sensitive here, and text
					// it cannot parse throws out of the getter.
					if(document.DocumentElement.HasAttribute("Edition"))
						details.Edition = (ZMEdition)Enum.Parse(typeof(ZMEdition),
							document.DocumentElement.GetAttribute("Edition"));
					if(document.DocumentElement.HasAttribute("OEMFlag"))
						details.OEMFlag = (OEMCard)Enum.Parse(typeof(OEMCard),
							document.DocumentElement.GetAttribute("OEMFlag"));
				}
				return details;
			}
		}
	}
}
