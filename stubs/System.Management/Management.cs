// Stand-in for WMI (System.Management), which Mono does not implement. Only what
// CommonUtil.Machin calls: Win32_ComputerSystemProduct (name, identifyingnumber, uuid) and
// Win32_BaseBoard (SerialNumber), read from the machine's DMI identity files in sysfs, and
// empty where one cannot be read; Win32_ComputerSystem (name), the machine's host name.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
	public class ObjectQuery
	{
		public string QueryString { get; set; }
	}

	public class ManagementObjectSearcher
	{
		public ObjectQuery Query { get; } = new ObjectQuery();

		public ManagementObjectSearcher()
		{
		}

		/// <summary>
		/// The scope is ignored, unlike System.Management, which queries that namespace.
		/// </summary>
		public ManagementObjectSearcher(string scope, string queryString)
		{
			Query.QueryString = queryString;
		}

		public ManagementObjectCollection Get()
		{
			var items = new List<ManagementObject>();
			string wmiClass = Regex.Match(Query.QueryString ?? "", @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
			if (wmiClass.Equals("Win32_ComputerSystemProduct", StringComparison.OrdinalIgnoreCase))
			{
				items.Add(new ManagementObject { ["name"] = Dmi("product_name"), ["identifyingnumber"] = Dmi("product_serial"), ["uuid"] = Dmi("product_uuid") });
			}
			else if (wmiClass.Equals("Win32_ComputerSystem", StringComparison.OrdinalIgnoreCase))
			{
				items.Add(new ManagementObject { ["name"] = Environment.MachineName });
			}
			else if (wmiClass.Equals("Win32_BaseBoard", StringComparison.OrdinalIgnoreCase))
			{
				items.Add(new ManagementObject { ["SerialNumber"] = Dmi("board_serial") });
			}
			return new ManagementObjectCollection(items);
		}

		private static string Dmi(string name)
		{
			try
			{
				return File.ReadAllText(Path.Combine("/sys/class/dmi/id", name)).Trim();
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}
	}

	public class ManagementObjectCollection : IEnumerable
	{
		private readonly List<ManagementObject> _items;

		internal ManagementObjectCollection(List<ManagementObject> items)
		{
			_items = items;
		}

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}

	public class ManagementObject
	{
		private readonly Dictionary<string, object> _properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public object this[string propertyName]
		{
			// An unknown property gives null, unlike System.Management, which throws
			// ManagementException.
			get { return _properties.TryGetValue(propertyName, out object value) ? value : null; }
			set { _properties[propertyName] = value; }
		}
	}
}
