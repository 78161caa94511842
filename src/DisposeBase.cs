using System;
using System.Collections.Generic;

namespace lorrevia.com.Bridge.Common {
  /// <summary>
  /// 解放処理登録型Dispose基本クラス
  /// </summary>
  public abstract class DisposeBase : IDisposable {
    /// <summary>
    /// 登録済み解放処理リスト
    /// </summary>
    private List<Action> ReleaseList { get; } = new List<Action>();

    /// <summary>
    /// 解放済みプロパティ
    /// </summary>
    private bool IsDisposed { get; set; }

    /// <summary>
    /// 解放処理登録
    /// </summary>
    /// <param name="inRelease">解放処理</param>
    protected void AddRelease(Action inRelease) {
      ReleaseList.Add(inRelease);
    }

    /// <summary>
    /// 登録済み解放処理の実行（一度のみ）
    /// </summary>
    public void Dispose() {
      if (IsDisposed) {
        return;
      }

      IsDisposed = true;

      foreach (Action release in ReleaseList) {
        release();
      }
    }
  }
}
