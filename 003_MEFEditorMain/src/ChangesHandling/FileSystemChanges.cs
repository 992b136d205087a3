using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main.DependencyHandling;

namespace MEFEditor.Main.ChangesHandling
{
    /// <summary>
    /// Watches folders on disk, so that results read from a folder are invalidated when a file in
    /// it is created, changed, renamed or deleted.
    /// </summary>
    internal static class FileSystemChanges
    {
        private static Dictionary<string, FileSystemWatcher> _watchers = new Dictionary<string, FileSystemWatcher>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A dependency that fires on the next change in the folder. All callers asking for one
        /// folder share the dependency until it fires.
        /// </summary>
        public static IDependency GetFolderDependency(string folderPath)
        {
            string path = Path.GetFullPath(folderPath);
            if (!_watchers.ContainsKey(path) && Directory.Exists(path))
                watch(path);

            return DependencyManager.CreateDependency(path, "Folder dependency", DependencyType.AllChanges, path);
        }

        /// <summary>
        /// Watcher events come on a pool thread; they are handed to the thread that asked for the
        /// dependency, where the type system runs, through its UI loop; a host without one (a console
        /// program) gets them on a pool thread.
        /// </summary>
        private static void watch(string path)
        {
            var context = SynchronizationContext.Current ?? new SynchronizationContext();
            var watcher = new FileSystemWatcher(path);
            FileSystemEventHandler handler = (sender, e) => context.Post(state => DependencyManager.OnChange(path), null);
            watcher.Changed += handler;
            watcher.Created += handler;
            watcher.Deleted += handler;
            watcher.Renamed += (sender, e) => handler(sender, e);
            watcher.EnableRaisingEvents = true;
            _watchers[path] = watcher;
        }
    }
}
