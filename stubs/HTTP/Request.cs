// Stand-in for the HTTP.Request form-post helper (not on this machine): posts a form through
// UnityEngine.WWW. A coroutine yields Send() until the post is done.
using System;
using UnityEngine;

namespace HTTP
{
	public class Request
	{
		readonly string url;
		readonly WWWForm form;
		WWW www;
		Exception error;

		public Request(string url, WWWForm form)
		{
			this.url = url;
			this.form = form;
		}

		public WWW Send()
		{
			www = new WWW(url, form);
			return www;
		}

		// Null while sending and on success; otherwise the WWW error.
		public Exception exception
		{
			get
			{
				if (error == null && www != null && www.error != null)
					error = new Exception(www.error);
				return error;
			}
		}
	}
}
