/*
 * Drives the WinForms MainForm on the test thread and reads its private fields by name through
 * reflection. Open installs a WindowsFormsSynchronizationContext, so work posted back to the
 * window runs when Pump calls Application.DoEvents; Pump waits until the busy field clears.
 * CloseOtherWindow starts a WinForms timer before open runs. The timer's ticks are dispatched
 * inside the modal loop that open starts, so the test can inspect and close a dialog and open can
 * return.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FileOrganizer.Tests
{
    /// <summary>Drives MainForm as a user does; needs a display (xvfb-run where there is none).</summary>
    public class WindowTests
    {
        /// <summary>
        /// GetField returns null for a name that does not exist, so renaming a field in MainForm
        /// makes this throw NullReferenceException.
        /// </summary>
        static T Field<T>(MainForm form, string name) =>
            (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        static void Pump(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            // Polls every 10 ms for up to 20 seconds; DoEvents runs the messages queued to this
            // thread in the meantime.
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(20)) { Application.DoEvents(); Thread.Sleep(10); }
            Assert.True(done(), "the window did not finish in time");
        }

        /// <summary>Runs an action that opens a modal window, hands that window to inspect, then closes it.</summary>
        static void WhileModal(MainForm form, Action open, Action<Form> inspect) =>
            Assert.NotNull(CloseOtherWindow(form, open, inspect));

        /// <summary>Runs an action; the first other window it opens is handed to inspect, closed and returned.</summary>
        static Form CloseOtherWindow(MainForm form, Action open, Action<Form> inspect)
        {
            // Stays null when open returns without showing another window, which
            // PickingACategoryInTheGridMovesTheRowAtOnce relies on.
            Form seen = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    // OpenForms includes the main form, so it is excluded, and the first remaining
                    // window is taken.
                    seen = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                    if (seen == null) return;
                    // Stopping before inspect keeps a later tick from handling the same dialog a
                    // second time.
                    timer.Stop();
                    inspect(seen);
                    seen.Close();
                };
                timer.Start();
                // While a modal dialog is open this call blocks, and the timer ticks run inside
                // its message loop.
                open();
            }
            return seen;
        }

        static MainForm Open(string source)
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var form = new MainForm();
            form.Show();
            // Setting the source also fills the target box, as the first test checks.
            Field<TextBox>(form, "sourceBox").Text = source;
            return form;
        }

        [Fact]
        public void WindowOpensAndFillsTheTargetUntilTypedByHand()
        {
            using (var box = new Sandbox())
            using (MainForm form = Open(Path.Combine(box.Root, "a")))
            {
                Assert.True(form.Visible);
                TextBox source = Field<TextBox>(form, "sourceBox"), target = Field<TextBox>(form, "targetBox");
                Assert.Equal(Path.Combine(box.Root, "a", "정리됨"), target.Text);
                source.Text = Path.Combine(box.Root, "b");
                Assert.Equal(Path.Combine(box.Root, "b", "정리됨"), target.Text);
                // A target typed by hand stops following the source, so the change to c keeps it.
                target.Text = Path.Combine(box.Root, "mine");
                source.Text = Path.Combine(box.Root, "c");
                Assert.Equal(Path.Combine(box.Root, "mine"), target.Text);
            }
        }

        [Fact]
        public void PreviewFillsTheGridAndListsSkippedItemsAndWarnings()
        {
            using (var box = new Sandbox())
            {
                box.File("src/수업_지도안.hwp");
                box.File("src/~$임시.docx");
                box.File("data/categories.txt", "수업=수업\n잘못된 줄\n");
                using (MainForm form = Open(Path.Combine(box.Root, "src")))
                {
                    Field<Button>(form, "previewButton").PerformClick();
                    Pump(() => !Field<bool>(form, "busy"));

                    DataGridView grid = Field<DataGridView>(form, "grid");
                    // The temp file is skipped, so only the hwp file fills a row.
                    Assert.Equal(1, grid.RowCount);
                    // Column 7 shows the planned path relative to the target folder.
                    Assert.Equal(Path.Combine("2019", "수업", "수업_지도안.hwp"), grid.Rows[0].Cells[7].Value);
                    Assert.Equal("전체 1개 · 옮길 파일 1개 · 순번 0개 · 건너뜀 1개", Field<Label>(form, "statusLabel").Text);
                    Assert.True(Field<Button>(form, "runButton").Enabled);

                    Assert.Equal("설정 파일 경고 1건", Field<LinkLabel>(form, "warningsLink").Text);
                    // The click handler is invoked through reflection with null sender and
                    // arguments; the dialog's first control holds a TextBox showing the warning
                    // line.
                    WhileModal(form, () => typeof(MainForm).GetMethod("WarningsLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null }),
                        dialog => Assert.Contains(dialog.Controls[0].Controls.OfType<TextBox>(), t => t.Text == "categories.txt 2번째 줄: 설정 형식이 올바르지 않습니다."));
                    // The second column of the skipped list holds the reason.
                    WhileModal(form, Field<Button>(form, "skippedButton").PerformClick,
                        dialog => Assert.Equal("임시 파일", dialog.Controls[0].Controls.OfType<ListView>().Single().Items[0].SubItems[1].Text));
                }
            }
        }

        [Fact]
        public void PickingACategoryInTheGridMovesTheRowAtOnce()
        {
            using (var box = new Sandbox())
            {
                box.File("src/song.mp3");
                box.File("src/memo.txt");
                box.File("src/수업_지도안.hwp");
                using (MainForm form = Open(Path.Combine(box.Root, "src")))
                {
                    Field<Button>(form, "previewButton").PerformClick();
                    Pump(() => !Field<bool>(form, "busy"));

                    DataGridView grid = Field<DataGridView>(form, "grid");
                    DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[1].Value == "song.mp3");
                    // Here no window is expected; a null result shows that editing the category
                    // raised no error dialog.
                    Form errorBox = CloseOtherWindow(form, () =>
                    {
                        grid.CurrentCell = row.Cells[4];
                        grid.BeginEdit(false);
                        var combo = (ComboBox)grid.EditingControl;
                        combo.SelectedItem = "기타";
                        // Setting SelectedItem from code does not raise SelectionChangeCommitted,
                        // so the handler is called through reflection to act as a user's pick; the
                        // path and reason columns update before EndEdit.
                        typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(combo, new object[] { EventArgs.Empty });
                        Assert.Equal(Path.Combine("2019", "기타", "song.mp3"), row.Cells[7].Value);
                        Assert.Equal("수정한 날짜 / 직접 바꿈", row.Cells[6].Value);
                        grid.EndEdit();
                    }, delegate { });
                    Assert.Null(errorBox);
                }
            }
        }

        [Fact]
        public void ClosingIsRefusedWhileATaskRuns()
        {
            using (var box = new Sandbox())
            using (MainForm form = Open(""))
            {
                // Forcing busy to true makes Close show a message instead of closing; the helper
                // closes that message and the form stays visible.
                typeof(MainForm).GetField("busy", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, true);
                WhileModal(form, form.Close, message => { });
                Assert.True(form.Visible);
            }
        }
    }
}
