/*
 * Fetches postcard definitions from a server, keeps one request per asset bundle URL with a
 * location and a show window, and downloads and displays a postcard when the game asks at a
 * matching location. On start the singleton queries PostcardServer, whose success callback adds
 * the requests and then restores the saved shown flags. TryToShowMessage starts downloads for
 * eligible requests and displays the first of them under the given parent. Showing a postcard
 * marks it seen and saves all flags as JSON, and closing it deletes the downloaded bundle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using Core.AssetDownload;

namespace UI
{
	/// <summary>
	/// The component on a postcard prefab: Init stores the bundle URL and the callback, and the
	/// button handlers remove the postcard and report which button closed it.
	/// </summary>
	public class Postcard : DownloadedAsset
	{
		const string CONTINUE_BUTTON_ID = "CONTINUE";

		System.Action<string, string> m_closedCallback;

		string m_url;

		public void OnContinuePressed()
		{
			Destroy(gameObject);

			if (m_closedCallback != null)
			{
				m_closedCallback(m_url, null);
			}
		}

		public void OnButtonPressed(string buttonID)
		{
			// Only the CONTINUE id removes the postcard here, by a case-sensitive match. The
			// callback fires for every button id and passes the pressed id, while
			// OnContinuePressed reports a null id.
			if (string.Compare(buttonID, CONTINUE_BUTTON_ID) == 0)
			{
				Destroy(gameObject);
			}

			if (m_closedCallback != null)
			{
				m_closedCallback(m_url, buttonID);
			}
		}

		public void Init(string url, System.Action<string, string> closedCallback = null)
		{
			m_closedCallback = closedCallback;
			m_url = url;
		}
	}

	public class PostcardManager : MonoSingleton<PostcardManager>, PostcardServer.IDelegate
	{
		/// <summary>
		/// Requests built from server data never take NONE; an ANY request matches every location
		/// passed to TryToShowMessage.
		/// </summary>
		public enum Location { NONE, BOOT, RESET, AFTER_PLAY, BEFORE_PLAY, ANY };

		const string POSTCARD_ASSET_NAME = "Main";
		const string POSTCARD_ASSET_TYPE = "DEFAULT";
		const float FETCH_TIMEOUT = 0.5f;

		const string S3_URL = "https://s3-eu-west-1.amazonaws.com/ellavio-dev/";

		class PostcardRequest
		{
			public PostcardRequest(string url, long showTime, long expiryTime, Location location)
			{
				m_assetBundleURL = url;
				m_showTime = showTime;
				m_expiryTime = expiryTime;
				m_location = location;
				m_alreadyShown = false;
				m_fetchPending = false;
			}

			public string assetBundleURL
			{
				get { return m_assetBundleURL; }
			}

			public long showTime
			{
				get { return m_showTime; }
			}

			public long expiryTime
			{
				get { return m_expiryTime; }
			}

			public Location location
			{
				get { return m_location; }
			}

			public bool alreadyShown
			{
				set { m_alreadyShown = value; }
				get { return m_alreadyShown; }
			}

			public Transform requestedParent
			{
				set { m_requestedParent = value; }
				get { return m_requestedParent; }
			} 

			public bool fetchPending
			{
				set { m_fetchPending = value; }
				get { return m_fetchPending; }
			}

			string m_assetBundleURL;
			long m_showTime;
			long m_expiryTime;
			bool m_alreadyShown;
			Location m_location;
			bool m_fetchPending;
			Transform m_requestedParent;
		}

		/// <summary>
		/// Holds at most one request per URL, which AddPostcardRequest ensures; SaveState relies on
		/// this, since Hashtable.Add throws on a duplicate key.
		/// </summary>
		List<PostcardRequest> m_requestList = new List<PostcardRequest>();

		protected override void Init()
		{
			FetchPostcardsData();
		}

		PostcardRequest GetRequestByURL(string url)
		{
			for (int i = 0; i < m_requestList.Count; ++i)
			{
				PostcardRequest pr = m_requestList[i];
				if (string.Compare(pr.assetBundleURL, url) == 0)
				{
					return pr;
				}
			}

			return null;
		}

		public void TryToShowMessage(Location location, Transform parent)
		{
			int fetchCount = 0;
			for (int i = 0; i < m_requestList.Count; ++i)
			{
				PostcardRequest request = m_requestList[i];

				if (request.alreadyShown) continue;
				if (request.fetchPending) continue;
				if (request.location != Location.ANY && request.location != location) continue;

				long currentTimeMills = Date.GetEpochTimeMills();
				// The window is open at both ends: with showTime 1000 and expiryTime 2000, a
				// request is eligible from 1001 to 1999 and skipped at 1000 or 2000.
				if (currentTimeMills <= request.showTime || currentTimeMills >= request.expiryTime)
				{
					continue;
				}

				// Marked pending so that a second call before the download finishes skips it;
				// every success or failure callback clears the mark.
				request.fetchPending = true;

				// Only the first eligible request in list order is displayed, under the given
				// parent; the rest are fetched with a callback that just clears their pending
				// mark.
				if (fetchCount == 0)
				{
					request.requestedParent = parent;
					AssetDownloadManager.Instance.FetchAsset(request.assetBundleURL, POSTCARD_ASSET_TYPE, FETCH_TIMEOUT, POSTCARD_ASSET_NAME, LoadAssetSuccessDisplay, LoadFailure);
				}
				else
				{
					AssetDownloadManager.Instance.FetchAsset(request.assetBundleURL, POSTCARD_ASSET_TYPE, FETCH_TIMEOUT, POSTCARD_ASSET_NAME, LoadAssetSuccessDoNothing, LoadFailure);
				}
				++fetchCount;
			}
		}

		void LoadAssetSuccessDisplay(string url, Object ob)
		{
			GameObject go = (GameObject)ob;
			ClearRequestPending(url);

			if (go == null) return;

			PostcardRequest request = GetRequestByURL(url);
			if (request != null)
			{
				ShowPostcard(url, go, request.requestedParent);
				// Marking and saving happen only after display, so a failed download or a null
				// object leaves the request eligible for a later call.
				request.alreadyShown = true;
				
				SaveState();
			}
		}

		void LoadAssetSuccessDoNothing(string url, Object ob)
		{
			ClearRequestPending(url);
		}

		void LoadFailure(string url)
		{
			ClearRequestPending(url);
		}

		void ClearRequestPending(string url)
		{
			PostcardRequest request = GetRequestByURL(url);
			if (request != null)
			{
				request.fetchPending = false;
			}
		}

		void ShowPostcard(string url, GameObject postcardObject, Transform parent)
		{
			GameObject newPostcard = Instantiate(postcardObject, parent);
            Postcard postcard = newPostcard.GetComponent<Postcard>();

			postcard.Init(url, PostcardClosed);
		}

		void PostcardClosed(string url, string buttonID)
		{
			// Closing the postcard frees its downloaded bundle, whichever button closed it.
			AssetDownloadManager.Instance.DeleteAssetBundle(url);
		}

		void SaveState()
		{
			// The table is rebuilt from the current list, so saved URLs no longer in the list are
			// dropped on the next save.
			Hashtable table = new Hashtable();

			for (int i = 0; i < m_requestList.Count; ++i)
			{
				table.Add(m_requestList[i].assetBundleURL, m_requestList[i].alreadyShown);
			}

			string hashtableString = JSON.JsonEncode(table);
			SaveDataManager.SetString(BucketPostcards.ALREADY_SEEN, hashtableString);
		}

		void LoadState()
		{
			string hashtableString = SaveDataManager.GetString(BucketPostcards.ALREADY_SEEN, null);

			if (hashtableString != null)
			{
				Hashtable table = JSON.JsonDecode(hashtableString) as Hashtable;

				foreach (DictionaryEntry entry in table)
				{
					// Only URLs already in the list take a saved flag, so LoadState must run after
					// the requests are added, as GetPostcardsSuccess does.
					PostcardRequest pr = GetRequestByURL((string)entry.Key);
					if (pr != null)
					{
						pr.alreadyShown = (bool)entry.Value;
					}
				}
			}
		}

		public void FetchPostcardsData()
		{
			PostcardServer server = new PostcardServer(this);
			server.GetPostcards();
		}

		void AddPostcardRequest(KangaObjects.PostcardData data)
		{
			string url = FullPath(data.unityAssetBundleURL);

			// A URL already listed is ignored, keeping its existing window and shown flag.
			for (int i = 0; i < m_requestList.Count; ++i)
			{
				if (string.Compare(m_requestList[i].assetBundleURL, url) == 0)
				{
					return;
				}
			}

			Location location;
			if (string.Compare(data.location, Location.BEFORE_PLAY.ToString()) == 0)
			{
				location = Location.BEFORE_PLAY;
			}
			else if (string.Compare(data.location, Location.AFTER_PLAY.ToString()) == 0)
			{
				location = Location.AFTER_PLAY;
			}
			else if (string.Compare(data.location, Location.BOOT.ToString()) == 0)
			{
				location = Location.BOOT;
			}
			else if (string.Compare(data.location, Location.RESET.ToString()) == 0)
			{
				location = Location.RESET;
			}
			else
			{
				// Any location string that doesn't exactly match BEFORE_PLAY, AFTER_PLAY, BOOT or
				// RESET, including null, becomes ANY.
				location = Location.ANY;
			}

			long start = data.periodStart;
			long end = data.periodEnd;

			PostcardRequest p = new PostcardRequest(url, start, end, location);
			m_requestList.Add(p);
		}

		string FullPath(string fileName)
		{
			// Bundle names from the server are relative and are joined to a fixed base URL with no
			// separator added.
			return S3_URL + fileName;
		}

		public void GetPostcardsSuccess(Kanga.ResponseObjectHandler objHandler)
		{
			// Hits are added in the order the response lists them, which is the order
			// TryToShowMessage walks when choosing the one to display.
			string[] order = objHandler.GetOrder();

			for (int i = 0; i < order.Length; i++)
			{
				KangaObjects.PostcardData postcardData = objHandler.GetHit<KangaObjects.PostcardData>(order[i]);
				AddPostcardRequest(postcardData);
			}

			LoadState();
		}

		public void GetPostcardsFail(Hashtable error)
		{
		}
	}
}
