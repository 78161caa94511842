using System;
using System.Net.Http;
using lorrevia.com.Bridge.Common;

namespace lorrevia.com.Bridge.Example {
  /// <summary>
  /// プール済みHttpClientでGETを発行するController
  /// </summary>
  public class GetController : HttpClientBase {
    /// <summary>
    /// FQDNプロパティ
    /// </summary>
    public string FQDN { get; set; }

    /// <summary>
    /// Port番号プロパティ
    /// </summary>
    public int Port { get; set; }

    /// <summary>
    /// パスプロパティ
    /// </summary>
    public string Path { get; set; }

    /// <summary>
    /// 実行メソッド
    /// </summary>
    protected override void Func_Call() {
      StackHttpClient shc = StackHttpClient.GetStackHttpClient(FQDN, Port, 10000);

      try {
        HttpResponseMessage response = shc.HttpClient.GetAsync("http://" + FQDN + ":" + Port + "/" + Path).Result;
        Console.WriteLine((int)response.StatusCode + " " + response.StatusCode + ", " + response.Content.ReadAsByteArrayAsync().Result.Length + " bytes");
      } finally {
        // Handing the client back lets the next run reuse it.
        StackHttpClient.SetStackHttpClient(shc);
      }
    }
  }

  /// <summary>
  /// 使用例プログラム
  /// </summary>
  public static class Program {
    /// <summary>
    /// エントリポイント
    /// </summary>
    /// <param name="inArgs">HOST PORT [PATH]</param>
    public static int Main(string[] inArgs) {
      if (inArgs.Length < 2) {
        Console.WriteLine("usage: example HOST PORT [PATH]");
        return 1;
      }

      GetController controller = new GetController {
        FQDN = inArgs[0],
        Port = int.Parse(inArgs[1]),
        Path = (inArgs.Length > 2) ? inArgs[2] : ""
      };

      try {
        controller.Run();
        controller.Run();
      } finally {
        StackHttpClient.ClearStackHttpClient();
      }

      return 0;
    }
  }
}
