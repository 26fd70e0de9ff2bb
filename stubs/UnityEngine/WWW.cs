// Stand-in for Unity's UnityEngine.WWW and WWWForm (the engine is not on this machine): real HTTP on
// a background task, a GET or a form POST; file:// reads a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}

	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		byte[] bytes = new byte[0];
		string errorText;
		volatile bool done;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			Task.Run(() => Fetch(url, form));
		}

		async Task Fetch(string url, WWWForm form)
		{
			try
			{
				if (url.StartsWith("file://"))
				{
					bytes = File.ReadAllBytes(new Uri(url).LocalPath);
				}
				else
				{
					HttpResponseMessage response = form == null
						? await client.GetAsync(url)
						: await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
					bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode)
						errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				errorText = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			done = true;
		}

		public bool isDone { get { return done; } }
		public string error { get { return done ? errorText : null; } }
		public string text { get { return done ? Encoding.UTF8.GetString(bytes) : ""; } }

		public void LoadImageIntoTexture(Texture2D texture)
		{
			if (done && errorText == null)
				texture.LoadPNG(bytes);
		}

		/// <summary>
		/// This only empties bytes, and the background fetch goes on and may fill them again.
		/// Unity's Dispose stops the download.
		/// </summary>
		public void Dispose()
		{
			bytes = new byte[0];
		}
	}
}
