using System;
using System.Net;

namespace lorrevia.com.Bridge.FileIO {
  /// <summary>
  /// ConnectionLeaseTimeout設定1件クラス
  /// </summary>
  public class ConnectionLeaseTimeout {
    /// <summary>
    /// FQDNプロパティ
    /// </summary>
    public string FQDN { get; private set; }

    /// <summary>
    /// Port番号プロパティ
    /// </summary>
    public int Port { get; private set; }

    /// <summary>
    /// タイムアウトプロパティ（ミリ秒）
    /// </summary>
    public int TimeoutMilliseconds { get; private set; }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="inValue">設定値（FQDN,Port,ミリ秒）</param>
    public ConnectionLeaseTimeout(string inValue) {
      string[] items = inValue.Split(',');

      FQDN = items[0].Trim();
      Port = int.Parse(items[1]);
      TimeoutMilliseconds = int.Parse(items[2]);
    }

    /// <summary>
    /// FQDN・Port番号の一致判定
    /// </summary>
    /// <param name="inFQDN">FQDN</param>
    /// <param name="inPort">Port番号</param>
    /// <returns>一致時 true</returns>
    public bool IsMatch(string inFQDN, int inPort) {
      return string.Equals(FQDN, inFQDN, StringComparison.OrdinalIgnoreCase) && (Port == inPort);
    }

    /// <summary>
    /// ServicePointへのConnectionLeaseTimeout設定
    /// </summary>
    /// <param name="inFQDN">FQDN</param>
    /// <param name="inPort">Port番号</param>
    public void SetConnectionLeaseTimeout(string inFQDN, int inPort) {
      // The pool's key holds no scheme, so both service points get the timeout.
      foreach (string scheme in new string[] { "http", "https" }) {
        ServicePointManager.FindServicePoint(new UriBuilder(scheme, inFQDN, inPort).Uri).ConnectionLeaseTimeout = TimeoutMilliseconds;
      }
    }
  }
}
