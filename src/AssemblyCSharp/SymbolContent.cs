using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace AssemblyCSharp
{
	/// <summary>
	/// Symbol (point of interest) content.
	/// </summary>
	[Serializable]
	public class SymbolContent : DalvolixContent
	{
		/// <summary>
		/// Description and Services start non-null; Connections stays null until the server sends
		/// some.
		/// </summary>
		public SymbolContent()
		{
			Description = new MultiLangString();
			Services = new List<ServiceType>();
			Importance = 5;
		}

		public SymbolType SymbolType { get; set; }

		public MultiLangString Description { get; set; }

		public int? Capacity { get; set; }

		public int? Rating { get; set; }

		public int? Price { get; set; }

		public string Url { get; set; }

		/// <summary>
		/// Display weight from 1 (shown from furthest) to 10; see GetThresholdDistance.
		/// </summary>
		public int Importance { get; set; }

		public List<ServiceType> Services { get; set; }

		/// <summary>
		/// Connected objects by their server id and name. Binary only: XmlSerializer cannot
		/// write dictionaries.
		/// </summary>
		[XmlIgnore]
		public Dictionary<int, string> Connections { get; set; }

		/// <summary>
		/// The services as comma-separated names, e.g. "BarSnack,HotFood"; empty for none.
		/// </summary>
		public static string GetServicesAsString(List<ServiceType> services)
		{
			if (services == null || services.Count == 0)
			{
				return string.Empty;
			}
			var sb = new StringBuilder();
			foreach (ServiceType service in services)
			{
				if (sb.Length > 0)
				{
					sb.Append(',');
				}
				sb.Append(service.ToString());
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reads GetServicesAsString's form (names or numbers, any case, separated by commas,
		/// semicolons or spaces); throws on an unknown name.
		/// </summary>
		public static List<ServiceType> GetServicesListFromString(string services)
		{
			var list = new List<ServiceType>();
			if (string.IsNullOrEmpty(services))
			{
				return list;
			}
			foreach (string part in services.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				list.Add((ServiceType)Enum.Parse(typeof(ServiceType), part.Trim(), true));
			}
			return list;
		}
	}
}
