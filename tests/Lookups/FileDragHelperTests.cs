/*
 * Runs a real drag and drop between the example program's two windows. Drag runs on the UI thread
 * and yields a task with the dropped paths, while xdotool, capped at 20 seconds by timeout,
 * presses on the source window and moves onto the window named Drop here.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests.Lookups {
    public class FileDragHelperTests {
        // The example's two windows (LookupExample drag); xdotool drags from the host's window onto the other.
        [Fact]
        public void TheAddedFilesAreDroppedOnAnotherWindow() {
            var drag = UiThread.Run(() => LookupExample.Program.Drag(new[] { "/tmp/a.mp3", "/tmp/b c.mp3" }));
            Process.Start("timeout", "20 xdotool search --sync --onlyvisible --name \"Drop here\" sleep 0.5 mousemove 100 100 mousedown 1 sleep 0.3 mousemove 350 100 sleep 0.3 mousemove 400 100 sleep 0.3 mouseup 1").WaitForExit();
            // If no drop has finished after 10 seconds, every open form is closed through
            // BeginInvoke so the UI thread and the task can end before the assertion; the path
            // with a space checks that names are not split.
            if (!drag.Wait(10000))
                foreach (var form in Application.OpenForms.Cast<Form>().ToList()) form.BeginInvoke(new Action(form.Close));
            Assert.Equal(new[] { "/tmp/a.mp3", "/tmp/b c.mp3" }, drag.Result);
        }
    }
}
