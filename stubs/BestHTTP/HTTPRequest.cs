// Stand-in for the BestHTTP library: HTTP requests through one shared HttpClient, answered on the main loop.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public enum HTTPMethods
	{
		Get,
		Post
	}

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	/// <summary>Send() runs in the background; the callback gets a null response and Exception set when the request fails.</summary>
	public class HTTPRequest
	{
		private static readonly HttpClient client = new HttpClient();
		private readonly Uri uri;
		private readonly HTTPMethods methodType;
		private readonly OnRequestFinishedDelegate callback;
		private List<KeyValuePair<string, string>> fields;

		public Exception Exception { get; private set; }

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
		{
			this.uri = uri;
			this.callback = callback;
		}

		public HTTPRequest(Uri uri, HTTPMethods methodType)
		{
			this.uri = uri;
			this.methodType = methodType;
		}

		/// <summary>Fields go as a url-encoded form body.</summary>
		public void AddField(string fieldName, string value)
		{
			fields = fields ?? new List<KeyValuePair<string, string>>();
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public HTTPRequest Send()
		{
			HttpRequestMessage message = new HttpRequestMessage(methodType == HTTPMethods.Post ? System.Net.Http.HttpMethod.Post : System.Net.Http.HttpMethod.Get, uri);
			if (fields != null)
			{
				message.Content = new FormUrlEncodedContent(fields);
			}
			Task.Run(async () =>
			{
				HTTPResponse response = null;
				try
				{
					using (HttpResponseMessage answer = await client.SendAsync(message))
					{
						response = new HTTPResponse((int)answer.StatusCode, await answer.Content.ReadAsStringAsync());
					}
				}
				catch (Exception e)
				{
					Exception = e;
				}
				if (callback != null)
				{
					Engine.Post(() => callback(this, response));
				}
			});
			return this;
		}
	}

	public class HTTPResponse
	{
		public int StatusCode { get; private set; }
		public string DataAsText { get; private set; }

		internal HTTPResponse(int statusCode, string dataAsText)
		{
			StatusCode = statusCode;
			DataAsText = dataAsText;
		}
	}
}
