/*
 * Reads BRGHttpClient.ini from the application base directory once, on the first read of
 * INIInstance, and keeps the connection limit and the per-host lease timeouts it lists. Each line
 * is split at its first '=', and keys the switch does not name are ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace lorrevia.com.Bridge.FileIO {
  /// <summary>
  /// 設定ファイルBRGHttpClient.ini読込クラス
  /// </summary>
  public class INIBRGHttpClient {
    /// <summary>
    /// 設定ファイル名
    /// </summary>
    private const string c_FileName = "BRGHttpClient.ini";

    /// <summary>
    /// 設定インスタンス（初回参照時に一度だけ読込）
    /// </summary>
    public static INIBRGHttpClient INIInstance {
      get {
        return s_INIInstance.Value;
      }
    }
    /// <summary>
    /// The default Lazy mode runs this factory only once, even when several threads read
    /// INIInstance for the first time together.
    /// </summary>
    private static readonly Lazy<INIBRGHttpClient> s_INIInstance = new Lazy<INIBRGHttpClient>(
      () => new INIBRGHttpClient(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, c_FileName)));

    /// <summary>
    /// ServicePointManager.DefaultConnectionLimit設定値
    /// </summary>
    public int DefaultConnectionLimit { get; private set; }

    /// <summary>
    /// ConnectionLeaseTimeout設定一覧（ファイル記載順）
    /// </summary>
    public List<ConnectionLeaseTimeout> ConnectionLeaseTimeoutMembers { get; } = new List<ConnectionLeaseTimeout>();

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="inPath">設定ファイルパス</param>
    private INIBRGHttpClient(string inPath) {
      foreach (string line in File.ReadAllLines(inPath)) {
        // Section headers and comments carry no value.
        int index = line.IndexOf('=');

        // A line whose first non-space character is ';' is skipped even when it contains '='.
        if (line.TrimStart().StartsWith(";") || (index < 0)) {
          continue;
        }

        string value = line.Substring(index + 1).Trim();

        // Keys are trimmed and compared case-sensitively; a repeated DefaultConnectionLimit keeps
        // the last value, while each ConnectionLeaseTimeout line adds one entry, e.g.
        // "ConnectionLeaseTimeout = localhost,80,60000".
        switch (line.Substring(0, index).Trim()) {
          case "DefaultConnectionLimit":
            DefaultConnectionLimit = int.Parse(value);
            break;
          case "ConnectionLeaseTimeout":
            ConnectionLeaseTimeoutMembers.Add(new ConnectionLeaseTimeout(value));
            break;
        }
      }
    }
  }
}
