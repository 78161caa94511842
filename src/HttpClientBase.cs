/*
 * Keeps one process-wide proxy setting for HttpClient controllers and exposes it as an IWebProxy.
 */
using System.Net;
using lorrevia.com.Bridge.BRGWebProxy;

namespace lorrevia.com.Bridge.Common {
  /// <summary>
  /// HttpClient使用Controller基本クラス
  /// </summary>
  public abstract class HttpClientBase : HttpControlBase {
    /// <summary>
    /// サーバレベルProxy設定プロパティ（設定まではProxy不使用）
    /// </summary>
    public static WebProxyInfo WebProxyInfoLevelServer { get; set; } = new WebProxyInfo();

    /// <summary>
    /// サーバレベルProxy設定から作成したProxyプロパティ
    /// </summary>
    public static IWebProxy Proxy {
      // Each read builds a new WebProxy from the current address.
      get {
        return new WebProxy(WebProxyInfoLevelServer.ProxyAddress);
      }
    }
  }
}
