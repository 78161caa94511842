namespace lorrevia.com.Bridge.Common {
  /// <summary>
  /// HttpClientへのController基本クラス
  /// </summary>
  public abstract class HttpControlBase : DisposeBase {
    /// <summary>
    /// 処理モード指定コード
    /// </summary>
    public enum ProcessModeCode{
      /// <summary>
      /// 汎用コード
      /// </summary>
      GenealCode = 999,
      
      /// <summary>
      /// WindowsForm
      /// </summary>
      WindowsForm = 100,

      /// <summary>
      /// ASP.NET
      /// </summary>
      ASPNET = 200
    }

    /// <summary>
    /// 処理モードプロパティ
    /// </summary>
    public static ProcessModeCode ProcessMode {
      get {
        // Until a mode is set, the general code mode is reported.
        if (s_ProcessMode == null) {
          return HttpControlBase.ProcessModeCode.GenealCode;
        } else {
          return (ProcessModeCode)s_ProcessMode;
        }
      }

      set {
        // The mode is static, so one setting applies to every controller in the process.
        s_ProcessMode = value;
      }
    }
    private static ProcessModeCode? s_ProcessMode = null;

    /// <summary>
    /// 汎用コード処理モードプロパティ
    /// </summary>
    public static bool IsGenealCode {
      get {
        if (ProcessMode == ProcessModeCode.GenealCode) {
          return true;
        } else {
          return false;
        }
      }
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public HttpControlBase() {
    }

    /// <summary>
    /// 実行メソッド（最初につける return 不可）
    /// </summary>
    protected abstract void Func_Call();

    /// <summary>
    /// 実行関数
    /// </summary>
    public void Run() {
      Func_Call();
    }
  }
}
