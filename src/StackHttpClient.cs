/*
 * Keeps a process-wide pool of HttpClient wrappers keyed by host, port and timeout, so callers
 * reuse a client instead of opening new sockets for each request. GetStackHttpClient takes a
 * matching idle instance out of the pool or builds a new one. SetStackHttpClient puts an instance
 * back after use, and ClearStackHttpClient disposes the pooled ones. All three work under the same
 * named WaitMutex, so the pool list is changed by one caller at a time. The first Get call also
 * applies the ServicePointManager defaults.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using lorrevia.com.Bridge.Common;
using System.Net.Http;
using System.Net;
using lorrevia.com.Bridge.FileIO;
using lorrevia.com.Bridge.BRGWebProxy;

namespace lorrevia.com.Bridge.Common {
  /// <summary>
  /// クラスHttpClientの連続HTTP発行によるSocket不足例外回避スレッドセーフ化クラス
  /// </summary>
  public class StackHttpClient : DisposeBase {
    #region staticメンバ

    /// <summary>
    /// Stays null until the first GetStackHttpClient call creates it. ClearStackHttpClient empties
    /// it but never resets it to null, so the ServicePointManager setup runs only on that first
    /// call.
    /// </summary>
    private static List<StackHttpClient> s_StackHttpClientList;

    private const string c_WaitMutex = "lorrevia.com.Bridge.Common.StackHttpClient";

    /// <summary>
    /// HttpClient取得関数
    /// </summary>
    /// <param name="inFQDN">FQDN</param>
    /// <param name="inPort">Port番号</param>
    /// <param name="inTimeoutMilliseconds">タイムアウト値（ミリ秒）</param>
    /// <returns>取得したHttpClient</returns>
    public static StackHttpClient GetStackHttpClient(
      string inFQDN,
      int inPort,
      int inTimeoutMilliseconds
    ) {
      using (new WaitMutex(
        c_WaitMutex,
        WaitMutex.MutexRangeCode.Ltd_HttpCore
      )) {
        if (s_StackHttpClientList == null) {
          doSetServicePointManager();

          s_StackHttpClientList = new List<StackHttpClient>();

          return new StackHttpClient(inFQDN, inPort, inTimeoutMilliseconds);
        } else {
          StackHttpClient rSHC = null;

          foreach (StackHttpClient shc in s_StackHttpClientList) {
            // All three values must be equal to match. For example, the same host and port with
            // 5000 ms and 10000 ms timeouts give two separate clients.
            if ((shc.FQDN == inFQDN)
                && (shc.Port == inPort)
                && (shc.TimeoutMilliseconds == inTimeoutMilliseconds)) {

              rSHC = shc;
              break;
            }
          }

          if (rSHC == null) {
            return new StackHttpClient(inFQDN, inPort, inTimeoutMilliseconds);
          } else {
            // Taking the entry out of the list hands it to this caller alone until
            // SetStackHttpClient adds it back.
            s_StackHttpClientList.Remove(rSHC);

            return rSHC;
          }
        }
      }
    }

    /// <summary>
    /// ServicePointManager初期設定
    /// </summary>
    private static void doSetServicePointManager() {
      ServicePointManager.Expect100Continue = false;
      ServicePointManager.DefaultConnectionLimit = INIBRGHttpClient.INIInstance.DefaultConnectionLimit;
    }

    /// <summary>
    /// HttpClient再利用関数
    /// </summary>
    /// <param name="inStackHttpClient">再利用したいHttpClient</param>
    public static void SetStackHttpClient(StackHttpClient inStackHttpClient) {
      using (new WaitMutex(
        c_WaitMutex,
        WaitMutex.MutexRangeCode.Ltd_HttpCore
      )) {
        s_StackHttpClientList.Add(inStackHttpClient);
      }
    }

    /// <summary>
    /// 正常終了前のHttpClient解放
    /// </summary>
    public static void ClearStackHttpClient() {
      using (new WaitMutex(
        c_WaitMutex,
        WaitMutex.MutexRangeCode.Ltd_HttpCore
      )) {
        if (s_StackHttpClientList == null) {
          return;
        }

        // Only idle instances are in the list. Instances still checked out by callers are not
        // disposed here.
        foreach (StackHttpClient shc in s_StackHttpClientList) {
          shc.Dispose();
        }

        s_StackHttpClientList.Clear();
      }
    }

    #endregion

    /// <summary>
    /// FQDNプロパティ
    /// </summary>
    public string FQDN {
      get;
      private set;
    }

    /// <summary>
    /// Port番号プロパティ
    /// </summary>
    public int Port {
      get;
      private set;
    }

    /// <summary>
    /// タイムアウトプロパティ（ミリ秒）
    /// </summary>
    public int TimeoutMilliseconds {
      get;
      private set;
    }

    /// <summary>
    /// HttpClientHandlerプロパティ
    /// </summary>
    private HttpClientHandler HttpClientHandler {
      get;
      set;
    }

    /// <summary>
    /// HttpClientプロパティ
    /// </summary>
    public HttpClient HttpClient {
      get;
      private set;
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="inFQDN">FQDN</param>
    /// <param name="inPort">Port番号</param>
    /// <param name="inTimeoutMilliseconds">タイムアウト値（ミリ秒）</param>
    private StackHttpClient(
      string inFQDN,
      int inPort,
      int inTimeoutMilliseconds
    ) {
      // The release is registered before any setup. The catch below also calls doRelease directly,
      // so a failure partway through leaves no handler or client open before the exception is
      // rethrown.
      AddRelease(doRelease);

      try {
        FQDN = inFQDN;
        Port = inPort;
        TimeoutMilliseconds = inTimeoutMilliseconds;

        this.HttpClientHandler = new HttpClientHandler();
        // Redirect responses are returned to the caller instead of being followed.
        this.HttpClientHandler.AllowAutoRedirect = false;

        if (HttpClientBase.WebProxyInfoLevelServer.UseProxyServer) {
          HttpClientHandler.UseProxy = true;
          HttpClientHandler.Proxy = HttpClientBase.Proxy;
        } else {
          HttpClientHandler.UseProxy = false;
        }

        this.HttpClient = new HttpClient(this.HttpClientHandler);
        // The timeout is part of the pool key, so it stays fixed for the lifetime of this
        // instance.
        this.HttpClient.Timeout = TimeSpan.FromMilliseconds(TimeoutMilliseconds);
        this.HttpClient.MaxResponseContentBufferSize = Int32.MaxValue;

        // Only the first entry that matches this host and port sets its lease timeout. Later
        // matching entries are skipped.
        foreach (ConnectionLeaseTimeout clt in INIBRGHttpClient.INIInstance.ConnectionLeaseTimeoutMembers) {
          if (clt.IsMatch(FQDN, Port)) {
            clt.SetConnectionLeaseTimeout(FQDN, Port);

            break;
          }
        }
      } catch {
        doRelease();

        throw;
      }
    }

    /// <summary>
    /// HttpClientの解放
    /// </summary>
    private void doRelease() {
      // Each object is set to null after disposal, so running this more than once does not dispose
      // it twice.
      if (this.HttpClient != null) {
        this.HttpClient.Dispose();
        this.HttpClient = null;
      }

      if (this.HttpClientHandler != null) {
        this.HttpClientHandler.Dispose();
        this.HttpClientHandler = null;
      }
    }
  }
}
