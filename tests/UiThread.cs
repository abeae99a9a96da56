using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Tests {
    /// <summary>
    /// The one thread on which the tests open WinForms dialogs: Mono's WinForms does not take
    /// dialogs from a second thread once the first that showed one has ended.
    /// </summary>
    static class UiThread {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static UiThread() {
            var thread = new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static Task<T> Run<T>(Func<T> function) {
            var done = new TaskCompletionSource<T>();
            work.Add(() => {
                try { done.SetResult(function()); } catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }
    }
}
