using System.Threading;

namespace lorrevia.com.Bridge.Common {
  /// <summary>
  /// 名前付きMutexによる排他制御クラス
  /// </summary>
  public class WaitMutex : DisposeBase {
    /// <summary>
    /// Mutex範囲コード
    /// </summary>
    public enum MutexRangeCode {
      /// <summary>
      /// HttpCore限定
      /// </summary>
      Ltd_HttpCore
    }

    /// <summary>
    /// コンストラクタ（Mutex取得まで待機）
    /// </summary>
    /// <param name="inName">Mutex名</param>
    /// <param name="inRangeCode">Mutex範囲コード</param>
    public WaitMutex(string inName, MutexRangeCode inRangeCode) {
      // The range code is part of the name, so each range has a mutex of its own.
      Mutex mutex = new Mutex(false, inName + "." + inRangeCode);

      mutex.WaitOne();

      AddRelease(() => {
        mutex.ReleaseMutex();
        mutex.Dispose();
      });
    }
  }
}
