/*
 * Holds the state the launcher's screens bind to. Each setter stores a value and raises
 * PropertyChanged through ObservableBase only when it differs from the value held, so setting the
 * same value again leaves bindings untouched.
 */
using System.Collections.Generic;

namespace Valvoto.Launcher.Models
{
    /// <summary>
    /// The state the launcher's screens bind to; each property notifies when it changes.
    /// </summary>
    public sealed class ProgressViewModel : ObservableBase
    {
        private bool _unreadNotify;
        /// <summary>
        /// Starts null, as do the other reference fields, until its property is first set.
        /// </summary>
        private string _launcherTask;
        private string _titleName;
        private Dictionary<string, string> _localizedResource;

        public bool UnreadNotify
        {
            get => _unreadNotify;
            set
            {
                if (_unreadNotify != value)
                {
                    _unreadNotify = value;
                    OnPropertyChanged(nameof(UnreadNotify));
                }
            }
        }

        public string LauncherTask
        {
            get => _launcherTask;
            set
            {
                // For strings != compares text, so an equal string from another source raises
                // nothing.
                if (_launcherTask != value)
                {
                    _launcherTask = value;
                    OnPropertyChanged(nameof(LauncherTask));
                }
            }
        }

        public string TitleName
        {
            get => _titleName;
            set
            {
                if (_titleName != value)
                {
                    _titleName = value;
                    OnPropertyChanged(nameof(TitleName));
                }
            }
        }

        public Dictionary<string, string> LocalizedResource
        {
            get => _localizedResource;
            set
            {
                // Here != compares references: a new dictionary with equal entries still notifies,
                // while editing entries of the one held raises nothing.
                if (_localizedResource != value)
                {
                    _localizedResource = value;
                    OnPropertyChanged(nameof(LocalizedResource));
                }
            }
        }
    }
}
