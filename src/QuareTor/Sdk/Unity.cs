/*
 * Supplies the Unity-side implementations of the SDK service interfaces. The content service does
 * most of the work. LoadContent fills each item from inline content, a per-content-type cache or
 * an HTTP download, then Finish joins the items into one byte array held under the transaction id
 * until GetContent takes it. Downloads of the same url share one request through _onDownloaded,
 * and every sent request is tracked in _requests so AbortRequests can drop the callbacks and
 * cancel the requests. The inbox and shared-model services pass outgoing data to delegates that a
 * host assigns, and the logging service forwards to a named logger.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BestHTTP;
using UnityEngine;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.Logging;
using Brivatec.Sdk;
using Brivatec.Sdk.Communication;

namespace QuareTor.Sdk
{
  public class UnityContentService : IClientContentService
  {
    /// <summary>
    /// The static LoadCdnContent goes through this shared instance, so it uses this instance's
    /// caches and request list rather than those of any other instance.
    /// </summary>
    public static readonly UnityContentService Instance = new UnityContentService();
    private readonly ILog _log = LogManager.GetLogger<UnityContentService>();
    /// <summary>
    /// Finished results keyed by transaction id; an entry lives from Finish until GetContent
    /// removes it, so each result can be read only once.
    /// </summary>
    private Dictionary<Guid, byte[]> _contents = new Dictionary<Guid, byte[]>();
    private List<HTTPRequest> _requests = new List<HTTPRequest>();
    /// <summary>
    /// Waiting callbacks per url; a request for a url already in flight chains onto the existing
    /// delegate instead of sending again.
    /// </summary>
    private Dictionary<string, OnDownloaded> _onDownloaded = new Dictionary<string, OnDownloaded>();
    /// <summary>
    /// Filled lazily by GetCache; a null value is stored when no configuration allows caching, so
    /// the configuration is searched only once per type.
    /// </summary>
    private Dictionary<string, UnityContentCache> _caches = new Dictionary<string, UnityContentCache>();
    /// <summary>
    /// Matches a url ending in ".md5-" plus 32 lowercase hex digits, capturing the digits.
    /// </summary>
    private static Regex _md5Regex = new Regex(@"\.md5\-([0-9a-f]{32})$");

    private delegate void OnDownloaded(byte[] data);

    public UnityContentService()
    {
      UnityContentCache.CheckVersion(Application.version);
    }

    public byte[] GetContent(Guid transactionId)
    {
      // The dictionary indexer throws KeyNotFoundException for an unknown id, including a second
      // read of the same transaction.
      var content = _contents[transactionId];
      _contents.Remove(transactionId);
      return content;
    }

    public void AbortRequests()
    {
      try
      {
        // With waiters cleared and each request removed from _requests, a response that arrives
        // late returns early in the request callback, because that callback stops when its request
        // is no longer listed.
        _onDownloaded.Clear();

        // Iterates backwards so removing the current request does not shift the ones not yet
        // visited.
        for (int i = _requests.Count - 1; i >= 0; i--)
        {
          HTTPRequest req = _requests[i];

          _log.Warn(() => "Aborting " + req.Uri);

          _requests.Remove(req);

          req.Abort();
        }
      }
      catch (Exception ex)
      {
        _log.Error(() => "AbortRequests exception " + ex);
      }
    }

    public List<byte[]> GetCachedChecksums(string definitionType, string path)
    {
      UnityContentCache cache = GetCache(definitionType);

      // When the type has no cache, an empty list is returned rather than null.
      return cache != null ? cache.GetChecksums(path) : new List<byte[]>();
    }

    /// <summary>
    /// Each item takes one route: inline Content is kept and later written to the cache, a Url is
    /// downloaded, and otherwise the content is read from the cache by checksum. Finish runs once,
    /// either right away when nothing is downloading or from the last download callback. For
    /// example, with three items of which two have urls, downloading reaches 2 and the loop ends
    /// without finishing; the second callback to arrive brings it to 0 and finishes.
    /// </summary>
    public void LoadContent(Guid transactionId, string definitionType, string path, List<ClientContentItem> items, Action<bool> onLoaded)
    {
      UnityContentCache cache = GetCache(definitionType);

      List<ClientContentItem> addToCache = new List<ClientContentItem>();
      // Counts outstanding downloads; each callback decrements it, and the one that reaches zero
      // writes the cache and finishes the transaction.
      var downloading = 0;

      for (int i = 0; i < items.Count; i++)
      {
        ClientContentItem item = items[i];

        // If we have content don't bother with anything else
        if (item.Content != null)
        {
          addToCache.Add(item);
          continue;
        }

        if (item.Url != null)
        {
          downloading++;
          DownloadItem(item.Url, data =>
          {
            item.Content = data;

            // A failed download delivers null, which is not cached; Finish then reports the
            // transaction incomplete.
            if (item.Content != null)
            {
              addToCache.Add(item);
            }

            if (--downloading == 0)
            {
              UpdateCache(cache, path, addToCache);
              Finish(transactionId, items, onLoaded);
            }
          });
          continue;
        }

        // Items with neither content nor url are read from the cache synchronously and are left
        // out of addToCache.
        item.Content = cache.GetContent(item.Checksum);
      }

      // If we are downloading everything from cache, we are done
      if (downloading == 0)
      {
        UpdateCache(cache, path, addToCache);
        Finish(transactionId, items, onLoaded);
      }
    }

    /// <summary>
    /// Checks the cache by url first and calls onData synchronously on a hit. Otherwise it
    /// downloads, stores a non-null result under id with the checksum parsed from the url (which
    /// may be null), and passes the data on, or null when the download fails.
    /// </summary>
    public static void LoadCdnContent(string url, string id, string contentType, Action<byte[]> onData)
    {
      var cache = Instance.GetCache(contentType);
      if (cache != null)
      {
        var data = cache.GetContentByUrl(url);
        if (data != null)
        {
          onData(data);
          return;
        }
      }

      Instance.DownloadItem(url, data =>
      {
        if (cache != null && data != null)
        {
          var checksum = TryParseChecksum(url);
          cache.SetContent(id, url, checksum, data);
        }

        onData(data);
      });
    }

    /// <summary>
    /// Example: a url ending in ".md5-" followed by 32 hex digits yields 16 bytes, each built from
    /// two digits; uppercase digits or any other ending give null.
    /// </summary>
    public static byte[] TryParseChecksum(string url)
    {
      Match match = _md5Regex.Match(url);
      if (match.Success)
      {
        var text = match.Groups[1].Value;
        var data = new byte[text.Length / 2];

        for (int i = 0; i < data.Length; i++)
        {
          data[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
        }

        return data;
      }
      return null;
    }

    private void UpdateCache(UnityContentCache cache, string path, List<ClientContentItem> items)
    {
      if (cache != null)
      {
        // Every item is stored under the given path with its url and checksum; nothing is stored
        // when the type has no cache.
        items.ForEach(item => cache.SetContent(path, item.Url, item.Checksum, item.Content));
      }
    }

    /// <summary>
    /// Searches the ContentCacheConfiguration asset; the first entry matching the type decides, and
    /// a cache is built only when its MaxCacheItems is above zero. The result, even null, is
    /// remembered in _caches.
    /// </summary>
    private UnityContentCache GetCache(string contentType)
    {
      UnityContentCache cache = null;

      if (!_caches.TryGetValue(contentType, out cache))
      {
        var configFound = false;

        foreach (ContentCacheConfiguration.ContentTypeConfiguration contentTypeConfiguration in AssetHolder<ContentCacheConfiguration>.Instance.ContentTypes)
        {
          if (contentTypeConfiguration.ContentType != contentType)
          {
            continue;
          }

          configFound = true;
          if (contentTypeConfiguration.MaxCacheItems > 0)
          {
            cache = new UnityContentCache(contentType, contentTypeConfiguration.MaxCacheItems);
          }
          break;
        }

        // Because the result is remembered below, this warning appears once per type.
        if (!configFound)
        {
          _log.Warn(() => "No ContentCacheConfiguration for " + contentType);
        }

        _caches.Add(contentType, cache);
      }

      return cache;
    }

    /// <summary>
    /// Reports false and stores nothing when any item still lacks content. A single item's array is
    /// stored as it is; several are joined in list order. For example, items of 3 and 5 bytes give
    /// an 8-byte array with the second item starting at offset 5.
    /// </summary>
    private void Finish(Guid transactionId, List<ClientContentItem> items, Action<bool> onLoaded)
    {
      if (!IsComplete(items))
      {
        onLoaded(false);
        return;
      }

      if (items.Count == 1)
      {
        _contents.Add(transactionId, items[0].Content);
      }
      else
      {
        byte[] combined = new byte[GetCombinedSize(items)];
        int offset = 0;

        for (int i = 0; i < items.Count; i++)
        {
          var item = items[i].Content;

          Buffer.BlockCopy(item, 0, combined, offset, item.Length);

          offset += item.Length;
        }

        _contents.Add(transactionId, combined);
      }
      onLoaded(true);
    }

    private int GetCombinedSize(List<ClientContentItem> items)
    {
      int size = 0;

      for (int i = 0; i < items.Count; i++)
      {
        size += items[i].Content.Length;
      }

      return size;
    }

    /// <summary>
    /// Only the first caller for a url sends a request; later callers, before the response, are
    /// added to the multicast delegate and receive the same data, or null on failure.
    /// </summary>
    private void DownloadItem(string url, Action<byte[]> onData)
    {
      if (_onDownloaded.ContainsKey(url))
      {
        _onDownloaded[url] += (data) =>
        {
          onData(data);
        };
        return;
      }

      _onDownloaded[url] = (data) =>
      {
        onData(data);
      };

      _log.Trace(() => string.Format("DownloadItem {0}", url));
      var req = new HTTPRequest(new Uri(url), true, true, (req2, resp2) =>
      {
        if (_requests.Remove(req2) == false)
        {
          // Download was aborted but the response came late
          return;
        }

        // Removed before the chained callbacks run, so a callback that requests the same url
        // starts a new request.
        var onDownloaded = _onDownloaded[url];
        _onDownloaded.Remove(url);

        // A failed or missing response sends null to every waiter.
        if (resp2 != null && resp2.IsSuccess)
        {
          onDownloaded(resp2.Data);
        }
        else
        {
          onDownloaded(null);
        }
      });
      // Added before Send so the response callback finds the request in _requests and treats it as
      // live.
      _requests.Add(req);
      req.Send();
    }

    private bool IsComplete(List<ClientContentItem> items)
    {
      for (int i = 0; i < items.Count; i++)
      {
        if (items[i].Content == null)
        {
          return false;
        }
      }

      return true;
    }
  }

  /// <summary>
  /// Adapts ILoggingService to a named logger, passing each entry delegate on without evaluating it
  /// here.
  /// </summary>
  public class UnityLoggingService : ILoggingService
  {
    private ILog _log;

    public UnityLoggingService(string name)
    {
      _log = LogManager.GetLogger(name);
    }

    void ILoggingService.Trace(LogEntryDelegate d)
    {
      _log.Trace(() => d());
    }

    void ILoggingService.Debug(LogEntryDelegate d)
    {
      _log.Debug(() => d());
    }

    void ILoggingService.Info(LogEntryDelegate d)
    {
      _log.Info(() => d());
    }

    void ILoggingService.Warn(LogEntryDelegate d)
    {
      _log.Warn(() => d());
    }

    void ILoggingService.Error(LogEntryDelegate d)
    {
      _log.Error(() => d());
    }

    void ILoggingService.Fatal(LogEntryDelegate d)
    {
      _log.Fatal(() => d());
    }
  }

  /// <summary>
  /// Unity implementation for IIapService.
  /// </summary>
  public class UnityIapService : IIapService
  {
    public UnityIapService()
    {
    }

    public void Validate(Guid transactionId, PurchaseProduct product, PurchaseReceipt receipt)
    {
    }

    public void UpdatePurchaseStatus(Guid transactionId, PurchaseStatus status)
    {
    }

    public void UpdatePurchaseStatus(Guid transactionId, PurchaseStatus status, string message)
    {
    }
  }

  /// <summary>
  /// Unity implementation for IClientInboxService
  /// </summary>
  public class UnityInboxService : IClientInboxService
  {
    public delegate void SendDelegate(byte[] data);

    public SendDelegate OnSend;

    /// <summary>
    /// Payloads are kept in arrival order; GetPayload throws InvalidOperationException when the
    /// queue is empty.
    /// </summary>
    private Queue<byte[]> _payloads = new Queue<byte[]>();

    public UnityInboxService()
    {
    }

    public void Subscribe()
    {
    }

    public byte[] GetPayload()
    {
      return _payloads.Dequeue();
    }

    public void StorePayload(byte[] payload)
    {
      _payloads.Enqueue(payload);
    }

    public void Send(byte[] payload)
    {
      // With no OnSend handler, the payload is dropped.
      if (OnSend != null)
      {
        OnSend(payload);
      }
    }

    /// <summary>
    /// Packs the type byte followed by the command into one message and sends it through OnSend.
    /// </summary>
    public void Send(byte type, byte[] command)
    {
      var rawMessage = BrivatecMessageBuilder
        .Package(1048576)
        .Write(type)
        .Write(command)
        .BuildCopy();

      Send(rawMessage);
    }
  }

  public class UnityAnalyticService : IAnalyticService
  {
    public UnityAnalyticService()
    {
    }

    public Guid SendEvent(string eventType, Dictionary<string, string> properties)
    {
      return Guid.Empty;
    }

    public void SendEvent(AnalyticsEvent analyticsEvent)
    {
    }
  }

  public class UnityWalletService : IWalletService
  {
    private Guid _walletId;

    public UnityWalletService()
    {
      // A new random id per instance, so each service object reports a different wallet.
      _walletId = Guid.NewGuid();
    }

    public Guid WalletId
    {
      get
      {
        return _walletId;
      }
    }

    public void Create(byte[] data)
    {
    }

    public List<Purchase> GetPendingPurchases()
    {
      return new List<Purchase>();
    }

    public void Send(byte[] payload)
    {
    }

    public void ValidatePurchase(Guid transactionId, Guid productId)
    {
    }
  }

  public class UnityCommunicationService : ICommunicationService
  {
    public UnityCommunicationService()
    {
    }

    public void CancelPush(List<string> scheduledNotificationIds)
    {
    }

    public void SendPush(string message, string androidTitle, int iosBadgeNumber, List<Guid> publicIds, long scheduledTimeEpochSeconds = 0)
    {
    }
  }

  /// <summary>
  /// Turns shared-model calls into events for a host; each call does nothing when its delegate is
  /// unassigned.
  /// </summary>
  public class UnitySharedModelService : ISharedModelService
  {
    public delegate void PublishDelegate(Guid id, byte[] data);
    public delegate void LoadSharedModelDelegate(Guid id, byte[] data);
    public delegate void SubscribeDelegate(Guid id, long requestId);
    public delegate void UnsubscribeDelegate(Guid id);

    public PublishDelegate OnPublish;
    public LoadSharedModelDelegate OnLoadSharedModel;
    public SubscribeDelegate OnSubscribe;
    public UnsubscribeDelegate OnUnsubscribe;

    private readonly ILog _log = LogManager.GetLogger<UnityBrokerService>();

    public UnitySharedModelService()
    {
    }

    void ISharedModelService.CreateSharedModel(byte[] data)
    {
      _log.Trace(() => "CreateSharedModel");

      if (OnLoadSharedModel != null)
      {
        // A new model gets a fresh id and is reported through OnLoadSharedModel, the same delegate
        // a load uses.
        var id = Guid.NewGuid();
        OnLoadSharedModel(id, data);
      }
    }

    void ISharedModelService.LoadSharedModel(Guid id)
    {
      _log.Trace(() => string.Format("LoadSharedModel {0}", id));

      if (OnLoadSharedModel != null)
      {
        // Reads the model saved on the device under the id's string form.
        var data = UnityStorageService.LoadModel(id.ToString());
        OnLoadSharedModel(id, data);
      }
    }

    void ISharedModelService.UnloadSharedModel(Guid id)
    {
      _log.Trace(() => string.Format("UnloadSharedModel {0}", id));

      // Unloading is reported to the host as an unsubscribe.
      if (OnUnsubscribe != null)
      {
        OnUnsubscribe(id);
      }
    }

    void ISharedModelService.Execute(Guid id, Guid senderId, byte[] payload)
    {
      _log.Trace(() => string.Format("Publish {0}", id));

      if (OnPublish != null)
      {
        // Frames the message as SharedCommand, model id, sender id and payload; the bytes are
        // taken before the using block disposes the builder.
        using (var builder = BrivatecMessageBuilder.Command())
        {
          var messageData = builder
            .Write(PlatformCommand.SharedCommand)
            .Write(id)
            .Write(senderId)
            .Write(payload)
            .BuildCopy();

          OnPublish(id, messageData);
        }
      }
    }
  }
}
