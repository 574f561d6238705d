/*
 * Downloads queued files one at a time and writes each to disk. Update takes one request, starts a
 * DownloadFile coroutine for one sub-request, and starts the next only after the coroutine clears
 * currentSubRequest. When the request's queue is empty, its callback gets the success flag and the
 * next request is taken. The coroutine writes to currentRequest directly, which works because
 * Update never moves on while a sub-request is in flight.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DownloadService : MonoBehaviour
{
	public class SubRequest
	{
		public string url = null;
		public string filename = null;
		public SubRequest(string url, string filename)
		{
			this.url = url;
			this.filename = filename;
		}
	}
	private bool debug = false;
	/// <summary>
	/// Success starts true and only a failed download sets it false, so sub-requests skipped for an
	/// empty url still count as success.
	/// </summary>
	public class Request
	{
		public Queue<SubRequest> subRequests;
		public Action<bool> callback = null;
		public PW_Level level = null;
		public SubRequest currentSubRequest = null;
		public bool success = true;
	}
	
	Request currentRequest = null;
	Queue<Request> requests = new Queue<Request>();
	public static DownloadService instance;

	float max = 0;
	float progressPerFile = 0;

	void Awake()
	{
		instance = this;
	}
	
	void Update()
	{
		if(currentRequest == null)
		{
			if(requests.Count > 0)
			{
				currentRequest = requests.Dequeue();
				max = currentRequest.subRequests.Count;
				// With 4 files in the request, progressPerFile is 0.25.
				progressPerFile = 1/max;
			}
		}
		else
		{
			if(currentRequest.currentSubRequest == null)
			{
				if(currentRequest.subRequests.Count > 0)
				{
					currentRequest.currentSubRequest = currentRequest.subRequests.Dequeue();
					
					// An empty url is dropped with no download, and the following sub-request is
					// taken on the next frame.
					if(string.IsNullOrEmpty(currentRequest.currentSubRequest.url))
					{
						currentRequest.currentSubRequest = null;
					}
					else
					{
						if(debug)
						{
							Debug.Log("Call "+currentRequest.currentSubRequest.url);
						}
						StartCoroutine(DownloadFile(currentRequest.currentSubRequest.url, currentRequest.currentSubRequest.filename));
					}
				}
				else
				{
					// With an empty queue the callback fires on the next frame; success is false
					// when any file of the request failed.
					currentRequest.callback(currentRequest.success);
					currentRequest = null;
				}
			}
		}
	}

	/// <summary>
	/// Wraps a single file in a one-item request with no level attached.
	/// </summary>
	public void RequestDownload(string  url, string  filename, Action<bool> callback)
	{
		Request r = new Request();
		r.subRequests = new Queue<SubRequest>();
		SubRequest s = new SubRequest(url, filename);
		r.subRequests.Enqueue(s);
		r.callback = callback;
		requests.Enqueue(r);
	}

	/// <summary>
	/// The caller's queue is stored by reference and drained by Update.
	/// </summary>
	public void RequestDownload(Queue<SubRequest> subRequests, PW_Level level, Action<bool> callback)
	{
		Request r = new Request();
		r.level = level;
		r.subRequests = subRequests;
		r.callback = callback;
		requests.Enqueue(r);
	}

	IEnumerator DownloadFile(string url, string filename)
	{
		// The working counter is raised for the whole download and lowered in the finally block,
		// so it stays balanced even when directory creation or the write throws.
		GoogleCloudInterface.working++;
		try
		{
			// A fresh device has no folder for the list yet (a level opened from a link).
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filename));
			var www = new WWW(url);
			yield return www;
			// A failed file marks the whole request failed; the next files are still fetched.
			if(www.error != null)
				currentRequest.success = false;
			else
				System.IO.File.WriteAllBytes(filename, www.bytes);
			www.Dispose();
		}
		finally
		{
			// Clearing this slot lets Update start the next sub-request or finish the request.
			currentRequest.currentSubRequest = null;

			GoogleCloudInterface.working--;
		}
	}

	void OnGUI()
	{
		if(debug)
		{
			GUI.Label(new Rect(10,10, 600, 100), "Queue = "+requests.Count);
			GUI.Label(new Rect(10,60, 600, 100), "currentRequest = "+(currentRequest != null));
			if(currentRequest != null)
			{
				GUI.Label(new Rect(10,110, 600, 100), "currentRequest.currentSubRequest = "+(currentRequest.currentSubRequest != null));
			}
		}
	}
}
