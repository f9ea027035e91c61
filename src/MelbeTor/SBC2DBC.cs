/*
 * Restricts TextBox input to numbers. A shared KeyPress handler keeps only digits, dot, minus and
 * backspace, and it rewrites each full-width character to its half-width twin before the character
 * reaches the box. The negative-sign switch belongs to the instance, so it applies to every
 * control added to that instance.
 */
using System;
using System.Windows.Forms;


namespace ZalneNex.MelbeTor
{
    ///<summary>
    /// 全角到半角转换.
    ///</summary>
    public class SBC2DBC
    {
        /// <summary>
        /// The two strings are paired by index: the character at position i in m_strSBC becomes the
        /// one at position i in m_strDBC, so full-width 5 at index 5 becomes '5'.
        /// </summary>
        private static string m_strSBC = "０１２３４５６７８９。－";
        private static string m_strDBC = "0123456789.-";

        private bool m_bAllowNegative = true;


        private Control GetForm(Control ctrl)
        {
            // Climbs the parent chain to the first Form, and returns null for a control not yet
            // placed on a form.
            if (ctrl.Parent is Form)
                return ctrl.Parent;
            else if (ctrl.Parent != null)
                return GetForm(ctrl.Parent);
            return null;
        }

        private void ctrl_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Setting Handled drops the key. Backspace (code 8) is let through so that editing
            // still works.
            e.Handled = m_strDBC.IndexOf(e.KeyChar) < 0 && m_strSBC.IndexOf(e.KeyChar) < 0 && e.KeyChar != 8;
            // With negatives off, both '-' and its full-width form 0xFF0D are dropped.
            if (!e.Handled && !m_bAllowNegative && (e.KeyChar == '-' || e.KeyChar == 0xFF0D))
                e.Handled = true;
            if (e.Handled) return;
           
            int i = m_strSBC.IndexOf(e.KeyChar);
            if (i >= 0)
            {
                Console.WriteLine(e.KeyChar);
                e.KeyChar = m_strDBC[i];
            }
        }
        ///<summary>
        /// 允许输入负号.
        ///</summary>
        public bool AllowNegative
        {
            get
             { return m_bAllowNegative; }
            set { m_bAllowNegative = value; }

        }
        ///<summary>
        /// 添加控件处理.
        ///</summary>
        public void AddControl(TextBox ctrl)
        {
            Form f = GetForm(ctrl) as Form;
            if (f != null) f.KeyPreview = true;
            ctrl.KeyPress += new KeyPressEventHandler(ctrl_KeyPress);			

        }
        ///<summary>
        /// 添加控件处理.
        ///</summary>
        public void AddControl(TextBox ctrl,bool AllowNegative)
        {
            Form f = GetForm(ctrl) as Form;
            if (f != null) f.KeyPreview = true;
            ctrl.KeyPress += new KeyPressEventHandler(ctrl_KeyPress);			
            // Overwrites the instance-wide setting, which also changes the behaviour of controls
            // added earlier.
            m_bAllowNegative = AllowNegative;
        }

    }
}
