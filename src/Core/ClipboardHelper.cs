/*
 * Wraps WinForms clipboard text access in a retry loop, so a clipboard held by another process
 * delays the call instead of failing it. Each method tries up to ten times, sleeps 100 ms after
 * each ExternalException, and gives up without throwing.
 */
using System;
using System.Threading;

namespace WelbeLix.VSTO.Core
{
    /// <summary>
    /// クリップボード操作を安全に行うためのヘルパー。
    /// 他アプリケーションとの競合によるエラー（OpenClipboard failed）を防ぎます。
    /// </summary>
    public static class ClipboardHelper
    {
        private const int MaxRetries = 10;
        private const int DelayMs = 100;

        /// <summary>
        /// 安全にテキストをクリップボードに設定します。
        /// 失敗した場合はリトライし、最終的にエラーを無視します。
        /// </summary>
        public static void SetText(string text)
        {
            // Null or empty text returns before the clipboard is touched, so its current content
            // is kept.
            if (string.IsNullOrEmpty(text)) return;

            // At most ten attempts and about one second of sleeping on the calling thread; after
            // the last failure the method returns silently.
            for (int i = 0; i < MaxRetries; i++)
            {
                try
                {
                    System.Windows.Forms.Clipboard.SetText(text, System.Windows.Forms.TextDataFormat.UnicodeText);
                    return; // 成功
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {
                    // クリップボードが他のプロセスにより使用中
                    Thread.Sleep(DelayMs);
                }
                catch (Exception)
                {
                    // その他のエラーは即座にキャンセル
                    return;
                }
            }
            // 最終的に失敗してもクラッシュさせない
        }

        /// <summary>
        /// 安全にクリップボードからテキストを取得します。
        /// </summary>
        public static string GetText()
        {
            for (int i = 0; i < MaxRetries; i++)
            {
                try
                {
                    // Unicode text is preferred and plain text is the fallback; a clipboard with
                    // no text of either kind returns an empty string at once, without retrying.
                    if (System.Windows.Forms.Clipboard.ContainsText(System.Windows.Forms.TextDataFormat.UnicodeText))
                    {
                        return System.Windows.Forms.Clipboard.GetText(System.Windows.Forms.TextDataFormat.UnicodeText);
                    }
                    else if (System.Windows.Forms.Clipboard.ContainsText(System.Windows.Forms.TextDataFormat.Text))
                    {
                        return System.Windows.Forms.Clipboard.GetText(System.Windows.Forms.TextDataFormat.Text);
                    }
                    return string.Empty; 
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {
                    Thread.Sleep(DelayMs);
                }
                catch (Exception)
                {
                    // Any other exception, like running out of retries, also yields an empty
                    // string, so a caller cannot tell a failure from a clipboard without text.
                    return string.Empty;
                }
            }
            return string.Empty;
        }
    }
}
