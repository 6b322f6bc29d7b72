/*
 * Builds and runs the main window that drives a whole organize cycle: choose folders and options,
 * preview a plan, edit it in the grid, run it, and undo a run from its log. The form owns the
 * current preview as the pair activeOptions/activePlan plus the activeSettings it was built with,
 * and any change to folders, options or rules clears that pair. Preview, run and undo each do
 * their work on a worker task through Scanner, Planner or Executor, while SetBusy locks the
 * controls. Each task gets its own CancellationTokenSource, stored in activeCts, and progress
 * callbacks marshal back with BeginInvoke. A callback writes to the UI only while its source is
 * still the one in activeCts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FileOrganizer
{
    /// <summary>
    /// Single window UI: source/target folders, options, a preview grid the user can
    /// edit (category per row), run/undo buttons, and warning/skipped links. No
    /// designer file is used; controls are created and laid out here.
    /// </summary>
    public sealed class MainForm : Form
    {
        /// <summary>
        /// Options the current preview was built from; null whenever there is no preview.
        /// CountMoveItems, RunClick and the grid edit handler all need both this and activePlan,
        /// and ClearPreview resets the two together.
        /// </summary>
        private Options activeOptions;
        /// <summary>
        /// Settings last loaded from the rule files. This field is kept when a preview is cleared,
        /// so the warnings link and the category choices still reflect it. Edits in the grid are
        /// recomputed against it.
        /// </summary>
        private Settings activeSettings;
        /// <summary>
        /// Plan shown in the grid; each grid row's Tag points at one of its PlanItem objects, so
        /// edits in the grid change these items directly.
        /// </summary>
        private ScanResult activePlan;
        /// <summary>
        /// Source of the task now running, or null. CancelClick cancels it, and progress callbacks
        /// compare their own source to it by reference, so the reports of a finished run are
        /// dropped.
        /// </summary>
        private CancellationTokenSource activeCts;
        /// <summary>
        /// True while a preview, run or undo task is running; it is changed only through SetBusy,
        /// and most handlers return at once while it is set.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Set while the code itself writes grid cells or clears rows, so the dirty-state and
        /// value-changed handlers do not treat those writes as user edits.
        /// </summary>
        private bool updatingGrid;
        /// <summary>
        /// Destination path that UpdateAutoTarget last filled in, or null; it lets the code tell
        /// its own value from one the user typed.
        /// </summary>
        private string lastAutoTarget;

        /// <summary>
        /// Main grid of three columns (label, stretching field, button) and seven rows; most rows
        /// span all three columns.
        /// </summary>
        private readonly TableLayoutPanel layout = new TableLayoutPanel();

        // Top section controls / 위 영역의 컨트롤들
        private readonly TextBox sourceBox = new TextBox();
        private readonly TextBox targetBox = new TextBox();
        private readonly Button sourceBrowseButton = new Button();
        private readonly Button targetBrowseButton = new Button();
        private readonly CheckBox includeSubfoldersCheck = new CheckBox();
        private readonly ComboBox dateBasisCombo = new ComboBox();
        private readonly CheckBox useTitleYearCheck = new CheckBox();
        private readonly CheckBox preferLastKeywordCheck = new CheckBox();
        private readonly CheckBox groupSimilarCheck = new CheckBox();
        private readonly NumericUpDown groupMinNumeric = new NumericUpDown();

        // Buttons / 버튼들
        private readonly Button previewButton = new Button();
        private readonly Button runButton = new Button();
        private readonly Button undoButton = new Button();
        private readonly Button rulesButton = new Button();
        private readonly Button skippedButton = new Button();
        private readonly Button cancelButton = new Button();

        // Preview grid / 미리보기 표
        private readonly BufferedGrid grid = new BufferedGrid();
        /// <summary>
        /// The column order set in AddGridRow fixes each column's Index, and the code reads cells
        /// only through these Index values.
        /// </summary>
        private readonly DataGridViewCheckBoxColumn colCheck = new DataGridViewCheckBoxColumn();
        private readonly DataGridViewTextBoxColumn colFileName = new DataGridViewTextBoxColumn();
        private readonly DataGridViewTextBoxColumn colDate = new DataGridViewTextBoxColumn();
        private readonly DataGridViewTextBoxColumn colYear = new DataGridViewTextBoxColumn();
        /// <summary>
        /// Drop-down column whose Items are rebuilt by SyncCategoryChoices before rows are filled
        /// or refreshed outside a cell edit.
        /// </summary>
        private readonly DataGridViewComboBoxColumn colCategory = new DataGridViewComboBoxColumn();
        private readonly DataGridViewTextBoxColumn colGroup = new DataGridViewTextBoxColumn();
        private readonly DataGridViewTextBoxColumn colReason = new DataGridViewTextBoxColumn();
        private readonly DataGridViewTextBoxColumn colNewPath = new DataGridViewTextBoxColumn();
        private readonly DataGridViewTextBoxColumn colNote = new DataGridViewTextBoxColumn();

        // Bottom section controls / 아래 영역의 컨트롤들
        private readonly Label statusLabel = new Label();
        /// <summary>
        /// Hidden unless the loaded settings carry warnings; UpdateWarningsLink sets its text to
        /// the count.
        /// </summary>
        private readonly LinkLabel warningsLink = new LinkLabel();
        private readonly ProgressBar progressBar = new ProgressBar();
        /// <summary>
        /// Shown below the rules button when it is clicked; its items are added once by
        /// BuildRulesMenu.
        /// </summary>
        private readonly ContextMenuStrip rulesMenu = new ContextMenuStrip();

        /// <summary>A finished preview: the settings actually used plus the plan.</summary>
        private sealed class PreviewOutcome
        {
            /// <summary>
            /// Loaded inside the worker together with Plan, so the form stores the exact settings
            /// the plan was made from.
            /// </summary>
            public Settings Settings;
            public ScanResult Plan;
        }

        [STAThread]
        private static void Main()
        {
            Application.Run(new MainForm());
        }

        /// <summary>
        /// BuildLayout runs before the clear handlers are wired, so the default values it sets on
        /// the option controls do not trigger ClearPreview.
        /// </summary>
        public MainForm()
        {
            Text = "파일 정리기 — 제목과 날짜로 연도별·분류별 정리";
            Font = new Font("맑은 고딕", 9f);
            MinimumSize = new Size(900, 600);
            ClientSize = new Size(1160, 700);
            StartPosition = FormStartPosition.CenterScreen;

            BuildLayout();
            WireClearHandlers();
            WireActionHandlers();
        }

        /// <summary>
        /// Row indexes passed below match the RowStyles order; only row 5, the grid, has a percent
        /// height, so it takes all height the auto-sized rows leave.
        /// </summary>
        private void BuildLayout()
        {
            layout.Dock = DockStyle.Fill;
            layout.Padding = new Padding(10);
            layout.ColumnCount = 3;
            layout.RowCount = 7;
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            // rows: folders, folders, options, buttons, notice, grid, status
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Only the source row passes isSource true, so only typing or browsing a source
            // updates the destination automatically.
            AddFolderRow("정리할 폴더", sourceBox, sourceBrowseButton, 0, isSource: true);
            AddFolderRow("정리 후 둘 폴더", targetBox, targetBrowseButton, 1, isSource: false);
            AddOptionsRow(2);
            AddButtonsRow(3);
            AddNoticeRow(4);
            AddGridRow(5);
            AddStatusRow(6);

            Controls.Add(layout);
        }

        /// <summary>
        /// Places a label, a stretching text box and a browse button in columns 0 to 2 of the given
        /// row. The browse button opens a folder dialog that starts at the box's current text and
        /// writes the chosen path back into the box.
        /// </summary>
        private void AddFolderRow(string labelText, TextBox box, Button browseButton,
                                   int row, bool isSource)
        {
            Label lbl = new Label();
            lbl.AutoSize = true;
            lbl.Text = labelText;
            lbl.Anchor = AnchorStyles.Left;
            lbl.Margin = new Padding(0, 4, 8, 4);

            box.Dock = DockStyle.Fill;
            box.Margin = new Padding(0, 3, 6, 3);
            if (isSource)
            {
                // Added during BuildLayout, before WireClearHandlers, so on every source change
                // UpdateAutoTarget runs before ClearPreview.
                box.TextChanged += delegate(object sender, EventArgs e) { UpdateAutoTarget(); };
            }

            browseButton.Text = "찾아보기...";
            browseButton.AutoSize = true;
            browseButton.MinimumSize = new Size(88, 26);
            browseButton.Margin = new Padding(0, 2, 0, 2);
            browseButton.Click += delegate(object sender, EventArgs e)
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    dialog.Description = labelText + "를 선택하세요.";
                    // A blank or whitespace box leaves the dialog at its own starting folder.
                    if (!string.IsNullOrWhiteSpace(box.Text))
                    {
                        dialog.SelectedPath = box.Text.Trim();
                    }
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    // Setting Text fires the box's TextChanged handlers, so a picked folder clears
                    // the preview and, for the source, may refill the destination.
                    box.Text = dialog.SelectedPath;
                }
            };

            layout.Controls.Add(lbl, 0, row);
            layout.Controls.Add(box, 1, row);
            layout.Controls.Add(browseButton, 2, row);
        }

        /// <summary>
        /// Keeps the destination synced to "정리됨" under the source while the destination
        /// is still blank or is exactly the last automatic value. A value the user typed
        /// themselves is never overwritten; when the destination is left blank it is filled
        /// in again only once a source folder is chosen.
        /// </summary>
        private void UpdateAutoTarget()
        {
            // Inputs are trimmed, so a source of only spaces counts as empty. The destination
            // counts as automatic when it equals the remembered value ignoring case: with
            // lastAutoTarget "C:\Docs\정리됨", a destination of "c:\docs\정리됨" is still treated as
            // automatic.
            string source = sourceBox.Text.Trim();
            string target = targetBox.Text.Trim();
            // 직접 바꾼 값은 절대 덮어쓰지 않는다 / never overwrite a manually edited value.
            bool targetIsAuto = !string.IsNullOrEmpty(lastAutoTarget)
                && string.Equals(target, lastAutoTarget, StringComparison.OrdinalIgnoreCase);

            // With no source, only an automatic destination is cleared; a typed destination stays,
            // and lastAutoTarget stays null until the next automatic fill.
            if (string.IsNullOrEmpty(source))
            {
                // 원본을 지우면 비워만 두고, 다음에 다시 고를 때 채운다 / clear with the source, fill again on next pick.
                if (targetIsAuto)
                {
                    targetBox.Text = "";
                    lastAutoTarget = null;
                }
                return;
            }
            // 직접 넣은 정리 폴더는 그대로 둔다 / keep a destination the user typed.
            if (!string.IsNullOrEmpty(target) && !targetIsAuto)
            {
                // Example: source "C:\Docs" with destination "D:\Sorted" typed by hand leaves the
                // destination as it is. With the destination blank, it becomes "C:\Docs\정리됨".
                return;
            }

            string computed;
            try
            {
                // Path.Combine throws ArgumentException for characters it rejects in a path, which
                // can happen while the user is still typing the source.
                computed = Path.Combine(source, "정리됨");
            }
            catch (ArgumentException)
            {
                return;     // source is not a valid path yet; do not change anything
            }

            // 텍스트를 바꾸기 전에 먼저 기억해 둔다. 값을 넣으면 TextChanged가 즉시
            // 일어나서, 뒤에서 기억하면 우리가 넣은 값을 "직접 입력"으로 착각한다.
            lastAutoTarget = computed;
            // This assignment fires targetBox.TextChanged, which calls ClearPreview; it does not
            // call UpdateAutoTarget again, since only the source box is wired to that.
            targetBox.Text = computed;
        }

        /// <summary>
        /// Defaults set here: subfolders included, modified date, title year off, last keyword off,
        /// grouping on with a minimum of 2. These values are set before WireClearHandlers, so they
        /// do not clear anything.
        /// </summary>
        private void AddOptionsRow(int row)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.AutoSize = true;
            panel.Dock = DockStyle.Fill;
            panel.WrapContents = true;
            panel.Margin = new Padding(0, 4, 0, 2);

            includeSubfoldersCheck.Text = "하위 폴더 포함";
            includeSubfoldersCheck.AutoSize = true;
            includeSubfoldersCheck.Checked = true;
            includeSubfoldersCheck.Margin = new Padding(0, 4, 14, 4);

            Label dateLabel = new Label();
            dateLabel.Text = "날짜 기준:";
            dateLabel.AutoSize = true;
            dateLabel.Margin = new Padding(0, 5, 4, 4);

            dateBasisCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            dateBasisCombo.Width = 128;
            dateBasisCombo.Margin = new Padding(0, 2, 14, 2);
            // The order of these three entries is what SelectedDateBasis maps by index, so
            // reordering them changes which date is used.
            dateBasisCombo.Items.AddRange(new object[]
            {
                "수정한 날짜",
                "만든 날짜",
                "둘 중 이른 날짜"
            });
            dateBasisCombo.SelectedIndex = 0;

            useTitleYearCheck.Text = "제목에 연도(예: 2023, 20230315)가 있으면 그 연도로 정리";
            useTitleYearCheck.AutoSize = true;
            useTitleYearCheck.Checked = false;
            useTitleYearCheck.Margin = new Padding(0, 4, 14, 4);

            preferLastKeywordCheck.Text = "제목에 분류 키워드가 여럿이면 끝 쪽 키워드로 분류";
            preferLastKeywordCheck.AutoSize = true;
            preferLastKeywordCheck.Checked = false;
            preferLastKeywordCheck.Margin = new Padding(0, 4, 14, 4);

            groupSimilarCheck.Text = "세부 묶기 (같은 낱말";
            groupSimilarCheck.AutoSize = true;
            groupSimilarCheck.Checked = true;
            groupSimilarCheck.Margin = new Padding(0, 4, 2, 4);
            // Limits the value BuildOptions casts to GroupMinCount to the range 2 to 20.
            groupMinNumeric.Minimum = 2;
            groupMinNumeric.Maximum = 20;
            groupMinNumeric.Value = 2;
            groupMinNumeric.Width = 48;
            groupMinNumeric.Margin = new Padding(0, 2, 2, 2);
            Label groupCountLabel = new Label();
            groupCountLabel.Text = "개 이상)";
            groupCountLabel.AutoSize = true;
            groupCountLabel.Margin = new Padding(0, 5, 0, 4);
            // Keeps the count box usable only while grouping is on. SetBusy applies the same rule
            // when it re-enables controls, so a finished task does not enable the box with
            // grouping off.
            groupSimilarCheck.CheckedChanged += delegate(object sender, EventArgs e)
            {
                groupMinNumeric.Enabled = groupSimilarCheck.Checked;
            };

            panel.Controls.Add(includeSubfoldersCheck);
            panel.Controls.Add(dateLabel);
            panel.Controls.Add(dateBasisCombo);
            panel.Controls.Add(useTitleYearCheck);
            panel.Controls.Add(preferLastKeywordCheck);
            panel.Controls.Add(groupSimilarCheck);
            panel.Controls.Add(groupMinNumeric);
            panel.Controls.Add(groupCountLabel);

            layout.Controls.Add(panel, 0, row);
            layout.SetColumnSpan(panel, 3);
        }

        /// <summary>
        /// Run and skipped start disabled because there is no preview yet; cancel starts disabled
        /// and is enabled only by SetBusy(true).
        /// </summary>
        private void AddButtonsRow(int row)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.AutoSize = true;
            panel.Dock = DockStyle.Fill;
            panel.WrapContents = true;
            panel.Margin = new Padding(0, 2, 0, 4);

            // Each button auto-sizes to its text but never shrinks below the given minimum width,
            // so the row keeps a steady layout.
            ConfigureButton(previewButton, "① 미리보기", 100, true);
            ConfigureButton(runButton, "② 정리 실행", 104, false);
            ConfigureButton(undoButton, "되돌리기...", 96, true);
            ConfigureButton(rulesButton, "분류 규칙 편집", 116, true);
            ConfigureButton(skippedButton, "건너뛴 항목 보기", 130, false);
            ConfigureButton(cancelButton, "취소", 76, false);

            panel.Controls.Add(previewButton);
            panel.Controls.Add(runButton);
            panel.Controls.Add(undoButton);
            panel.Controls.Add(rulesButton);
            panel.Controls.Add(skippedButton);
            panel.Controls.Add(cancelButton);

            layout.Controls.Add(panel, 0, row);
            layout.SetColumnSpan(panel, 3);
        }

        /// <summary>
        /// Shared setup for the button row: text, a 30-pixel minimum height with the given minimum
        /// width, the starting enabled state and a uniform right margin.
        /// </summary>
        private static void ConfigureButton(Button button, string text, int minWidth, bool enabled)
        {
            button.Text = text;
            button.AutoSize = true;
            button.MinimumSize = new Size(minWidth, 30);
            button.Enabled = enabled;
            button.Margin = new Padding(0, 2, 6, 2);
        }

        private void AddNoticeRow(int row)
        {
            Label notice = new Label();
            notice.AutoSize = true;
            notice.ForeColor = Color.FromArgb(72, 72, 72);
            notice.Margin = new Padding(0, 2, 0, 6);
            // Text shown to the user about how files are handled. These promises rest on Executor,
            // not on anything in this form.
            notice.Text =
                "※ 파일 내용은 열지 않습니다. 이름과 날짜만 보고 '연도 > 분류 > 세부 묶음' 폴더로 옮기며, "
                + "삭제·덮어쓰기·다른 드라이브 이동은 하지 않습니다." + Environment.NewLine
                + "※ 같은 이름 파일은 수정한 날짜가 오래된 것부터 (1), (2)... 순번을 붙입니다. "
                + "체크를 풀면 그 파일은 옮기지 않습니다. 옮긴 뒤에도 [되돌리기...]로 원래대로 돌릴 수 있습니다.";
            layout.Controls.Add(notice, 0, row);
            layout.SetColumnSpan(notice, 3);
        }

        /// <summary>
        /// Only the check, category and group columns are editable; every other column is marked
        /// ReadOnly below, and sorting is off for all columns so row order stays the plan's order.
        /// </summary>
        private void AddGridRow(int row)
        {
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.RowHeadersVisible = false;
            grid.MultiSelect = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // EditOnEnter puts a cell into edit mode as soon as it gets focus, so a single click
            // toggles a check box or opens the category list.
            grid.EditMode = DataGridViewEditMode.EditOnEnter;
            grid.BackgroundColor = SystemColors.Window;
            grid.BorderStyle = BorderStyle.Fixed3D;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;

            colCheck.HeaderText = "체크";
            colCheck.Width = 44;
            colCheck.Resizable = DataGridViewTriState.False;
            colCheck.SortMode = DataGridViewColumnSortMode.NotSortable;

            colFileName.HeaderText = "파일 이름";
            colFileName.Width = 180;
            colFileName.ReadOnly = true;
            colFileName.SortMode = DataGridViewColumnSortMode.NotSortable;

            colDate.HeaderText = "날짜";
            colDate.Width = 122;
            colDate.ReadOnly = true;
            colDate.SortMode = DataGridViewColumnSortMode.NotSortable;

            colYear.HeaderText = "연도";
            colYear.Width = 72;
            colYear.ReadOnly = true;
            colYear.SortMode = DataGridViewColumnSortMode.NotSortable;

            colCategory.HeaderText = "분류";
            colCategory.Width = 112;
            colCategory.FlatStyle = FlatStyle.Flat;
            colCategory.SortMode = DataGridViewColumnSortMode.NotSortable;

            // Left editable here; SetBusy makes it read-only while busy or when the current
            // preview was built without grouping.
            colGroup.HeaderText = "세부 묶음";
            colGroup.Width = 104;
            colGroup.SortMode = DataGridViewColumnSortMode.NotSortable;

            colReason.HeaderText = "근거";
            colReason.Width = 170;
            colReason.ReadOnly = true;
            colReason.SortMode = DataGridViewColumnSortMode.NotSortable;

            colNewPath.HeaderText = "새 위치 (정리 폴더 기준)";
            colNewPath.MinimumWidth = 170;
            colNewPath.ReadOnly = true;
            // The only Fill column; it takes whatever width the fixed-width columns leave and
            // never gets narrower than 170 pixels.
            colNewPath.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colNewPath.SortMode = DataGridViewColumnSortMode.NotSortable;

            colNote.HeaderText = "비고";
            colNote.Width = 148;
            colNote.ReadOnly = true;
            colNote.SortMode = DataGridViewColumnSortMode.NotSortable;

            // This AddRange order is the column order and decides each column's Index value.
            grid.Columns.AddRange(new DataGridViewColumn[]
            {
                colCheck, colFileName, colDate, colYear, colCategory, colGroup,
                                colReason, colNewPath, colNote
            });

            // With no DataError handler, DataGridView shows its own error dialog, for example when
            // a combo cell holds a value not in its Items. This empty handler stops that dialog.
            grid.DataError += delegate(object sender, DataGridViewDataErrorEventArgs e) { };
            layout.Controls.Add(grid, 0, row);
            layout.SetColumnSpan(grid, 3);
        }

        /// <summary>
        /// Status label in a stretching column on the left, with the warnings link and the progress
        /// bar auto-sized at the right.
        /// </summary>
        private void AddStatusRow(int row)
        {
            TableLayoutPanel panel = new TableLayoutPanel();
            panel.Dock = DockStyle.Fill;
            panel.AutoSize = true;
            panel.ColumnCount = 3;
            panel.RowCount = 1;
            panel.Margin = new Padding(0, 6, 0, 0);
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            statusLabel.AutoSize = true;
            statusLabel.Anchor = AnchorStyles.Left;
            statusLabel.Text = "정리할 폴더를 고른 뒤 [① 미리보기]를 누르세요.";
            statusLabel.Margin = new Padding(0, 2, 8, 2);

            warningsLink.AutoSize = true;
            warningsLink.Anchor = AnchorStyles.Right;
            warningsLink.Visible = false;
            warningsLink.Margin = new Padding(4, 2, 10, 2);

            progressBar.Width = 200;
            progressBar.Height = 18;
            progressBar.Anchor = AnchorStyles.Right;
            progressBar.Margin = new Padding(0, 1, 0, 1);

            panel.Controls.Add(statusLabel, 0, 0);
            panel.Controls.Add(warningsLink, 1, 0);
            panel.Controls.Add(progressBar, 2, 0);

            layout.Controls.Add(panel, 0, row);
            layout.SetColumnSpan(panel, 3);
        }

        /// <summary>
        /// Any change to folders or options makes an existing preview describe a different
        /// run, so it is removed. This prevents a stale plan from organizing files that the
        /// user no longer saw.
        /// </summary>
        private void WireClearHandlers()
        {
            // One handler is shared by the text boxes, check boxes and the combo. Typing in either
            // folder box clears the preview on every keystroke.
            EventHandler clear = delegate(object sender, EventArgs e) { ClearPreview(); };
            sourceBox.TextChanged += clear;
            targetBox.TextChanged += clear;
            includeSubfoldersCheck.CheckedChanged += clear;
            dateBasisCombo.SelectedIndexChanged += clear;
            useTitleYearCheck.CheckedChanged += clear;
            preferLastKeywordCheck.CheckedChanged += clear;
            groupSimilarCheck.CheckedChanged += clear;
            // The numeric box clears the preview too, so changing the group minimum also forces a
            // new preview.
            groupMinNumeric.ValueChanged += delegate(object sender, EventArgs e) { ClearPreview(); };
        }

        /// <summary>Removes the preview, so nothing from an older run stays clickable or editable.</summary>
        private void ClearPreview()
        {
            // Clears only the preview; activeSettings, the warnings link and activeCts are left as
            // they are, so a task in progress keeps its cancellation source.
            activePlan = null;
            activeOptions = null;
            // Rows.Clear can raise grid events, and this flag makes the edit handlers ignore them.
            updatingGrid = true;
            grid.Rows.Clear();
            updatingGrid = false;
            // With activePlan null, a later SetBusy(false) keeps both buttons disabled, since
            // CanRunPlan returns false and the skipped check needs a plan.
            runButton.Enabled = false;
            skippedButton.Enabled = false;
            progressBar.Style = ProgressBarStyle.Blocks;
            progressBar.Value = 0;
            statusLabel.Text = "정리할 폴더를 고른 뒤 [① 미리보기]를 누르세요.";
        }

        /// <summary>
        /// All click and grid handlers are wired once here. Rule-menu actions then go through their
        /// own methods, which check busy themselves.
        /// </summary>
        private void WireActionHandlers()
        {
            BuildRulesMenu();
            previewButton.Click += this.PreviewClick;
            runButton.Click += this.RunClick;
            undoButton.Click += this.UndoClick;
            rulesButton.Click += delegate(object sender, EventArgs e)
            {
                // The menu does not open while busy, though SetBusy already disables the button
                // itself.
                if (!busy)
                {
                    rulesMenu.Show(rulesButton, new Point(0, rulesButton.Height));
                }
            };
            skippedButton.Click += this.SkippedClick;
            cancelButton.Click += this.CancelClick;
            warningsLink.LinkClicked += this.WarningsLinkClicked;
            grid.CurrentCellDirtyStateChanged += this.GridCurrentCellDirtyStateChanged;
            grid.CellValueChanged += this.GridCellValueChanged;
            grid.EditingControlShowing += this.GridEditingControlShowing;
            FormClosing += this.MainFormClosing;
        }

        /// <summary>
        /// Three items open a rule file in Notepad, the preset items pass an internal key and a
        /// display name, and the rest export, import, open the folder or reset.
        /// </summary>
        private void BuildRulesMenu()
        {
            rulesMenu.Items.Add("분류 키워드 (categories.txt)",
                null, delegate(object sender, EventArgs e) { OpenRuleFile("categories.txt"); });
            rulesMenu.Items.Add("확장자 분류 (extensions.txt)",
                null, delegate(object sender, EventArgs e) { OpenRuleFile("extensions.txt"); });
            rulesMenu.Items.Add("제외·접미사 낱말 (words.txt)",
                null, delegate(object sender, EventArgs e) { OpenRuleFile("words.txt"); });
            rulesMenu.Items.Add(new ToolStripSeparator());

            ToolStripMenuItem presetsItem = new ToolStripMenuItem("예시 규칙으로 바꾸기");
            presetsItem.DropDownItems.Add("교사용 (기본)", null,
                delegate(object sender, EventArgs e) { ApplyPresetRules("teacher", "교사용 (기본)"); });
            presetsItem.DropDownItems.Add("사무·회사용", null,
                delegate(object sender, EventArgs e) { ApplyPresetRules("office", "사무·회사용"); });
            presetsItem.DropDownItems.Add("개인·가정용", null,
                delegate(object sender, EventArgs e) { ApplyPresetRules("home", "개인·가정용"); });
            rulesMenu.Items.Add(presetsItem);

            rulesMenu.Items.Add("규칙 내보내기...", null, delegate(object sender, EventArgs e) { ExportRules(); });
            rulesMenu.Items.Add("규칙 가져오기...", null, delegate(object sender, EventArgs e) { ImportRules(); });
            rulesMenu.Items.Add("규칙 폴더 열기", null, delegate(object sender, EventArgs e) { OpenRulesFolder(); });
            rulesMenu.Items.Add("처음 규칙으로 되돌리기", null, delegate(object sender, EventArgs e) { ResetRulesToDefaults(); });
            rulesMenu.Items.Add(new ToolStripSeparator());

            // Disabled item used only as a reminder that rule edits take effect on the next
            // preview.
            ToolStripMenuItem hint = new ToolStripMenuItem("저장한 뒤 [① 미리보기]를 다시 누르세요");
            hint.Enabled = false;
            rulesMenu.Items.Add(hint);
        }

        // ----------------------------------------------------------------
        // Rule management
        // ----------------------------------------------------------------

        /// <summary>
        /// Asks before replacing rule files, because that moves the current ones into the
        /// backup folder. The message says where the current rules go, so replacing them is
        /// never a silent loss.
        /// </summary>
        private bool ConfirmRuleChange(string detail)
        {
            // Button2 makes No the default, so pressing Enter does not replace the rules.
            string message = detail + "\n\n지금 규칙은 backup 폴더에 남깁니다.";
            return MessageBox.Show(this, message, this.Text,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)
                == DialogResult.Yes;
        }

        /// <summary>
        /// Clears the preview after a rule change: a preview built from the old rules must
        /// not be organized with the new ones. The user presses [① 미리보기] again to apply.
        /// </summary>
        private void FinishRuleChange(string message)
        {
            // Reloads the settings so the warnings link and the category choices follow the new
            // files. ClearPreview comes before the status text, because ClearPreview overwrites
            // the status label.
            Settings refreshed = Settings.Load();
            activeSettings = refreshed;
            UpdateWarningsLink(refreshed);
            ClearPreview();
            statusLabel.Text = "규칙을 바꿨습니다. [① 미리보기]를 다시 누르세요.";
            MessageBox.Show(this, message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void ApplyPresetRules(string presetName, string displayName)
        {
            // Rule changes are refused while a task runs; the preview worker loads settings once
            // at its start and would not see them.
            if (busy)
            {
                return;
            }
            try
            {
                string detail = string.Format(
                    "분류 키워드(categories.txt)를 [{0}] 예시 규칙으로 바꿀까요?\n(extensions.txt, words.txt는 그대로 유지됩니다.)",
                    displayName);
                if (!ConfirmRuleChange(detail))
                {
                    return;
                }

                // Replaces only categories.txt with the named preset, as the confirmation text
                // says. Any exception, including one from FinishRuleChange, ends in the error box
                // below.
                RuleFiles.ApplyPreset(AppFiles.ConfigFolder, presetName);
                FinishRuleChange(string.Format(
                    "분류 키워드를 [{0}] 예시 규칙으로 바꿨습니다.", displayName));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ExportRules()
        {
            if (busy)
            {
                return;
            }
            try
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    dialog.Description = "규칙 파일을 내보낼 상위 폴더를 선택하세요.";
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    // Export returns the folder it wrote to, which is then opened in Explorer and
                    // named in the message.
                    string exportRoot = RuleFiles.Export(AppFiles.ConfigFolder, dialog.SelectedPath);
                    Process.Start("explorer.exe", "\"" + exportRoot + "\"");
                    MessageBox.Show(this,
                        "규칙 파일 3개를 다음 폴더로 내보냈습니다.\n\n" + exportRoot,
                        this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ImportRules()
        {
            if (busy)
            {
                return;
            }
            try
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    dialog.Description = "가져올 규칙 파일(categories.txt, extensions.txt, words.txt)이 들어 있는 폴더를 선택하세요.";
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    // The result holds the names of rule files present in the chosen folder. With
                    // none found, the user is warned and nothing is confirmed or changed.
                    IList<string> found = RuleFiles.FindImportFiles(dialog.SelectedPath);
                    if (found.Count == 0)
                    {
                        MessageBox.Show(this,
                            "선택한 폴더에 규칙 파일(categories.txt, extensions.txt, words.txt)이 없습니다.",
                            this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    string detail = string.Format(
                        "선택한 폴더에서 다음 규칙 파일을 가져와 적용할까요?\n\n바뀔 파일: {0}\n가져올 폴더:\n{1}",
                        string.Join(", ", found),
                        dialog.SelectedPath);
                    if (!ConfirmRuleChange(detail))
                    {
                        return;
                    }

                    // The names actually imported are listed in the final message; they may differ
                    // from the names found earlier.
                    IList<string> imported = RuleFiles.Import(AppFiles.ConfigFolder, dialog.SelectedPath);
                    FinishRuleChange("다음 규칙 파일을 가져와 적용했습니다.\n\n"
                        + string.Join(", ", imported));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OpenRulesFolder()
        {
            if (busy)
            {
                return;
            }
            try
            {
                // Reloads first so the folder opened is the FolderPath of fresh settings, and the
                // warnings link is updated as a side effect; a preview built from the old settings
                // is cleared with them.
                Settings refreshed = Settings.Load();
                activeSettings = refreshed;
                ClearPreview();
                UpdateWarningsLink(refreshed);
                Process.Start("explorer.exe", "\"" + refreshed.FolderPath + "\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ResetRulesToDefaults()
        {
            if (busy)
            {
                return;
            }
            try
            {
                string detail = "규칙 파일 3개(categories.txt, extensions.txt, words.txt)를 모두 처음 기본 규칙으로 되돌릴까요?";
                if (!ConfirmRuleChange(detail))
                {
                    return;
                }
                RuleFiles.ResetToDefaults(AppFiles.ConfigFolder);
                FinishRuleChange("규칙 파일 3개를 모두 처음 기본 규칙으로 되돌렸습니다.");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OpenRuleFile(string fileName)
        {
            try
            {
                // Re-read first so the UI reflects the rule files' current state; a preview built
                // from the old settings is cleared with them.
                Settings prepared = Settings.Load();
                activeSettings = prepared;
                ClearPreview();
                UpdateWarningsLink(prepared);
                string path = Path.Combine(prepared.FolderPath, fileName);
                // Notepad runs on its own and is not waited on, so saved edits reach a plan only
                // when the next preview loads settings again.
                Process.Start("notepad.exe", "\"" + path + "\"");
                statusLabel.Text = "메모장에서 저장한 뒤 [① 미리보기]를 다시 누르세요.";
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void WarningsLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Nothing opens when no settings are loaded yet or they have no warnings.
            if (activeSettings == null || activeSettings.Warnings.Count == 0)
            {
                return;
            }
            using (WarningsDialog dialog = new WarningsDialog(
                activeSettings.FolderPath, activeSettings.Warnings))
            {
                dialog.ShowDialog(this);
            }
        }

        private void SkippedClick(object sender, EventArgs e)
        {
            // Shows the skipped entries of the current preview; the button is enabled only while
            // that list is non-empty, and busy or a cleared plan make this a no-op.
            if (busy || activePlan == null)
            {
                return;
            }
            using (SkippedDialog dialog = new SkippedDialog(activePlan.Skipped))
            {
                dialog.ShowDialog(this);
            }
        }

        private void MainFormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while a task runs; the user must cancel first, and the form stays
            // open until that task's finally block clears busy.
            if (busy)
            {
                e.Cancel = true;
                MessageBox.Show(this, "작업이 진행 중입니다. 먼저 [취소]를 눌러 중단하세요.",
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        // ----------------------------------------------------------------
        // Options from the UI
        // ----------------------------------------------------------------

        private DateBasis SelectedDateBasis()
        {
            // Index 1 is created date and 2 the earlier of the two; any other index, including 0,
            // gives modified date.
            if (dateBasisCombo.SelectedIndex == 1)
            {
                return DateBasis.Created;
            }
            if (dateBasisCombo.SelectedIndex == 2)
            {
                return DateBasis.Earlier;
            }
            return DateBasis.Modified;
        }

        /// <summary>
        /// Copies the control values into a new Options object, trimming the folder text. The
        /// worker gets this copy and never reads the controls.
        /// </summary>
        private Options BuildOptions()
        {
            Options options = new Options();
            options.SourceFolder = sourceBox.Text.Trim();
            options.TargetFolder = targetBox.Text.Trim();
            options.IncludeSubfolders = includeSubfoldersCheck.Checked;
            options.DateBasis = SelectedDateBasis();
            options.UseTitleYear = useTitleYearCheck.Checked;
            options.PreferLastKeyword = preferLastKeywordCheck.Checked;
            options.GroupSimilar = groupSimilarCheck.Checked;
            options.GroupMinCount = (int)groupMinNumeric.Value;
            return options;
        }

        // ----------------------------------------------------------------
        // Busy state
        // ----------------------------------------------------------------

        private void SetBusy(bool isBusy)
        {
            // Sets the busy flag and enables or disables every control to match. Run, skipped and
            // the group count are re-evaluated from the current state, not simply switched back
            // on.
            busy = isBusy;

            sourceBox.Enabled = !isBusy;
            targetBox.Enabled = !isBusy;
            sourceBrowseButton.Enabled = !isBusy;
            targetBrowseButton.Enabled = !isBusy;
            includeSubfoldersCheck.Enabled = !isBusy;
            dateBasisCombo.Enabled = !isBusy;
            useTitleYearCheck.Enabled = !isBusy;
            preferLastKeywordCheck.Enabled = !isBusy;
            groupSimilarCheck.Enabled = !isBusy;
            // The count box needs both no task running and grouping switched on.
            groupMinNumeric.Enabled = !isBusy && groupSimilarCheck.Checked;

            previewButton.Enabled = !isBusy;
            // After a task, run is enabled only if the current plan still has something to move; a
            // cleared plan keeps it off.
            runButton.Enabled = !isBusy && CanRunPlan();
            undoButton.Enabled = !isBusy;
            rulesButton.Enabled = !isBusy;
            skippedButton.Enabled = !isBusy && activePlan != null && activePlan.Skipped.Count > 0;
            cancelButton.Enabled = isBusy;

            colCheck.ReadOnly = isBusy;
            colCategory.ReadOnly = isBusy;
            // Group edits are blocked while busy and, for a preview built without grouping,
            // blocked outright.
            colGroup.ReadOnly = isBusy || (activeOptions != null && !activeOptions.GroupSimilar);
        }

        /// <summary>
        /// True when at least one item is checked and will actually change folder. The
        /// buttons follow this, so a plan with nothing moving offers no "organize" button
        /// that would launch a run about to move zero files.
        /// </summary>
        private bool CanRunPlan()
        {
            return CountMoveItems() > 0;
        }

        /// <summary>
        /// Returns 0 with no preview. Otherwise it counts items that are checked, have a
        /// destination, and whose destination differs from the original path under Paths.Comparer.
        /// </summary>
        private int CountMoveItems()
        {
            if (activePlan == null || activeOptions == null)
            {
                return 0;
            }
            // Example: of three checked items, one with no NewPath and one already at its planned
            // path, only the third is counted.
            return activePlan.Items.Count(i => i.Include
                && !string.IsNullOrEmpty(i.NewPath)
                && !Paths.Comparer.Equals(i.OriginalPath, i.NewPath));
        }

        // ----------------------------------------------------------------
        // Preview (scan + plan), off the UI thread
        // ----------------------------------------------------------------

        private async void PreviewClick(object sender, EventArgs e)
        {
            // A second click while a task runs is ignored; the button is also disabled then.
            if (busy)
            {
                return;
            }
            Options options = BuildOptions();

            // Validate returns null for valid options, otherwise a message to show; on a message
            // nothing is cleared or started.
            string validationError = Scanner.Validate(options);
            if (validationError != null)
            {
                MessageBox.Show(this, validationError, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // ClearPreview sets activeOptions to null, so the new options are stored only after it
            // has run.
            ClearPreview();
            activeOptions = options;

            // Each preview gets its own source. The local cts is captured by the progress
            // delegate, which compares it with activeCts.
            CancellationTokenSource cts = new CancellationTokenSource();
            activeCts = cts;
            CancellationToken token = cts.Token;
            SetBusy(true);
            // We cannot know how many files there are until the scan has finished, so the
            // bar is an endless bar rather than one pretending to know a percentage. The
            // written message carries the real count.
            progressBar.Style = ProgressBarStyle.Marquee;
            statusLabel.Text = "폴더를 검사하는 중...";

            // Called from the worker with the number of files checked so far; it only queues a
            // status update for the UI thread.
            Action<int> onProgress = delegate(int count)
            {
                // Skips the post when the form is gone or has no window handle, since BeginInvoke
                // cannot be used then.
                if (IsDisposed || !IsHandleCreated)
                {
                    return;
                }
                try
                {
                    // If the form closes between the check above and this call, BeginInvoke can
                    // throw; the two empty catches ignore that case.
                    BeginInvoke(new MethodInvoker(delegate
                    {
                        // Drop the message if a newer run has already taken over the UI,
                        // so an old run's counter cannot overwrite the current status.
                        if (IsDisposed || !ReferenceEquals(activeCts, cts))
                        {
                            // Also drops the update after this run has ended, since activeCts is
                            // set to null when the await returns.
                            return;
                        }
                        statusLabel.Text = string.Format(
                            "폴더 검사 중... ({0}개 파일 확인)", count);
                    }));
                }
                catch (ObjectDisposedException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            };

            try
            {
                // Everything inside runs on a thread-pool thread; cancellation through the token
                // surfaces as OperationCanceledException, caught below.
                PreviewOutcome outcome = await Task.Run<PreviewOutcome>(delegate
                {
                    // Read the settings once, inside this run, so the folders, the rule text
                    // and the warnings all come from the same moment.
                    Settings settingsNow = Settings.Load();
                    ScanResult plan = Scanner.Scan(options, settingsNow, token, onProgress);
                    // Plan fills the scanned result in place and does not return a new object.
                    Planner.Plan(plan, options, settingsNow);
                    return new PreviewOutcome { Settings = settingsNow, Plan = plan };
                });

                // The code after await resumes on the UI thread, so form fields and controls can
                // be set directly from here.
                activeCts = null;
                activeSettings = outcome.Settings;
                activePlan = outcome.Plan;
                UpdateWarningsLink(activeSettings);
                // The grid is filled before the status is updated. The run button is enabled
                // afterwards by SetBusy(false) in the finally block.
                PopulateGrid();
                UpdatePreviewStatus();
            }
            catch (OperationCanceledException)
            {
                // A cancelled preview leaves nothing on screen, so a partial plan can never be
                // run.
                activeCts = null;
                ClearPreview();
                statusLabel.Text = "미리보기를 취소했습니다.";
            }
            catch (Exception ex)
            {
                // Any other error also clears the preview before its message is shown.
                activeCts = null;
                ClearPreview();
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on every path; the source is disposed only after activeCts no longer refers
                // to it.
                activeCts = null;
                cts.Dispose();
                progressBar.Style = ProgressBarStyle.Blocks;    // reset even on Cancel
                progressBar.Value = 0;
                SetBusy(false);
            }
        }

        /// <summary>
        /// Shows the link with the warning count when there are warnings, and hides it when there
        /// are none or settings is null.
        /// </summary>
        private void UpdateWarningsLink(Settings settings)
        {
            if (settings != null && settings.Warnings.Count > 0)
            {
                warningsLink.Text = string.Format("설정 파일 경고 {0}건", settings.Warnings.Count);
                warningsLink.Visible = true;
            }
            else
            {
                warningsLink.Visible = false;
            }
        }

        // ----------------------------------------------------------------
        // Grid population / refresh
        // ----------------------------------------------------------------

        /// <summary>
        /// The category column offers only known names, so choosing one keeps the category
        /// and its folder in step. A category seen while previewing is included too, in case
        /// a scan produced one a re-read does not.
        /// </summary>
        private void SyncCategoryChoices()
        {
            // Rebuilds the drop-down list: rule category names come first, in their order, then
            // any other category found in the plan.
            colCategory.Items.Clear();
            // Uses Paths.Comparer, so names that differ only in case under that comparer appear
            // once.
            HashSet<string> seen = new HashSet<string>(Paths.Comparer);
            if (activeSettings != null)
            {
                foreach (string name in activeSettings.CategoryNames)
                {
                    if (seen.Add(name))
                    {
                        colCategory.Items.Add(name);
                    }
                }
            }
            if (activePlan != null)
            {
                foreach (PlanItem item in activePlan.Items)
                {
                    if (!string.IsNullOrEmpty(item.Category) && seen.Add(item.Category))
                    {
                        colCategory.Items.Add(item.Category);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds every row from the plan. The choices are synced first so each category value is
        /// in the combo's Items before it is written.
        /// </summary>
        private void PopulateGrid()
        {
            SyncCategoryChoices();
            updatingGrid = true;
            grid.SuspendLayout();
            try
            {
                grid.Rows.Clear();
                if (activePlan != null)
                {
                    foreach (PlanItem item in activePlan.Items)
                    {
                        int rowIndex = grid.Rows.Add();
                        DataGridViewRow row = grid.Rows[rowIndex];
                        // Stores the PlanItem on its row; the edit handler and RefreshGridRows
                        // find the item through this Tag, not through the row index.
                        row.Tag = item;
                        ApplyRowValues(row, item);
                        ApplyRowStyle(row, item);
                    }
                }
            }
            finally
            {
                grid.ResumeLayout();
                updatingGrid = false;
            }
        }

        /// <summary>
        /// Refresh existing rows from the plan without rebuilding the grid. The grid already
        /// holds the user's current edits, so recomputing only changes the cells that are
        /// affected instead of resetting the rest.
        /// </summary>
        private void RefreshGridRows()
        {
            if (activePlan == null)
            {
                return;
            }
            // Not while a cell is edited: the choices are unchanged then, and Mono's open combo
            // throws when its column's items are rebuilt under it.
            if (!grid.IsCurrentCellInEditMode)
            {
                SyncCategoryChoices();
            }
            // The scroll position is remembered so that recomputing after an edit does not jump
            // the view back to the top.
            int firstDisplayed = grid.FirstDisplayedScrollingRowIndex;
            updatingGrid = true;
            grid.SuspendLayout();
            try
            {
                foreach (DataGridViewRow row in grid.Rows)
                {
                    PlanItem item = row.Tag as PlanItem;
                    if (item != null)
                    {
                        ApplyRowValues(row, item);
                        ApplyRowStyle(row, item);
                    }
                }
                // Restored only when the index is still in range; a value of -1 means no row was
                // displayed.
                if (firstDisplayed >= 0 && firstDisplayed < grid.RowCount)
                {
                    grid.FirstDisplayedScrollingRowIndex = firstDisplayed;
                }
            }
            finally
            {
                grid.ResumeLayout();
                updatingGrid = false;
            }
            UpdatePreviewStatus();
            // Re-checked because an edit can change whether anything is left to move.
            runButton.Enabled = !busy && CanRunPlan();
        }

        /// <summary>
        /// Writes all nine cells of one row from its item, with the date shown by the chosen basis
        /// and the destination shown relative to the target folder.
        /// </summary>
        private void ApplyRowValues(DataGridViewRow row, PlanItem item)
        {
            // Without options, the date falls back to modified time and the path is shown in full.
            DateBasis basis = activeOptions != null ? activeOptions.DateBasis : DateBasis.Modified;
            string target = activeOptions != null ? activeOptions.TargetFolder : "";

            SetCellIfChanged(row.Cells[colCheck.Index], item.Include);
            SetCellIfChanged(row.Cells[colFileName.Index], item.FileName);
            // Formatted with the invariant culture, for example "2023-03-15 14:05", so the text
            // does not depend on the system locale.
            SetCellIfChanged(row.Cells[colDate.Index],
                DisplayedDate(item, basis).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            // A year of 0 stands for no usable date and is shown as "날짜 모름".
            SetCellIfChanged(row.Cells[colYear.Index], item.Year == 0 ? Planner.UnknownYearLabel
                : item.Year.ToString(CultureInfo.InvariantCulture));
            SetCellIfChanged(row.Cells[colCategory.Index], item.Category);
            SetCellIfChanged(row.Cells[colGroup.Index], item.Group ?? "");
            SetCellIfChanged(row.Cells[colReason.Index], ReasonText(item));
            SetCellIfChanged(row.Cells[colNewPath.Index],
                FormatRelativePath(item.NewPath, target));
            SetCellIfChanged(row.Cells[colNote.Index], item.Note ?? "");
        }

        /// <summary>Only writes a cell when the value changed, to avoid refreshing the grid repeatedly.</summary>
        private static void SetCellIfChanged(DataGridViewCell cell, object value)
        {
            // Object.Equals compares boxed values by value, so writing true over true, or the same
            // string again, does not fire CellValueChanged.
            if (!Object.Equals(cell.Value, value))
            {
                cell.Value = value;
            }
        }

        /// <summary>
        /// Unchecked rows are grey. Checked rows get a pale yellow background when their note marks
        /// a same-name number, and blue text when their category or group was overridden.
        /// </summary>
        private static void ApplyRowStyle(DataGridViewRow row, PlanItem item)
        {
            if (!item.Include)
            {
                row.DefaultCellStyle.ForeColor = Color.Gray;
                row.DefaultCellStyle.BackColor = SystemColors.Window;
                return;
            }
            // The same "같은 이름:" marker is what UpdatePreviewStatus counts as a numbered file.
            bool renamed = item.Note != null && item.Note.IndexOf("같은 이름:") >= 0;
            bool edited = item.CategoryOverride != null || item.GroupOverride != null;
            row.DefaultCellStyle.BackColor = renamed
                ? Color.FromArgb(255, 252, 214)
                : SystemColors.Window;
            row.DefaultCellStyle.ForeColor = edited
                ? Color.FromArgb(0, 90, 190)
                : SystemColors.WindowText;
        }

        private void UpdatePreviewStatus()
        {
            if (activePlan == null)
            {
                statusLabel.Text = "정리할 폴더를 고른 뒤 [① 미리보기]를 누르세요.";
                return;
            }
            // Total counts every item, checked or not; moving uses the same rule as the run
            // button; numbered counts only checked items; skipped is the scan's skipped list.
            int total = activePlan.Items.Count;
            int moving = CountMoveItems();
            int renamed = activePlan.Items.Count(i => i.Include && i.Note != null
                && i.Note.IndexOf("같은 이름:") >= 0);
            int skipped = activePlan.Skipped.Count;
            statusLabel.Text = string.Format(
                "전체 {0}개 · 옮길 파일 {1}개 · 순번 {2}개 · 건너뜀 {3}개",
                total, moving, renamed, skipped);
        }

        /// <summary>
        /// Uses the planner's own date choice so the grid shows the date the plan used; the
        /// created and trusted flags are thrown away.
        /// </summary>
        private static DateTime DisplayedDate(PlanItem item, DateBasis basis)
        {
            bool isCreated;
            bool isTrusted;
            return Planner.SelectDate(item, basis, out isCreated, out isTrusted);
        }

        /// <summary>
        /// Joins the year reason and the category reason with " / ", returns whichever is present
        /// when only one is, and returns "" when both are missing.
        /// </summary>
        private static string ReasonText(PlanItem item)
        {
            if (string.IsNullOrEmpty(item.YearReason))
            {
                return item.CategoryReason ?? "";
            }
            if (string.IsNullOrEmpty(item.CategoryReason))
            {
                return item.YearReason;
            }
            return item.YearReason + " / " + item.CategoryReason;
        }

        /// <summary>Shows the destination relative to the organized folder, which is what matters to the user.</summary>
        private static string FormatRelativePath(string fullPath, string targetFolder)
        {
            // Example: target "D:\정리됨\" and path "D:\정리됨\2023\수업\a.txt" give "2023\수업\a.txt". An
            // empty path gives "", and a path outside the target is shown in full.
            if (string.IsNullOrEmpty(fullPath))
            {
                return "";
            }
            if (string.IsNullOrEmpty(targetFolder))
            {
                return fullPath;
            }
            string targetFull;
            try
            {
                // If GetFullPath rejects the target text, the raw text is used as the prefix
                // instead.
                targetFull = Path.GetFullPath(targetFolder);
            }
            catch (Exception)
            {
                targetFull = targetFolder;
            }
            // Trimming then appending one separator means a target with or without a trailing
            // slash gives the same prefix. It also keeps "D:\정리됨2\x" from matching the target
            // "D:\정리됨".
            string prefix = targetFull.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return fullPath.Substring(prefix.Length);
            }
            return fullPath;
        }

        /// <summary>
        /// Builds a progress callback that only writes to the UI while the given run is
        /// still the current one. Catching the errors of BeginInvoke handles the callback
        /// racing with the form closing, so a progress report cannot throw after disposal.
        /// </summary>
        private Action<int, int> MakeProgressCallback(CancellationTokenSource cts, string verb)
        {
            // Called from the worker with the files done and the total. The bar is rescaled on
            // every report, so a run started with Maximum 1 follows the real total.
            return delegate(int done, int total)
            {
                if (IsDisposed || !IsHandleCreated)
                {
                    return;
                }
                try
                {
                    BeginInvoke(new MethodInvoker(delegate
                    {
                        if (IsDisposed || !ReferenceEquals(activeCts, cts))
                        {
                            return;
                        }
                        // A total of 0 becomes a maximum of 1, and done is clamped to the maximum
                        // so setting Value cannot throw. For 0 of 0 the label reads "(0/0)".
                        int max = total > 0 ? total : 1;
                        progressBar.Style = ProgressBarStyle.Blocks;
                        progressBar.Maximum = max;
                        progressBar.Value = Math.Min(done, max);
                        statusLabel.Text = string.Format("{0} ({1}/{2})", verb, done, total);
                    }));
                }
                catch (ObjectDisposedException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            };
        }

        // ----------------------------------------------------------------
        // Run / undo / cancel
        // ----------------------------------------------------------------

        private async void RunClick(object sender, EventArgs e)
        {
            // Runs only a current plan with its options; the run button being enabled is not
            // relied on.
            if (busy || activePlan == null || activeOptions == null)
            {
                return;
            }
            // Counted again here so the confirmation shows the number of files that will actually
            // move.
            int moveCount = CountMoveItems();
            if (moveCount == 0)
            {
                return;
            }

            // The confirmation names the count and the target folder, and Button2 makes No the
            // default answer.
            string confirmation = string.Format(
                "선택한 {0}개 파일을 다음 폴더로 정리할까요?\n\n대상 폴더:\n{1}\n\n"
                + "파일 내용은 열지 않고, 삭제·덮어쓰기는 하지 않습니다.",
                moveCount, activeOptions.TargetFolder);
            DialogResult confirm = MessageBox.Show(this, confirmation, this.Text,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (confirm != DialogResult.Yes)
            {
                return;
            }

            // Snapshot the plan on the UI thread so the worker never reads form controls.
            List<PlanItem> itemsSnapshot = activePlan.Items.ToList<PlanItem>();
            // The worker is given these references; the grid is read-only while busy, so the items
            // are not edited during the run.
            Options optsSnapshot = activeOptions;

            CancellationTokenSource cts = new CancellationTokenSource();
            activeCts = cts;
            CancellationToken token = cts.Token;
            SetBusy(true);
            progressBar.Style = ProgressBarStyle.Blocks;
            progressBar.Minimum = 0;
            // At least 1, so a bar with a Maximum of 0 is avoided; progress reports rescale it
            // anyway.
            progressBar.Maximum = Math.Max(1, moveCount);
            progressBar.Value = 0;
            statusLabel.Text = "파일을 정리하는 중...";

            // Progress text uses the verb "정리 중..." and is tied to this run's source.
            Action<int, int> onProgress = MakeProgressCallback(cts, "정리 중...");

            try
            {
                // Execute returns a RunResult whose Moved, Skipped and Failed fields feed the
                // summary below.
                RunResult result = await Task.Run<RunResult>(delegate
                {
                    return Executor.Execute(itemsSnapshot, optsSnapshot, token, onProgress);
                });

                // A cancelled run still returns a result here, so cancellation is read from the
                // token, not from an exception.
                bool wasCancelled = token.IsCancellationRequested;
                activeCts = null;
                // The preview describes files that have now moved, so a second Execute with
                // the same plan would fail for every item. Clear it; "되돌리기..." can undo.
                ClearPreview();

                // The status reads, for example, "[취소됨] 옮김 12개 · 건너뜀 1개 · 실패 0개" when the run was
                // cancelled.
                statusLabel.Text = string.Format("{0}옮김 {1}개 · 건너뜀 {2}개 · 실패 {3}개",
                    wasCancelled ? "[취소됨] " : "", result.Moved, result.Skipped.Count, result.Failed.Count);

                using (ResultDialog dialog = new ResultDialog("정리 결과", result, wasCancelled))
                {
                    dialog.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                // After a failed run some files may already have moved, so the preview is cleared
                // here as well.
                activeCts = null;
                ClearPreview();
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                activeCts = null;
                cts.Dispose();
                progressBar.Style = ProgressBarStyle.Blocks;
                progressBar.Value = 0;
                SetBusy(false);
            }
        }

        /// <summary>
        /// Lets the user pick a run log and whether to include changed files, confirms, then
        /// replays the log backwards on a worker task with the same busy and cancel handling as a
        /// run.
        /// </summary>
        private async void UndoClick(object sender, EventArgs e)
        {
            if (busy)
            {
                return;
            }

            // Read on the UI thread before the dialog opens; the dialog only chooses among these
            // logs.
            IList<string> logs = Executor.RecentLogs();
            string logPath;
            bool includeChanged;
            // The choices are copied out before the dialog is disposed at the end of this using
            // block.
            using (UndoDialog dialog = new UndoDialog(logs))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                logPath = dialog.SelectedLogPath;
                includeChanged = dialog.IncludeChanged;
            }
            // An OK with no log chosen does nothing.
            if (logPath == null || logPath.Length == 0)
            {
                return;
            }

            // The extra line about changed files appears only when that option was chosen in the
            // dialog.
            string question = string.Format(
                "선택한 기록을 기준으로 파일을 원래 자리로 되돌릴까요?\n\n기록 파일:\n{0}\n\n"
                + "{1}되돌리기 후 이번 정리로 생긴 빈 폴더는 정리하며, 원래 자리에 같은 이름 파일이 있으면 건너뜁니다.",
                logPath,
                includeChanged ? "※ 정리 뒤 바뀐 파일도 되돌립니다.\n" : "");
            DialogResult confirm = MessageBox.Show(this, question, "되돌리기 확인",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (confirm != DialogResult.Yes)
            {
                return;
            }

            CancellationTokenSource cts = new CancellationTokenSource();
            activeCts = cts;
            CancellationToken token = cts.Token;
            SetBusy(true);
            progressBar.Style = ProgressBarStyle.Blocks;
            progressBar.Minimum = 0;
            // The total is not known yet, so the bar starts with Maximum 1 until the first
            // progress report sets it.
            progressBar.Maximum = 1;
            progressBar.Value = 0;
            statusLabel.Text = "되돌리는 중...";

            // Progress text uses the verb "되돌리기 중..." and is tied to this undo's source.
            Action<int, int> onProgress = MakeProgressCallback(cts, "되돌리기 중...");

            try
            {
                RunResult result = await Task.Run<RunResult>(delegate
                {
                    // Works only from the chosen log file and the flag, so no preview is needed
                    // for an undo.
                    return Executor.Undo(logPath, includeChanged, token, onProgress);
                });

                // As in RunClick, a cancelled undo still returns a result, so the token decides
                // the "[취소됨]" prefix.
                bool wasCancelled = token.IsCancellationRequested;
                activeCts = null;
                // Any preview here describes files that are no longer in place, so
                // organizing again with it would fail for every item. Clear it; a new
                // 미리보기 rescans.
                ClearPreview();

                // The empty-folder part is added only when RemovedFolders is above zero.
                statusLabel.Text = string.Format("{0}되돌림 {1}개 · 건너뜀 {2}개 · 실패 {3}개{4}",
                    wasCancelled ? "[취소됨] " : "",
                    result.Moved,
                    result.Skipped.Count,
                    result.Failed.Count,
                    result.RemovedFolders > 0
                        ? string.Format(" · 빈 폴더 {0}개 정리", result.RemovedFolders)
                        : "");

                using (ResultDialog resultDialog = new ResultDialog(
                    "되돌리기 결과", result, wasCancelled, true))
                {
                    resultDialog.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                // Shows the error; some files may already have moved back, so the preview is
                // cleared as after a failed run. The finally block below still disposes the source
                // and clears busy.
                activeCts = null;
                ClearPreview();
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                activeCts = null;
                cts.Dispose();
                progressBar.Style = ProgressBarStyle.Blocks;
                progressBar.Value = 0;
                SetBusy(false);
            }
        }

        /// <summary>
        /// Only requests cancellation. The running task ends on its own, and its finally block
        /// clears activeCts and busy.
        /// </summary>
        private void CancelClick(object sender, EventArgs e)
        {
            // Nothing happens with no task running or after a cancel was already requested.
            if (activeCts != null && !activeCts.IsCancellationRequested)
            {
                activeCts.Cancel();
                // Disabled right away so the request cannot be sent twice; SetBusy(false) later
                // leaves it disabled.
                cancelButton.Enabled = false;
                statusLabel.Text = "취소하는 중...";
            }
        }

        // ----------------------------------------------------------------
        // Inline grid editing (check, category and 세부 묶음 only)
        // ----------------------------------------------------------------

        /// <summary>Commits a checkbox or category change to the grid so CellValueChanged fires immediately.</summary>
        private void GridCurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Ignores dirty-state changes caused by the code's own writes and any change while a
            // task runs.
            if (updatingGrid || busy)
            {
                return;
            }
            // Text cells such as the group column are not committed here; their value changes only
            // when editing of the cell ends.
            if (grid.IsCurrentCellDirty
                && (grid.CurrentCell is DataGridViewCheckBoxCell || grid.CurrentCell is DataGridViewComboBoxCell))
            {
                grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// Mono raises no CurrentCellDirtyStateChanged, so a pick in the category drop-down is also
        /// committed when the drop-down reports it. The combo is reused, hence the -= first.
        /// </summary>
        private void GridEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            ComboBox combo = e.Control as ComboBox;
            if (combo != null)
            {
                combo.SelectionChangeCommitted -= this.GridCategoryPicked;
                combo.SelectionChangeCommitted += this.GridCategoryPicked;
            }
        }

        /// <summary>Commits a pick the dirty-state handler has not committed already.</summary>
        private void GridCategoryPicked(object sender, EventArgs e)
        {
            if (!updatingGrid && !busy && !Equals(grid.CurrentCell.Value, ((ComboBox)sender).SelectedItem))
            {
                grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// Applies one user edit to its PlanItem, then recomputes the whole plan and refreshes
        /// every row. Nothing happens while the code fills the grid, while busy, or without a
        /// complete preview.
        /// </summary>
        private void GridCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // activeSettings is required too, since Recompute needs the same rules the plan was
            // built with.
            if (updatingGrid || busy || activePlan == null || activeOptions == null || activeSettings == null)
            {
                return;
            }
            // Header cells report a row index of -1, so they are ignored here.
            if (e.RowIndex < 0 || e.RowIndex >= grid.RowCount)
            {
                return;
            }

            DataGridViewRow row = grid.Rows[e.RowIndex];
            PlanItem item = row.Tag as PlanItem;
            if (item == null)
            {
                return;
            }

            // Only the check, category and group columns lead to a recompute; edits in any other
            // column return without changes.
            if (e.ColumnIndex == colCheck.Index)
            {
                object value = row.Cells[colCheck.Index].Value;
                // A null cell value counts as unchecked.
                item.Include = value != null && Convert.ToBoolean(value);
            }
            else if (e.ColumnIndex == colCategory.Index)
            {
                object value = row.Cells[colCategory.Index].Value;
                // A null value becomes "", which the next check ignores, so the item keeps its
                // current category.
                string category = value == null ? "" : value.ToString();
                // An empty choice is ignored.
                if (category.Length == 0)
                {
                    return;
                }
                // The choice is stored as an override on the item.
                item.CategoryOverride = category;
            }
            else if (e.ColumnIndex == colGroup.Index)
            {
                object value = row.Cells[colGroup.Index].Value;
                // Surrounding spaces are trimmed, so typing " 1학기 " stores "1학기".
                string group = value == null ? "" : value.ToString().Trim();
                // A blank entry is kept as an override too.
                item.GroupOverride = group;
            }
            else
            {
                return;
            }

            try
            {
                // The whole list is recomputed, not only the edited item, and every row is then
                // refreshed. Any row's path, note or style may have changed.
                Planner.Recompute(activePlan.Items, activeOptions, activeSettings);
                RefreshGridRows();
            }
            catch (Exception ex)
            {
                // An error is shown, but the item keeps the edit already written to it.
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>DataGridView with double buffering, to keep repainting smooth for long lists.</summary>
        private sealed class BufferedGrid : DataGridView
        {
            /// <summary>
            /// DoubleBuffered is a protected member of Control, so setting it needs this subclass.
            /// </summary>
            public BufferedGrid()
            {
                DoubleBuffered = true;
            }
        }
    }
}
