/*
 * Shows the outcome of a move or undo run. It has a bold summary, a removed-folder line only for
 * undo runs that removed some, two log locations, a problem heading, a list of failed then skipped
 * files, and an OK button. Each row is appended onto one two-column TableLayoutPanel, and a
 * running row index tracks the position.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FileOrganizer {
    public sealed class ResultDialog : Form {
        /// <summary>
        /// This form is for normal runs, which never show the removed-folder line.
        /// </summary>
        public ResultDialog(string title, RunResult result, bool cancelled) : this(title, result, cancelled, false) { }

        public ResultDialog(string title, RunResult result, bool cancelled, bool isUndo) {
            Text = title;
            Font = new Font("맑은 고딕", 9F);
            MinimumSize = new Size(720, 460);
            ClientSize = new Size(760, 500);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            // RowCount must match the rows added below: six, plus one for the removed-folder line,
            // which uses the same condition.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(12), ColumnCount = 2, RowCount = isUndo && result.RemovedFolders > 0 ? 7 : 6 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            int row = 0;

            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // The bottom margin shrinks when the folder line follows the summary.
            var summary = new Label { AutoSize = true, Font = new Font(Font, FontStyle.Bold), Margin = new Padding(0, 0, 0, isUndo && result.RemovedFolders > 0 ? 4 : 10) };
            // The first word changes for undo, and the cancellation note appears only when the run
            // was cancelled.
            summary.Text = string.Format(
                "{0} {1}개   ·   건너뜀 {2}개   ·   실패 {3}개{4}",
                isUndo ? "되돌림" : "옮김", result.Moved,
                result.Skipped.Count, result.Failed.Count,
                cancelled ? "   (취소되어 여기까지 처리했습니다)" : "");
            layout.Controls.Add(summary, 0, row);
            layout.SetColumnSpan(summary, 2);
            row++;

            if (isUndo && result.RemovedFolders > 0) {
                layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                var folders = new Label { AutoSize = true, Margin = new Padding(0, 0, 0, 8) };
                folders.Text = string.Format("빈 폴더 {0}개 정리", result.RemovedFolders);
                layout.Controls.Add(folders, 0, row);
                layout.SetColumnSpan(folders, 2);
                row++;
            }

            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // A null log path shows a placeholder instead of an empty box.
            AddLogRow(layout, "원본 기록:", result.LogPath ?? "(생성되지 않음)", row);
            row++;
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            AddLogRow(layout, "사본 기록:", result.LogCopyPath ?? "(해당 없음)", row);
            row++;

            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            var listLabel = new Label { AutoSize = true, Margin = new Padding(0, 8, 0, 4) };
            // Failed and skipped items are counted together; when there are none, the heading says
            // so and the list stays empty.
            int problemCount = result.Failed.Count + result.Skipped.Count;
            listLabel.Text = problemCount == 0
                ? "건너뛰거나 실패한 항목이 없습니다."
                : string.Format("건너뜀·실패 목록 ({0}건):", problemCount);
            layout.Controls.Add(listLabel, 0, row);
            layout.SetColumnSpan(listLabel, 2);
            row++;

            // Only this row takes the remaining height, so resizing the dialog grows just the
            // list.
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
            list.Columns.Add("구분", 76);
            list.Columns.Add("파일", 360);
            list.Columns.Add("이유", 270);
            // Failed entries come first, tinted red; a null path or reason shows as blank.
            foreach (SkippedItem item in result.Failed) {
                var entry = new ListViewItem(new[] { "실패", item.Path ?? "", item.Reason ?? "" });
                entry.BackColor = Color.FromArgb(255, 236, 236);
                entry.ForeColor = Color.DarkRed;
                list.Items.Add(entry);
            }
            foreach (SkippedItem item in result.Skipped)
                list.Items.Add(new ListViewItem(new[] { "건너뜀", item.Path ?? "", item.Reason ?? "" }));
            layout.Controls.Add(list, 0, row);
            layout.SetColumnSpan(list, 2);
            row++;

            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // DialogResult closes the dialog with OK, and making the button both accept and cancel
            // button lets Enter and Esc do the same.
            var ok = new Button { Text = "확인", DialogResult = DialogResult.OK, MinimumSize = new Size(92, 30), Anchor = AnchorStyles.Right, Margin = new Padding(0, 10, 0, 0) };
            layout.Controls.Add(ok, 1, row);

            Controls.Add(layout);
            AcceptButton = ok;
            CancelButton = ok;
        }

        /// <summary>
        /// A read-only text box lets the path be selected and copied, and the window background
        /// keeps it from looking disabled.
        /// </summary>
        private static void AddLogRow(TableLayoutPanel layout, string labelText, string pathText, int row) {
            var label = new Label {
                AutoSize = true, Anchor = AnchorStyles.Left,
                Text = labelText, Margin = new Padding(0, 4, 8, 4)
            };
            var box = new TextBox {
                Dock = DockStyle.Fill, ReadOnly = true, BackColor = SystemColors.Window,
                Text = pathText, Margin = new Padding(0, 2, 0, 2)
            };
            layout.Controls.Add(label, 0, row);
            layout.Controls.Add(box, 1, row);
        }
    }
}
