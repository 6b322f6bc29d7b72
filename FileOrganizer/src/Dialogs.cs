/*
 * Two modal Windows Forms dialogs and one enum. UndoDialog builds its whole layout in the
 * constructor, shows the given recent paths, and exposes the chosen path and the include-changed
 * choice through read-only properties that the caller reads after the dialog closes. Every route
 * to a path (list selection or the file picker) writes into pathBox, and pathBox's TextChanged
 * alone decides whether OK is enabled. WarningsDialog only displays the config folder and the
 * warning lines, and closes with OK. DateBasis is a plain enum with fixed integer values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace FileOrganizer
{
    /// <summary>
    /// 되돌리기 대상 기록 고르기.
    /// MRU 목록 + "파일에서 고르기..." 버튼.
    /// 바뀐 파일은 기본으로 건너뜀 — 체크하면 되돌림.
    /// </summary>
    public sealed class UndoDialog : Form
    {
        /// <summary>
        /// Holds the recent paths in the order the caller passed them; choosing an item copies its
        /// text into pathBox.
        /// </summary>
        private readonly ListBox recentList = new ListBox();
        /// <summary>
        /// Read-only, so only the list selection and the file picker change its text; it is the
        /// single source for SelectedLogPath and for enabling OK.
        /// </summary>
        private readonly TextBox pathBox = new TextBox();
        private readonly CheckBox includeChangedCheck = new CheckBox();
        private readonly Button okButton = new Button();

        /// <summary>
        /// Trimmed, so surrounding spaces never reach the caller; OK cannot be pressed while this
        /// would be empty.
        /// </summary>
        public string SelectedLogPath { get { return pathBox.Text.Trim(); } }
        public bool IncludeChanged { get { return includeChangedCheck.Checked; } }

        /// <summary>
        /// recentLogs must not be null, since Count is read and the list is enumerated; an empty
        /// list only changes the heading text.
        /// </summary>
        public UndoDialog(IList<string> recentLogs)
        {
            Text = "되돌리기 — 정리 기록 선택";
            Font = new Font("맑은 고딕", 9F);
            MinimumSize = new Size(640, 420);
            ClientSize = new Size(680, 440);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            // Rows are heading, list (takes the spare height), path row, checkbox, note and
            // buttons; the middle column stretches so the path box absorbs extra width.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(12), ColumnCount = 3, RowCount = 6 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var recentLabel = new Label { AutoSize = true, Margin = new Padding(0, 0, 0, 4) };
            recentLabel.Text = recentLogs.Count > 0
                ? "최근 정리 기록 (최근 순):"
                : "최근 정리 기록이 없습니다. 아래에서 CSV 파일을 직접 고르세요.";
            layout.Controls.Add(recentLabel, 0, 0);
            layout.SetColumnSpan(recentLabel, 3);

            recentList.Dock = DockStyle.Fill;
            recentList.HorizontalScrollbar = true;
            recentList.Margin = new Padding(0, 0, 0, 8);
            foreach (string path in recentLogs)
                recentList.Items.Add(path);
            layout.Controls.Add(recentList, 0, 1);
            layout.SetColumnSpan(recentList, 3);

            var pathLabel = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = "선택한 기록 파일:", Margin = new Padding(0, 4, 8, 4) };

            pathBox.Dock = DockStyle.Fill;
            pathBox.ReadOnly = true;
            pathBox.BackColor = SystemColors.Window;
            pathBox.Margin = new Padding(0, 3, 6, 3);

            var fileButton = new Button
            {
                Text = "파일에서 고르기...",
                AutoSize = true,
                MinimumSize = new Size(118, 26),
                Margin = new Padding(0, 2, 0, 2)
            };

            layout.Controls.Add(pathLabel, 0, 2);
            layout.Controls.Add(pathBox, 1, 2);
            layout.Controls.Add(fileButton, 2, 2);

            includeChangedCheck.Text = "정리 뒤 바뀐 파일도 되돌리기";
            includeChangedCheck.AutoSize = true;
            // Unchecked by default, matching the note that changed files are skipped unless the
            // user opts in.
            includeChangedCheck.Checked = false;
            includeChangedCheck.Margin = new Padding(0, 8, 0, 2);
            layout.Controls.Add(includeChangedCheck, 0, 3);
            layout.SetColumnSpan(includeChangedCheck, 3);

            var note = new Label
            {
                AutoSize = true,
                ForeColor = Color.FromArgb(72, 72, 72),
                Margin = new Padding(0, 0, 0, 8),
                Text = "※ 기본적으로 정리 후 크기나 수정한 날짜가 바뀐 파일은 건너뜁니다. "
                    + "되돌리기 후, 이번 정리로 생긴 빈 폴더는 지웁니다(파일이 있거나 원래 있던 폴더는 그대로)."
            };
            layout.Controls.Add(note, 0, 4);
            layout.SetColumnSpan(note, 3);

            // Right-to-left flow puts the first added control at the right edge, so Cancel ends up
            // rightmost with OK to its left.
            var buttons = new FlowLayoutPanel
            {
                AutoSize = true,
                FlowDirection = FlowDirection.RightToLeft,
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 6, 0, 0)
            };
            var cancelButton = new Button { Text = "취소", DialogResult = DialogResult.Cancel, MinimumSize = new Size(88, 30) };
            okButton.Text = "되돌리기 실행";
            okButton.DialogResult = DialogResult.OK;
            okButton.MinimumSize = new Size(108, 30);
            // Starts disabled and is switched only by the pathBox TextChanged handler below.
            okButton.Enabled = false;
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            layout.Controls.Add(buttons, 0, 5);
            layout.SetColumnSpan(buttons, 3);

            Controls.Add(layout);
            // Enter triggers OK only while the button is enabled, so a blank path cannot be
            // submitted from the keyboard.
            AcceptButton = okButton;
            CancelButton = cancelButton;

            recentList.SelectedIndexChanged += delegate(object sender, EventArgs e)
            {
                // The null guard matters because ClearSelected in the file-picker handler also
                // raises this event; without it the freshly picked path would be overwritten or
                // fail.
                if (recentList.SelectedItem != null) pathBox.Text = recentList.SelectedItem.ToString();
            };
            recentList.DoubleClick += delegate(object sender, EventArgs e)
            {
                // The item's text was already copied by SelectedIndexChanged, so checking
                // okButton.Enabled rejects items whose text trims to nothing.
                if (recentList.SelectedItem != null && okButton.Enabled)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            };
            // Example: an item of "  " trims to length 0 and leaves OK disabled; any visible
            // character enables it.
            pathBox.TextChanged += delegate(object sender, EventArgs e) { okButton.Enabled = pathBox.Text.Trim().Length > 0; };
            fileButton.Click += delegate(object sender, EventArgs e)
            {
                using (var dlg = new OpenFileDialog())
                {
                    dlg.Title = "되돌릴 정리 기록 파일 선택";
                    dlg.Filter = "정리 기록 CSV (*.csv)|*.csv|모든 파일 (*.*)|*.*";
                    // Cancelling the picker leaves the current list selection and path untouched.
                    if (dlg.ShowDialog(this) != DialogResult.OK) return;
                    // Drops the list highlight so it no longer points at a different file than
                    // pathBox shows; the guard in the selection handler leaves pathBox unchanged.
                    recentList.ClearSelected();
                    pathBox.Text = dlg.FileName;
                }
            };

            // Must run after the handlers are attached: selecting index 0 raises
            // SelectedIndexChanged, which fills pathBox, which in turn enables OK.
            if (recentList.Items.Count > 0) recentList.SelectedIndex = 0;
        }
    }

    public sealed class WarningsDialog : Form
    {
        /// <summary>
        /// warnings must not be null because Count and string.Join read it; a null configFolder is
        /// shown as an empty box.
        /// </summary>
        public WarningsDialog(string configFolder, IList<string> warnings)
        {
            Text = "설정 파일 경고";
            Font = new Font("맑은 고딕", 9F);
            MinimumSize = new Size(580, 360);
            ClientSize = new Size(620, 390);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            var grid = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                ColumnCount = 2,
                RowCount = 4
            };
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            grid.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            grid.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            grid.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            grid.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var folderLabel = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = "설정 폴더:", Margin = new Padding(0, 4, 8, 4) };
            var folderText = new TextBox
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                BackColor = SystemColors.Window,
                Text = configFolder ?? "",
                Margin = new Padding(0, 2, 0, 2)
            };

            var headline = new Label
            {
                AutoSize = true,
                Margin = new Padding(0, 8, 0, 4),
                Text = string.Format("잘못된 형식의 줄 {0}건은 무시되었습니다. 메모장에서 고친 뒤 [① 미리보기]를 다시 누르세요.", warnings.Count)
            };

            var warningsBox = new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                ReadOnly = true,
                BackColor = SystemColors.Window,
                ScrollBars = ScrollBars.Vertical,
                Text = string.Join(Environment.NewLine, warnings)
            };

            var ok = new Button { Text = "확인", DialogResult = DialogResult.OK, MinimumSize = new Size(92, 30), Anchor = AnchorStyles.Right, Margin = new Padding(0, 10, 0, 0) };

            grid.Controls.Add(folderLabel, 0, 0);
            grid.Controls.Add(folderText, 1, 0);
            grid.Controls.Add(headline, 0, 1);
            grid.SetColumnSpan(headline, 2);
            grid.Controls.Add(warningsBox, 0, 2);
            grid.SetColumnSpan(warningsBox, 2);
            // Placed in the stretching second column and anchored right, so the button stays at
            // the dialog's right edge when resized.
            grid.Controls.Add(ok, 1, 3);

            Controls.Add(grid);
            AcceptButton = ok;
            // Using the same button for both means Enter and Esc each close the dialog with
            // DialogResult.OK.
            CancelButton = ok;
        }
    }

    /// <summary>
    /// Explicit numbers fix each member's integer value, so casts to and from int keep their
    /// meaning even if members are reordered.
    /// </summary>
    public enum DateBasis
    {
        Modified = 0,
        Created = 1,
        Earlier = 2
    }
}
