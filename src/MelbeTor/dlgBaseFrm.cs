/*
 * Base dialog form that, when AutoSenKey is on, turns an Enter key press into a Tab keystroke so
 * that focus moves to the next control. Setting AutoSenKey turns on KeyPreview, so the KeyDown
 * handler hooked in InitializeComponent sees keys before the focused control does.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;

namespace ZalneNex.MelbeTor
{
    /// <summary>
    /// For all dlg form.
    /// </summary>
    public class dlgBaseFrm : Form
    {
        
        private System.ComponentModel.IContainer components = null;

        public dlgBaseFrm()
        {
            InitializeComponent();
        }

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // dlgBaseFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Name = "dlgBaseFrm";
            this.Text = "dlgBaseFrm";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dlgBaseFrm_KeyDown);
            this.ResumeLayout(false);

        }

        #endregion
        #region dlgBaseFrm_Attribut
        private bool m_bAutoSenKey;
        /// <summary>
        /// These attributes show the property in the designer's property grid under FormCtrl.
        /// </summary>
        [Description("指示是否自动在按下Enter时,是否自动使下一控件获取焦点")]
        [Category("FormCtrl")]
        public bool AutoSenKey
        {
            get { return m_bAutoSenKey; }
            // KeyPreview is turned on even when the value assigned is false.
            set { KeyPreview = true; m_bAutoSenKey = value; }
        }
        #endregion

        

        private void dlgBaseFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (m_bAutoSenKey)
            {
                // SendKeys.Send queues a Tab to the active window. The Enter key is not marked
                // handled, so the focused control still receives it.
                if (e.KeyCode == Keys.Return)
                    SendKeys.Send("{TAB}");
            }
        }

    }
}
