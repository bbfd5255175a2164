/*
 * Holds the launcher's status as a string and raises a change notification through ObservableBase
 * whenever it changes. The status starts as "Initializing". Instance creates one shared object
 * lazily under a lock, although the public constructor still lets other instances be made.
 */
namespace App.Languages
{
    /// <summary>
    /// ランチャー状態遷移状態管理クラス
    /// </summary>
    public sealed class StatusModel : ObservableBase
    {
        private static StatusModel _instance;
        private static readonly object padlock = new object();

        public StatusModel()
        {
            StatusCode = "Initializing";
        }

        /// <summary>
        /// ランチャー全体の状態を示します。
        /// </summary>
        public static StatusModel Instance
        {
            get
            {
                // Locks on every get, so concurrent first calls cannot create two instances.
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new StatusModel();
                    }
                    return _instance;
                }
            }
        }

        private string _StatusCode;
        public string StatusCode
        {
            get
            {
                return _StatusCode;
            }

            set
            {
                // Assigning the current value raises no notification.
                if (_StatusCode != value)
                {
                    _StatusCode = value;
                    OnPropertyChanged(nameof(StatusCode));
                }
            }
        }
    }
}
