/*
 * Holds the add-in's shared UI state: the reference mode that picks a basis shape from a
 * selection, and a bullet mode flag. The one instance is created on first access to Instance, and
 * its constructor seeds the reference mode from SettingsManager. Both settable properties raise
 * StateChanged only when the value actually changes, and TriggerUIUpdate raises it with no change.
 * Update information is read from UpdateChecker on every access and is not stored here.
 */
using System;
using Microsoft.Office.Interop.PowerPoint;

namespace WelbeLix.VSTO.Core
{
    /// <summary>
    /// アプリケーション全体で共有される状態を管理するシングルトンクラス
    /// </summary>
    public class AppState
    {
        private static AppState _instance;
        private ReferenceMode _currentReferenceMode;
        private bool _isBulletMode;

        /// <summary>
        /// シングルトンインスタンスを取得します。
        /// </summary>
        public static AppState Instance
        {
            get
            {
                // The instance, and with it the settings read in the constructor, is created on
                // the first get only; every later get returns the same object.
                if (_instance == null)
                {
                    _instance = new AppState();
                }
                return _instance;
            }
        }

        /// <summary>
        /// 現在の基準オブジェクトモードを取得または設定します。
        /// 設定変更時に StateChanged イベントを発行します。
        /// </summary>
        public ReferenceMode CurrentReferenceMode
        {
            get { return _currentReferenceMode; }
            set
            {
                // Assigning the value already held raises no event, so repeated sets cause no
                // redundant UI refresh.
                if (_currentReferenceMode != value)
                {
                    _currentReferenceMode = value;
                    NotifyStateChanged();
                }
            }
        }

        /// <summary>
        /// 箇条書きモードを取得または設定します。
        /// 設定変更時に StateChanged イベントを発行します。
        /// </summary>
        public bool IsBulletMode
        {
            get { return _isBulletMode; }
            set
            {
                if (_isBulletMode != value)
                {
                    _isBulletMode = value;
                    NotifyStateChanged();
                }
            }
        }

        /// <summary>
        /// 状態が変更されたときに発生するイベント。
        /// </summary>
        public event EventHandler StateChanged;

        private void NotifyStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// UI状態の更新通知を手動で発行します。
        /// </summary>
        public void TriggerUIUpdate()
        {
            NotifyStateChanged();
        }

        public bool HasUpdate => UpdateChecker.Instance.HasUpdate;
        public string LatestVersionString => UpdateChecker.Instance.LatestVersion?.ToString(3) ?? "";

        /// <summary>
        /// Settings are read once, here. The settings window sets CurrentReferenceMode itself when
        /// it saves ReferenceObject_FirstSelected.
        /// </summary>
        private AppState()
        {
            // SettingsManagerから初期値を読み込む
            var settings = SettingsManager.Instance;
            
            // The field is written directly, so no StateChanged fires during construction;
            // IsBulletMode is not read from settings and starts as false.
            if (settings.ReferenceObject_FirstSelected)
            {
                _currentReferenceMode = ReferenceMode.FirstSelected;
            }
            else
            {
                _currentReferenceMode = ReferenceMode.LastSelected;
            }
        }

        /// <summary>
        /// 現在のモードに基づいて、基準となるShapeを返します。
        /// </summary>
        public Shape GetBasisShape(ShapeRange shapes)
        {
            // ShapeRange is a COM collection indexed from 1; with three shapes, FirstSelected
            // returns shapes[1] and LastSelected, or any other mode value, returns shapes[3].
            if (shapes == null || shapes.Count == 0) return null;
            
            // 指定Shape取得ロジック
            switch (CurrentReferenceMode)
            {
                case ReferenceMode.FirstSelected:
                    return shapes[1]; // COMは1始まり
                case ReferenceMode.LastSelected:
                default:
                    return shapes[shapes.Count];
            }
        }
    }
}
