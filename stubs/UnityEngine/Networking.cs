// Stands in for UnityEngine.WWW, WWWForm and UnityWebRequest/DownloadHandler (UnityEngine.Networking and UnityEngine.Experimental.Networking): real HTTP on a background task, hosts mapped by UNITY_HOSTS, file paths and file:// URLs read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// One request, sent when made. A host that UNITY_HOSTS does not map fails at once and sends nothing.
	/// Everything is written before done is set, so readers check done first.
	/// </summary>
	internal class WebRequestJob
	{
		static HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false, UseCookies = false });

		volatile bool _done;
		public string error;
		public long responseCode;
		public string reason = string.Empty;
		public byte[] data;
		public Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public bool done { get { return _done; } }

		public WebRequestJob(string method, string url, byte[] body, Dictionary<string, string> headers) {
			if (url == null)
				url = string.Empty;

			if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) || url.IndexOf("://", StringComparison.Ordinal) < 0) {
				ReadFile(url);
				return;
			}

			string target = MapUrl(url);
			if (target == null) {
				error = "Cannot resolve destination host";
				_done = true;
				return;
			}

			lock (pending)
				pending.Add(Task.Run(() => Send(method, target, body, headers)));
		}

		static List<Task> pending = new List<Task>();

		/// <summary>
		/// Waits for the requests started before this frame, so that each reply lands on the next frame
		/// whatever the network's speed and runs repeat exactly.
		/// </summary>
		internal static void WaitPending() {
			Task[] tasks;
			lock (pending) {
				tasks = pending.ToArray();
				pending.Clear();
			}
			Task.WaitAll(tasks, 30000);
		}

		void ReadFile(string url) {
			string path = url;
			if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				path = path.Substring(7);
			else if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
				path = path.Substring(5);
			try {
				data = File.ReadAllBytes(path);
			}
			catch (Exception) {
				error = "Couldn't open file " + path;
				data = new byte[0];
			}
			_done = true;
		}

		/// <summary>
		/// http(s)://host/path?query -> base/path?query for a host named in UNITY_HOSTS; a URL already on one of
		/// the mapped local bases is kept; anything else is null.
		/// </summary>
		static string MapUrl(string url) {
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
				return null;

			Dictionary<string, string> hosts = Application.hosts;
			string baseUrl;
			if (hosts.TryGetValue(uri.Authority, out baseUrl) || hosts.TryGetValue(uri.Host, out baseUrl))
				return baseUrl + uri.PathAndQuery;

			foreach (string local in hosts.Values) {
				Uri localUri;
				if (Uri.TryCreate(local, UriKind.Absolute, out localUri) && localUri.Scheme == uri.Scheme && localUri.Authority == uri.Authority)
					return url;
			}
			return null;
		}

		async Task Send(string method, string url, byte[] body, Dictionary<string, string> headers) {
			try {
				using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url)) {
					if (body != null)
						request.Content = new ByteArrayContent(body);
					if (headers != null) {
						foreach (KeyValuePair<string, string> header in headers) {
							bool contentHeader = header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase);
							if (contentHeader) {
								if (request.Content == null)
									continue;
								request.Content.Headers.Remove(header.Key);
								request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
							}
							else
								request.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
					}

					using (HttpResponseMessage response = await client.SendAsync(request)) {
						byte[] received = await response.Content.ReadAsByteArrayAsync();
						responseCode = (long)response.StatusCode;
						reason = response.ReasonPhrase ?? string.Empty;
						responseHeaders["STATUS"] = "HTTP/1.1 " + responseCode + " " + reason;
						foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
							responseHeaders[header.Key] = string.Join(", ", header.Value);
						foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
							responseHeaders[header.Key] = string.Join(", ", header.Value);
						data = received;
					}
				}
			}
			catch (Exception) {
				error = "Cannot connect to destination host";
				data = new byte[0];
			}
			_done = true;
		}
	}

	/// <summary>
	/// UnityWebRequest.Send(): done when the request is.
	/// </summary>
	internal class WebRequestAsyncOperation : AsyncOperation
	{
		WebRequestJob job;

		public WebRequestAsyncOperation(WebRequestJob job) {
			this.job = job;
		}

		public override bool isDone { get { return job.done; } }
	}

	/// <summary>
	/// What a UnityWebRequest holds: method, url, body, headers and the job once sent.
	/// </summary>
	internal class WebRequestSetup
	{
		public string method;
		public string url;
		public byte[] body;
		public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public WebRequestJob job;

		public WebRequestSetup(string method, string url) {
			this.method = method;
			this.url = url;
		}

		public static WebRequestSetup Put(string uri, byte[] bodyData) {
			WebRequestSetup r = new WebRequestSetup("PUT", uri);
			r.body = bodyData;
			r.headers["Content-Type"] = "application/octet-stream";
			return r;
		}

		public AsyncOperation Send() {
			if (job == null)
				job = new WebRequestJob(method, url, body, headers);
			return new WebRequestAsyncOperation(job);
		}

		bool isDone { get { return job != null && job.done; } }

		public string error { get { return isDone ? job.error : null; } }

		public long responseCode { get { return isDone && job.error == null ? job.responseCode : 0; } }

		public byte[] downloadedData { get { return isDone ? job.data : null; } }
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		string _url;
		WebRequestJob job;

		public WWW(string url) {
			_url = url;
			job = new WebRequestJob("GET", url, null, null);
		}

		public WWW(string url, WWWForm form) {
			_url = url;
			job = new WebRequestJob("POST", url, form.data, form.headers);
		}

		/// <summary>
		/// POST when postData is given, GET when it is null (as Unity).
		/// </summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
			_url = url;
			Dictionary<string, string> sent = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (postData != null)
				sent["Content-Type"] = "application/x-www-form-urlencoded";
			if (headers != null)
				foreach (KeyValuePair<string, string> header in headers)
					sent[header.Key] = header.Value;
			job = new WebRequestJob(postData != null ? "POST" : "GET", url, postData, sent);
		}

		public string url { get { return _url; } }

		public bool isDone { get { return job.done; } }

		/// <summary>
		/// In this stub progress is only 0 until the request is done and 1 after, unlike Unity,
		/// which reports a rising fraction while the download runs.
		/// </summary>
		public float progress { get { return job.done ? 1f : 0f; } }

		public override bool keepWaiting { get { return !job.done; } }

		/// <summary>
		/// Null on success; the transport error, or "404 Not Found"-like on an HTTP error status.
		/// </summary>
		public string error {
			get {
				if (!job.done)
					return null;
				if (job.error != null)
					return job.error;
				if (job.responseCode >= 400)
					return job.responseCode + " " + job.reason;
				return null;
			}
		}

		public byte[] bytes { get { return job.done && job.data != null ? job.data : new byte[0]; } }

		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public Dictionary<string, string> responseHeaders {
			get { return job.done ? job.responseHeaders : new Dictionary<string, string>(); }
		}

		/// <summary>
		/// Does nothing in this stub, so an unfinished request runs on to its end, unlike Unity,
		/// where Dispose aborts a request still in flight and releases it.
		/// </summary>
		public void Dispose() {
		}

		public static string EscapeURL(string s) {
			return WebUtility.UrlEncode(s);
		}
	}

	public class WWWForm
	{
		List<string> fieldNames = new List<string>();
		List<string> fileNames = new List<string>();
		List<string> types = new List<string>();
		List<byte[]> formData = new List<byte[]>();
		bool containsFiles;
		string boundary;

		public WWWForm() {
			const string chars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
			System.Random random = new System.Random();
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < 40; i++)
				b.Append(chars[random.Next(chars.Length)]);
			boundary = b.ToString();
		}

		public void AddField(string fieldName, string value) {
			fieldNames.Add(fieldName);
			fileNames.Add(null);
			formData.Add(Encoding.UTF8.GetBytes(value ?? string.Empty));
			types.Add("text/plain; charset=\"utf-8\"");
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) {
			containsFiles = true;
			fieldNames.Add(fieldName);
			fileNames.Add(fileName ?? fieldName + ".dat");
			formData.Add(contents ?? new byte[0]);
			types.Add(mimeType ?? "application/octet-stream");
		}

		/// <summary>
		/// A new dictionary at each get (as Unity): only the Content-Type of the body.
		/// </summary>
		public Dictionary<string, string> headers {
			get {
				Dictionary<string, string> h = new Dictionary<string, string>();
				if (containsFiles)
					h["Content-Type"] = "multipart/form-data; boundary=\"" + boundary + "\"";
				else
					h["Content-Type"] = "application/x-www-form-urlencoded";
				return h;
			}
		}

		/// <summary>
		/// multipart/form-data when a file was added, else name=value&amp;... URL-encoded.
		/// </summary>
		public byte[] data {
			get {
				MemoryStream stream = new MemoryStream();
				if (containsFiles) {
					for (int i = 0; i < formData.Count; i++) {
						StringBuilder head = new StringBuilder();
						head.Append("\r\n--").Append(boundary).Append("\r\n");
						head.Append("Content-Type: ").Append(types[i]).Append("\r\n");
						head.Append("Content-disposition: form-data; name=\"").Append(fieldNames[i]).Append("\"");
						if (fileNames[i] != null)
							head.Append("; filename=\"").Append(fileNames[i]).Append("\"");
						head.Append("\r\n\r\n");
						Write(stream, head.ToString());
						stream.Write(formData[i], 0, formData[i].Length);
					}
					Write(stream, "\r\n--" + boundary + "--\r\n");
				}
				else {
					for (int i = 0; i < formData.Count; i++) {
						if (i > 0)
							Write(stream, "&");
						Write(stream, WWW.EscapeURL(fieldNames[i]) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(formData[i])));
					}
				}
				return stream.ToArray();
			}
		}

		static void Write(MemoryStream stream, string s) {
			byte[] b = Encoding.UTF8.GetBytes(s);
			stream.Write(b, 0, b.Length);
		}
	}
}

namespace UnityEngine.Networking
{
	// The scripts name this namespace in a `using` line only (StateBuildPublish); their requests go
	// through UnityEngine.Experimental.Networking.
	static class NamespacePlaceholder
	{
	}
}

namespace UnityEngine.Experimental.Networking
{
	public class DownloadHandler
	{
		internal UnityEngine.WebRequestSetup request;

		public byte[] data { get { return request.downloadedData; } }

		public string text {
			get {
				byte[] d = data;
				return d == null ? string.Empty : Encoding.UTF8.GetString(d);
			}
		}
	}

	public class UnityWebRequest
	{
		UnityEngine.WebRequestSetup r;

		public DownloadHandler downloadHandler;

		UnityWebRequest(UnityEngine.WebRequestSetup r) {
			this.r = r;
			downloadHandler = new DownloadHandler { request = r };
		}

		public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData)); }

		public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(UnityEngine.WebRequestSetup.Put(uri, bodyData)); }

		public void SetRequestHeader(string name, string value) { r.headers[name] = value; }

		public AsyncOperation Send() { return r.Send(); }

		/// <summary>
		/// A transport error only; an HTTP error status is in responseCode (as Unity).
		/// </summary>
		public string error { get { return r.error; } }

		public long responseCode { get { return r.responseCode; } }
	}
}
