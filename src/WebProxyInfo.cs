namespace lorrevia.com.Bridge.BRGWebProxy {
  /// <summary>
  /// Proxyサーバ設定情報クラス
  /// </summary>
  public class WebProxyInfo {
    /// <summary>
    /// Proxyサーバ使用プロパティ
    /// </summary>
    public bool UseProxyServer { get; set; }

    /// <summary>
    /// Proxyサーバアドレスプロパティ（例: http://proxy:8080）
    /// </summary>
    public string ProxyAddress { get; set; }
  }
}
