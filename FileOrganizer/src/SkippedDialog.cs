/*
 * Builds a resizable window that lists every skipped path with its reason, below a count and above
 * one close button.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace FileOrganizer;

/// <summary>건너뛴 항목의 경로와 이유.</summary>
// 경로와 이유를 그대로 보여 정리에서 제외된 이유를 분명히 한다.
public sealed class SkippedDialog : Form {
    public SkippedDialog(IList<SkippedItem> skipped) {
        Text = "건너뛴 항목 보기";
        Font=new Font("맑은 고딕",9);
        MinimumSize=new Size(680,420);
        // 기본 크기에 줄바꿈 없는 표 헤더와 버튼이 모두 들어가도록 처음부터 넉넉하게 잡는다.
        ClientSize=new Size(720,460);
        // 메인 창 중앙에 붙고, 작업 표시줄에 따로 나타나지 않는다.
        StartPosition=FormStartPosition.CenterParent; ShowInTaskbar=false;
        TableLayoutPanel panel=new TableLayoutPanel();
        panel.Dock=DockStyle.Fill; panel.Padding=new Padding(12); panel.ColumnCount=1; panel.RowCount=3;
        // The middle row takes the remaining height, so resizing grows the list while the label
        // and button keep their size.
        panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100)); panel.RowStyles.Add(new RowStyle(SizeType.AutoSize)); panel.RowStyles.Add(new RowStyle(SizeType.Percent,100)); panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        Label label=new Label{AutoSize=true,Margin=new Padding(0,0,0,8),Text=string.Format("총 {0}개 항목을 건너뛰었습니다.",skipped.Count)}; panel.Controls.Add(label,0,0);
        ListView list=new ListView{Dock=DockStyle.Fill,View=View.Details,FullRowSelect=true,GridLines=true};
        // 이유를 임의로 번역해 조건을 오해하게 만들지 않고 그대로 보여준다.
        list.Columns.Add("경로",440); list.Columns.Add("이유",230);
        // A null path or reason appears as an empty cell.
        foreach(SkippedItem item in skipped) list.Items.Add(new ListViewItem(new[]{item.Path??"",item.Reason??""}));
        panel.Controls.Add(list,0,1);
        Button close = new Button();
        close.Text = "닫기";
        // Setting DialogResult closes the form when it is shown with ShowDialog.
        close.DialogResult = DialogResult.OK;
        close.MinimumSize = new Size(92, 30);
        close.Anchor = AnchorStyles.Right;
        close.Margin = new Padding(0, 10, 0, 0);
        panel.Controls.Add(close, 0, 2);
        // The close button is both accept and cancel button, so Enter and Esc also close the
        // dialog.
        Controls.Add(panel); AcceptButton = CancelButton = close;
    }
}
