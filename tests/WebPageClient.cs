using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

/// <summary>
/// Opens the site's pages on the session of a SOAP login, and posts their forms back with the
/// values (view state among them) that the page gave, as a browser would.
/// </summary>
public class WebPageClient
{
	private readonly string _strBaseUrl;
	private readonly CookieContainer _cookies;
	public int Status;
	public string Html;
	public string Location;

	public WebPageClient(string strBaseUrl, CookieContainer cookies)
	{
		_strBaseUrl = strBaseUrl;
		_cookies = cookies;
	}

	public string Get(string strPath)
	{
		return Send(strPath, null);
	}

	/// <summary>
	/// Posts the form of the page last opened, with its fields changed or added as given (null:
	/// left out, as an unchecked box) and the button clicked.
	/// </summary>
	public string Post(string strPath, string strButton, params string[] nameValues)
	{
		Dictionary<string, string> fields = Fields(Html);
		for (int i = 0; i < nameValues.Length; i += 2)
			fields[nameValues[i]] = nameValues[i + 1];
		fields[strButton] = "x";
		StringBuilder body = new StringBuilder();
		foreach (KeyValuePair<string, string> f in fields.Where(f => f.Value != null))
			body.Append(HttpUtility.UrlEncode(f.Key)).Append('=').Append(HttpUtility.UrlEncode(f.Value)).Append('&');
		return Send(strPath, Encoding.UTF8.GetBytes(body.ToString()), "application/x-www-form-urlencoded");
	}

	/// <summary>
	/// Opens the page that the last response redirected to, while there is one.
	/// </summary>
	public string Follow()
	{
		while (Location != null)
			Send(new Uri(new Uri(_strBaseUrl), Location).AbsoluteUri, null);
		return Html;
	}

	/// <summary>
	/// Posts the form of the page last opened as multipart data, with a file in a file field.
	/// </summary>
	public string PostFile(string strPath, string strButton, string strFileField, string strFileName, byte[] content, params string[] nameValues)
	{
		Dictionary<string, string> fields = Fields(Html);
		for (int i = 0; i < nameValues.Length; i += 2)
			fields[nameValues[i]] = nameValues[i + 1];
		fields[strButton] = "x";
		string strBoundary = Guid.NewGuid().ToString("N");
		MemoryStream body = new MemoryStream();
		Action<string> write = t => { byte[] b = Encoding.UTF8.GetBytes(t); body.Write(b, 0, b.Length); };
		foreach (KeyValuePair<string, string> f in fields.Where(f => f.Value != null))
			write("--" + strBoundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
		write("--" + strBoundary + "\r\nContent-Disposition: form-data; name=\"" + strFileField + "\"; filename=\"" + strFileName +
			"\"\r\nContent-Type: application/octet-stream\r\n\r\n");
		body.Write(content, 0, content.Length);
		write("\r\n--" + strBoundary + "--\r\n");
		return Send(strPath, body.ToArray(), "multipart/form-data; boundary=" + strBoundary);
	}

	/// <summary>
	/// The texts of the page's messages of a kind (error, success, information).
	/// </summary>
	public List<string> Messages(string strKind)
	{
		List<string> list = new List<string>();
		foreach (Match m in Regex.Matches(Html, "<div class=\"" + strKind + "\">(.*?)</div>", RegexOptions.Singleline))
			list.Add(HttpUtility.HtmlDecode(m.Groups[1].Value));
		return list;
	}

	public static Dictionary<string, string> Fields(string strHtml)
	{
		Dictionary<string, string> fields = new Dictionary<string, string>();
		foreach (Match m in Regex.Matches(strHtml, "<input[^>]*>"))
		{
			string strName = Attribute(m.Value, "name"), strType = Attribute(m.Value, "type") ?? "text";
			if (strName == null || strType == "submit" || strType == "button" || ((strType == "checkbox" || strType == "radio") && !m.Value.Contains("checked=")))
				continue;
			fields[strName] = HttpUtility.HtmlDecode(Attribute(m.Value, "value") ?? (strType == "checkbox" ? "on" : ""));
		}
		foreach (Match m in Regex.Matches(strHtml, "<select[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
		{
			Match selected = Regex.Match(m.Groups[2].Value, "<option[^>]*selected=\"selected\"[^>]*>");
			if (selected.Success)
				fields[m.Groups[1].Value] = HttpUtility.HtmlDecode(Attribute(selected.Value, "value"));
		}
		return fields;
	}

	private static string Attribute(string strTag, string strName)
	{
		Match m = Regex.Match(strTag, "\\s" + strName + "=\"([^\"]*)\"");
		return m.Success ? m.Groups[1].Value : null;
	}

	private string Send(string strPath, byte[] body, string strContentType = null)
	{
		HttpWebRequest r = (HttpWebRequest)WebRequest.Create(strPath.StartsWith("http") ? strPath : _strBaseUrl + strPath);
		r.CookieContainer = _cookies;
		r.AllowAutoRedirect = false;
		if (body != null)
		{
			r.Method = "POST";
			r.ContentType = strContentType;
			using (Stream w = r.GetRequestStream())
				w.Write(body, 0, body.Length);
		}
		HttpWebResponse response;
		try
		{
			response = (HttpWebResponse)r.GetResponse();
		}
		catch (WebException e) when (e.Response != null)
		{
			response = (HttpWebResponse)e.Response;
		}
		using (response)
		using (StreamReader reader = new StreamReader(response.GetResponseStream()))
		{
			Status = (int)response.StatusCode;
			Location = response.Headers["Location"];
			Html = reader.ReadToEnd();
		}
		return Html;
	}
}
