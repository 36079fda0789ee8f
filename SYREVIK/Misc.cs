using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace SYREVIK
{
	public class Misc
	{
		public static void SaveXml(string path, object obj)
		{
			var serializer = new XmlSerializer(obj.GetType());
			using (var writer = new StreamWriter(path, false, Encoding.UTF8)) {
				serializer.Serialize(writer, obj);
			}
		}

		public static T LoadXml<T>(string path)
		{
			var serializer = new XmlSerializer(typeof(T));
			using (var reader = new StreamReader(path, Encoding.UTF8)) {
				return (T)serializer.Deserialize(reader);
			}
		}

		public static void Dispose(IDisposable obj)
		{
			if (obj != null) {
				obj.Dispose();
			}
		}

		/// <summary>
		/// The response body, or "" when the request fails; callers read "" as an unreachable server.
		/// </summary>
		public static string GetRequest(string url, int timeout)
		{
			try {
				var req = (HttpWebRequest)WebRequest.Create(url);
				req.Timeout = timeout;
				return readResponse(req);
			}
			catch (Exception) {
				return "";
			}
		}

		/// <summary>
		/// Posts the query of url as a form body to the address before the "?"; "" when it fails.
		/// </summary>
		public static string PostRequest(string url)
		{
			try {
				int q = url.IndexOf('?');
				byte[] body = Encoding.ASCII.GetBytes(q < 0 ? "" : url.Substring(q + 1));
				var req = (HttpWebRequest)WebRequest.Create(q < 0 ? url : url.Substring(0, q));
				req.Method = "POST";
				req.ContentType = "application/x-www-form-urlencoded";
				req.ContentLength = body.Length;
				using (var stream = req.GetRequestStream()) {
					stream.Write(body, 0, body.Length);
				}
				return readResponse(req);
			}
			catch (Exception) {
				return "";
			}
		}

		static string readResponse(HttpWebRequest req)
		{
			using (var res = req.GetResponse())
			using (var reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8)) {
				return reader.ReadToEnd();
			}
		}

		public static uint GetTickCount()
		{
			return (uint)Environment.TickCount;
		}

		/// <summary>
		/// path is the key's full name and the value's name, joined by "\"; null when either is absent.
		/// </summary>
		public static string GetRegistryValue(string path)
		{
			int pos = path.LastIndexOf('\\');
			object value = Registry.GetValue(path.Substring(0, pos), path.Substring(pos + 1), null);
			return (value == null) ? null : value.ToString();
		}
	}
}
