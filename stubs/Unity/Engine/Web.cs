// Stand-in for the Unity engine's web access and asset bundles: WWW, WWWForm, AssetBundle and
// AssetBundleRequest. A request is sent when the WWW is made; the host lets every request in flight
// finish before the next frame, so a run is repeatable. WWW.HostMap points the fixed hosts the game
// names at local servers; other hosts than loopback ones are never reached.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>Fields for a POST: sent url-encoded, or as multipart/form-data when binary data is added.</summary>
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		internal readonly List<(string field, byte[] data, string fileName, string mimeType)> files = new List<(string, byte[], string, string)>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			files.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
		}

		internal HttpContent ToContent()
		{
			if (files.Count == 0)
				return new FormUrlEncodedContent(fields);
			MultipartFormDataContent multipart = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> f in fields)
				multipart.Add(new StringContent(f.Value, Encoding.UTF8), f.Key);
			foreach (var file in files)
			{
				ByteArrayContent part = new ByteArrayContent(file.data ?? new byte[0]);
				part.Headers.ContentType = new MediaTypeHeaderValue(file.mimeType);
				multipart.Add(part, file.field, file.fileName);
			}
			return multipart;
		}
	}

	public class WWW : IDisposable
	{
		/// <summary>
		/// Host setting: a host name ("games.example") to the base url that serves it
		/// ("http://127.0.0.1:5080"); a request's scheme and host are replaced by it. Loopback hosts
		/// are reached as they are; any other host (mapped onto or not) gives the no-connection error
		/// without a request.
		/// </summary>
		public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };
		static readonly List<WWW> pending = new List<WWW>();
		/// <summary>LoadFromCacheOrDownload's cache: url and version to the bytes, for this process.</summary>
		static readonly Dictionary<string, byte[]> cache = new Dictionary<string, byte[]>();

		readonly Task<(byte[] data, string error)> request;
		readonly string cacheKey;
		bool done;
		byte[] data = new byte[0];
		string err;
		AssetBundle bundle;

		/// <summary>A GET request.</summary>
		public WWW(string url) : this(url, (WWWForm)null)
		{
		}

		/// <summary>A POST request with the form's fields.</summary>
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			HttpContent content = form?.ToContent();
			request = Task.Run(() => Send(url, content));
			pending.Add(this);
		}

		WWW(string url, string cacheKey, byte[] cached)
		{
			this.url = url;
			this.cacheKey = cacheKey;
			request = cached != null ? Task.FromResult((cached, (string)null)) : Task.Run(() => Send(url, null));
			pending.Add(this);
		}

		/// <summary>A GET whose answer is kept for the same url and version; the answer is an asset bundle.</summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			string key = url + "#" + version;
			cache.TryGetValue(key, out byte[] cached);
			return new WWW(url, key, cached);
		}

		public string url { get; private set; }
		/// <summary>Becomes true only between frames, when the host finishes the requests in flight.</summary>
		public bool isDone { get { return done; } }
		/// <summary>Null on success; the failure (no connection, or "404 Not Found" and such) otherwise.</summary>
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return data; } }

		public string text
		{
			get
			{
				string s = Encoding.UTF8.GetString(data);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		/// <summary>The downloaded bundle (null until done, or on error).</summary>
		public AssetBundle assetBundle
		{
			get
			{
				if (bundle is null && done && err == null)
				{
					string file = new Uri(url).Segments[^1];
					bundle = new AssetBundle { objectName = file };
				}
				return bundle;
			}
		}

		/// <summary>Drops the request; an unfinished one is no longer waited for.</summary>
		public void Dispose()
		{
			pending.Remove(this);
		}

		static async Task<(byte[], string)> Send(string url, HttpContent content)
		{
			try
			{
				string target = MapUrl(url);
				using (HttpRequestMessage message = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, target) { Content = content })
				using (HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					string error = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
					return (body, error);
				}
			}
			catch (Exception e)
			{
				return (new byte[0], e.Message);
			}
		}

		static string MapUrl(string url)
		{
			Uri uri = new Uri(url);
			if (HostMap.TryGetValue(uri.Host, out string baseUrl))
				uri = new Uri(baseUrl.TrimEnd('/') + uri.PathAndQuery);
			if (uri.IsLoopback)
				return uri.AbsoluteUri;
			// No other host can be reached: the error reads as the Android player's for a host it
			// cannot resolve (no connection), which the game tells apart from a failed action.
			throw new InvalidOperationException("java.net.UnknownHostException: Unable to resolve host \"" + uri.Host + "\": No address associated with hostname");
		}

		/// <summary>Waits for every request in flight and makes its answer visible (called by the host before each frame).</summary>
		internal static void FinishPending()
		{
			foreach (WWW w in pending.ToArray())
			{
				(byte[] body, string error) = w.request.GetAwaiter().GetResult();
				w.data = body ?? new byte[0];
				w.err = error;
				w.done = true;
				if (w.cacheKey != null && error == null)
					cache[w.cacheKey] = w.data;
			}
			pending.Clear();
		}

		internal static void Reset()
		{
			pending.Clear();
			cache.Clear();
		}
	}

	/// <summary>
	/// A downloaded bundle. The game's bundles hold sprite collection prefabs; with blank art, every
	/// GameObject asked for is such a prefab, a tk2dSpriteCollectionData with one blank texture.
	/// </summary>
	public class AssetBundle : Object
	{
		readonly List<Object> loaded = new List<Object>();

		internal AssetBundle()
		{
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			Object asset = null;
			if (type.IsAssignableFrom(typeof(GameObject)))
			{
				GameObject prefab = Runtime.CreateAsset(name);
				tk2dSpriteCollectionData data = prefab.AddComponent<tk2dSpriteCollectionData>();
				data.textures = new Texture2D[] { new Texture2D(4, 4) };
				asset = prefab;
				loaded.Add(prefab);
			}
			return new AssetBundleRequest(asset);
		}

		/// <summary>With unloadAllLoadedObjects the assets loaded from it are destroyed too.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object o in loaded)
					Runtime.DestroyNow(o);
			loaded.Clear();
			destroyed = true;
		}
	}

	/// <summary>Loading from a bundle in memory: done at once.</summary>
	public class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest(Object asset)
		{
			this.asset = asset;
			isDone = true;
			progress = 1f;
		}

		public Object asset { get; private set; }
	}
}
