/*
 * Shows a small modal dialog for the two grabber channels. Picking Ch 1 or Ch 2 fills a read-only
 * serial box from that control's Name and an exposure box from its ExposureTime. Set parses the
 * exposure text, writes it to the selected control, saves the device settings and raises
 * OnExposureTimeChanged with the zero-based channel. The Initialize button only raises
 * OnInitializeRequired and leaves all device work to the subscriber. The list passed in is held by
 * reference, so changes the owner later makes to it in place are seen here.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;


namespace BranoTix
{
    public class FormSetup : Form
    {
        /// <summary>
        /// Channel 1 is element 0 and channel 2 is element 1. Slots may be null and the list may
        /// hold fewer than two entries, which every handler checks before indexing.
        /// </summary>
        protected List<GrabberControl> _ctrl;

        /// <summary>露光時間更新時のイベント</summary>
        public event ExposureTimeChangedEventHandler OnExposureTimeChanged;
        /// <summary>デバイス初期化要求イベント</summary>
        public event InitializeRequiredEventHandler OnInitializeRequired;

        /// <summary>Redによる表示要求イベント</summary>
        public event DisplayMessageEventHandler OnDisplayMessage;

        public FormSetup(List<GrabberControl> obj)
        {
            InitializeComponent();
            _ctrl = obj;
        }

        private void FormSetup_Load(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Only Ch 1 has this handler, but both radio buttons sit in the form's own control
        /// collection and so form one group. Checking Ch 2 therefore unchecks Ch 1 and still raises
        /// this handler, and the branches then read whichever button is now checked.
        /// </summary>
        private void RadioButtonCh1_CheckedChanged(object sender, EventArgs e)
        {
            if (_ctrl is null)
                return;

            if (RadioButtonCh1.Checked && (_ctrl.Count >= 1) && (_ctrl[0] != null))
            {
                TextBoxIniFile.Text = _ctrl[0].Name;
                TextBoxExposure.Text = String.Format("{0}", _ctrl[0].ExposureTime);
            }
            else if (RadioButtonCh2.Checked && (_ctrl.Count >= 2) && (_ctrl[1] != null))
            {
                TextBoxIniFile.Text = _ctrl[1].Name;
                TextBoxExposure.Text = String.Format("{0}", _ctrl[1].ExposureTime);
            }
            else
            {
                // Reached when the checked channel has no usable control, for example Ch 2 with a
                // one-element list.
                TextBoxIniFile.Text = "---";
                TextBoxExposure.Text = "";
            }
        }
        /// <summary>
        /// セットボタン処理
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void ButtonSet_Click(object sender, System.EventArgs e)
        {
            if (_ctrl is null)
                return;
            // Text that int.Parse rejects, such as an empty box or "12.5", ends the click with no
            // change and no message.
            int value = 0;
            try
            {
                value = int.Parse(TextBoxExposure.Text);
            }
            catch
            {
                return;
            }


            // The value is written to the device before Save stores the device settings, and only
            // then are subscribers told, with the channel as 0 or 1. With neither button checked,
            // nothing happens.
            if (RadioButtonCh1.Checked && (_ctrl.Count >= 1) && (_ctrl[0] != null))
            {
                _ctrl[0].ExposureTime = value;
                _ctrl[0].Save();
                OnExposureTimeChanged?.Invoke(0, value);
            }
            else if (RadioButtonCh2.Checked && (_ctrl.Count >= 2) && (_ctrl[1] != null))
            {
                _ctrl[1].ExposureTime = value;
                _ctrl[1].Save();
                OnExposureTimeChanged?.Invoke(1, value);
            }
        }

        /// <summary>
        /// 終了ボタン処理
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void ButtonClose_Click(object sender, System.EventArgs e)
        {
            //送信元にきちんとした結果を返すため、ダイアログを閉じるときはCloseを呼ぶ
            Close();
        }

        /// <summary>
        /// 初期化ボタン処理
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void btnInit_Click(object sender, System.EventArgs e)
        {
            // The form does no device work itself; closing and reopening the grabbers is left to
            // the subscriber.
            OnInitializeRequired?.Invoke();
        }

        /// <summary>
        /// リソース解放
        /// </summary>
        /// <param name="disposing">disposing</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer サポートに必要なメソッドです。
        /// このメソッドの内容を変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            LabelIniFile = new Label();
            TextBoxIniFile = new TextBox();
            ButtonSet = new Button();
            RadioButtonCh2 = new RadioButton();
            RadioButtonCh1 = new RadioButton();
            Label1 = new Label();
            LabelExposure = new Label();
            TextBoxExposure = new TextBox();
            ButtonClose = new Button();
            btnInit = new Button();
            SuspendLayout();
            // 
            // LabelIniFile
            // 
            LabelIniFile.AutoSize = true;
            LabelIniFile.Location = new Point(23, 63);
            LabelIniFile.Name = "LabelIniFile";
            LabelIniFile.Size = new Size(64, 15);
            LabelIniFile.TabIndex = 19;
            LabelIniFile.Text = "Serial No.";
            // 
            // TextBoxIniFile
            // 
            TextBoxIniFile.Location = new Point(115, 59);
            TextBoxIniFile.Margin = new Padding(3, 4, 3, 4);
            TextBoxIniFile.Name = "TextBoxIniFile";
            TextBoxIniFile.ReadOnly = true;
            TextBoxIniFile.Size = new Size(340, 23);
            TextBoxIniFile.TabIndex = 18;
            // 
            // ButtonSet
            // 
            ButtonSet.Location = new Point(149, 136);
            ButtonSet.Margin = new Padding(3, 4, 3, 4);
            ButtonSet.Name = "ButtonSet";
            ButtonSet.Size = new Size(115, 46);
            ButtonSet.TabIndex = 17;
            ButtonSet.Text = "Set";
            ButtonSet.UseVisualStyleBackColor = true;
            ButtonSet.Click += ButtonSet_Click;
            // 
            // RadioButtonCh2
            // 
            RadioButtonCh2.AutoSize = true;
            RadioButtonCh2.Location = new Point(107, 15);
            RadioButtonCh2.Margin = new Padding(3, 4, 3, 4);
            RadioButtonCh2.Name = "RadioButtonCh2";
            RadioButtonCh2.Size = new Size(51, 19);
            RadioButtonCh2.TabIndex = 16;
            RadioButtonCh2.Text = "Ch 2";
            RadioButtonCh2.UseVisualStyleBackColor = true;
            // 
            // RadioButtonCh1
            // 
            RadioButtonCh1.AutoSize = true;
            RadioButtonCh1.Location = new Point(26, 15);
            RadioButtonCh1.Margin = new Padding(3, 4, 3, 4);
            RadioButtonCh1.Name = "RadioButtonCh1";
            RadioButtonCh1.Size = new Size(51, 19);
            RadioButtonCh1.TabIndex = 15;
            RadioButtonCh1.Text = "Ch 1";
            RadioButtonCh1.UseVisualStyleBackColor = true;
            RadioButtonCh1.CheckedChanged += RadioButtonCh1_CheckedChanged;
            // 
            // Label1
            // 
            Label1.AutoSize = true;
            Label1.Location = new Point(239, 96);
            Label1.Name = "Label1";
            Label1.Size = new Size(44, 15);
            Label1.TabIndex = 14;
            Label1.Text = "[μsec]";
            // 
            // LabelExposure
            // 
            LabelExposure.AutoSize = true;
            LabelExposure.Location = new Point(23, 96);
            LabelExposure.Name = "LabelExposure";
            LabelExposure.Size = new Size(60, 15);
            LabelExposure.TabIndex = 13;
            LabelExposure.Text = "Exposure";
            // 
            // TextBoxExposure
            // 
            TextBoxExposure.Location = new Point(115, 92);
            TextBoxExposure.Margin = new Padding(3, 4, 3, 4);
            TextBoxExposure.Name = "TextBoxExposure";
            TextBoxExposure.Size = new Size(96, 23);
            TextBoxExposure.TabIndex = 12;
            TextBoxExposure.TextAlign = HorizontalAlignment.Right;
            // 
            // ButtonClose
            // 
            ButtonClose.Location = new Point(271, 136);
            ButtonClose.Margin = new Padding(3, 4, 3, 4);
            ButtonClose.Name = "ButtonClose";
            ButtonClose.Size = new Size(115, 46);
            ButtonClose.TabIndex = 11;
            ButtonClose.Text = "Close";
            ButtonClose.UseVisualStyleBackColor = true;
            ButtonClose.Click += ButtonClose_Click;
            // 
            // btnInit
            // 
            btnInit.Location = new Point(437, 136);
            btnInit.Name = "btnInit";
            btnInit.Size = new Size(18, 46);
            btnInit.TabIndex = 20;
            btnInit.Text = "Initialize";
            btnInit.UseVisualStyleBackColor = true;
            btnInit.Click += btnInit_Click;
            // 
            // FormSetup
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(484, 207);
            Controls.Add(btnInit);
            Controls.Add(LabelIniFile);
            Controls.Add(TextBoxIniFile);
            Controls.Add(ButtonSet);
            Controls.Add(RadioButtonCh2);
            Controls.Add(RadioButtonCh1);
            Controls.Add(Label1);
            Controls.Add(LabelExposure);
            Controls.Add(TextBoxExposure);
            Controls.Add(ButtonClose);
            Font = new Font("Meiryo UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 128);
            Margin = new Padding(3, 4, 3, 4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormSetup";
            Text = "FormSetup";
            Load += FormSetup_Load;
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Argument shapes for the three events above. ExposureTimeChangedEventHandler carries the
        /// zero-based channel and the new exposure value.
        /// </summary>
        public delegate void DisplayMessageEventHandler(string funcName, string header);
        public delegate void ExposureTimeChangedEventHandler(int channel, int exptime);
        public delegate void InitializeRequiredEventHandler();
        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        internal System.Windows.Forms.Label LabelIniFile;
        internal System.Windows.Forms.TextBox TextBoxIniFile;
        internal System.Windows.Forms.Button ButtonSet;
        internal System.Windows.Forms.RadioButton RadioButtonCh2;
        internal System.Windows.Forms.RadioButton RadioButtonCh1;
        internal System.Windows.Forms.Label Label1;
        internal System.Windows.Forms.Label LabelExposure;
        internal System.Windows.Forms.TextBox TextBoxExposure;
        internal System.Windows.Forms.Button ButtonClose;

        #endregion
        private Button btnInit;
    }
}
