using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Downloads asset bundles into the pack cache (persistentDataPath/Packs, one flat folder named by
/// the URL's file name), at most MaxDownloads at a time, and loads their assets; a bundle that is
/// only loaded, never cached, is downloaded anew each time. Each request ends in exactly one
/// success event or one Error.
/// </summary>
public class AssetBundleDownloader : MonoBehaviour
{
    public event Action<object> OnDownloaded;
    public event Action<string> Error;
    public event Action<UnityEngine.Object[], object> OnAssetsDownloaded;

    private class Request
    {
        public string Url;
        public bool CacheOnly;
        public object Tag;
        public Action<float> Progress;
        public Type AssetType;
    }

    private readonly Queue<Request> _queue = new Queue<Request>();
    private int _maxDownloads = 1;
    private int _running;

    /// <summary>
    /// One download at a time while the lobby loads; the lobby raises it once the offers are in.
    /// </summary>
    public int MaxDownloads
    {
        set
        {
            _maxDownloads = value;
            StartNext();
        }
    }

    private static string CacheFolder
    {
        get { return Path.Combine(Application.persistentDataPath, "Packs"); }
    }

    /// <summary>
    /// cacheOnly: only puts the bundle in the cache and raises OnDownloaded(tag). Otherwise loads the
    /// bundle (from the cache when it is there, else from the web without caching it) and raises
    /// OnAssetsDownloaded with the T first.
    /// </summary>
    public void QueueBundleDownload<T>(string url, bool cacheOnly, object tag, Action<float> progress = null) where T : UnityEngine.Object
    {
        _queue.Enqueue(new Request { Url = url, CacheOnly = cacheOnly, Tag = tag, Progress = progress, AssetType = typeof(T) });
        StartNext();
    }

    private void StartNext()
    {
        while (_running < _maxDownloads && _queue.Count > 0)
        {
            _running++;
            StartCoroutine(Download(_queue.Dequeue()));
        }
    }

    private IEnumerator Download(Request request)
    {
        var file = CachePath(request.Url);
        byte[] downloaded = null;
        if (!File.Exists(file))
        {
            var www = new WWW(request.Url);
            while (!www.isDone)
            {
                if (request.Progress != null) request.Progress(www.progress);
                yield return null;
            }
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Finish();
                if (Error != null) Error(request.Url + ": " + www.error);
                yield break;
            }

            downloaded = www.bytes;
            if (request.CacheOnly)
            {
                Directory.CreateDirectory(CacheFolder);
                File.WriteAllBytes(file, downloaded);
                DateTime modified;
                if (www.responseHeaders.ContainsKey("LAST-MODIFIED") && TryParseWebTime(www.responseHeaders["LAST-MODIFIED"], out modified))
                    File.SetLastWriteTimeUtc(file, modified);
            }
        }
        if (request.Progress != null) request.Progress(1f);

        if (request.CacheOnly)
        {
            Finish();
            if (OnDownloaded != null) OnDownloaded(request.Tag);
            yield break;
        }

        UnityEngine.Object[] assets;
        try
        {
            var bundle = downloaded != null ? AssetBundle.LoadFromMemory(downloaded) : AssetBundle.LoadFromFile(file);
            var all = new List<UnityEngine.Object>(bundle.LoadAllAssets());
            // The asset of the requested type comes first.
            all.Sort((a, b) => request.AssetType.IsInstanceOfType(b).CompareTo(request.AssetType.IsInstanceOfType(a)));
            assets = all.ToArray();
        }
        catch (Exception e)
        {
            Finish();
            if (Error != null) Error(request.Url + ": " + e.Message);
            yield break;
        }
        Finish();
        if (OnAssetsDownloaded != null) OnAssetsDownloaded(assets, request.Tag);
    }

    private void Finish()
    {
        _running--;
        StartNext();
    }

    /// <summary>
    /// Calls back with the Last-Modified time the server gives for the URL, or null on failure.
    /// </summary>
    public void GetLastModifiedTime(string url, Action<string> callback)
    {
        StartCoroutine(AskLastModified(url, callback));
    }

    private IEnumerator AskLastModified(string url, Action<string> callback)
    {
        var www = new WWW(url);
        yield return www;
        string time = null;
        if (string.IsNullOrEmpty(www.error) && www.responseHeaders.ContainsKey("LAST-MODIFIED"))
            time = www.responseHeaders["LAST-MODIFIED"];
        callback(time);
    }

    /// <summary>
    /// True when the cached pack exists and was saved with the same Last-Modified time.
    /// </summary>
    public bool WebAndCacheFileIsEquals(string webTime, string file)
    {
        var path = Path.Combine(CacheFolder, file);
        DateTime web;
        return File.Exists(path) && TryParseWebTime(webTime, out web) && File.GetLastWriteTimeUtc(path) == web;
    }

    public void DeleteFromCache(string file)
    {
        var path = Path.Combine(CacheFolder, file);
        if (File.Exists(path)) File.Delete(path);
    }

    private static string CachePath(string url)
    {
        return Path.Combine(CacheFolder, Path.GetFileName(new Uri(url).LocalPath));
    }

    private static bool TryParseWebTime(string value, out DateTime time)
    {
        var parsed = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time);
        time = DateTime.SpecifyKind(time, DateTimeKind.Utc);
        return parsed;
    }
}
