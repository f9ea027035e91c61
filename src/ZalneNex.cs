using System;
using System.Windows.Forms;

namespace ZalneNex
{
    /// <summary>
    /// 带值项.
    /// </summary>
    public class ItmeObj
    {
        int m_nID;
        string m_strText;

        public int ID
        {
            get { return m_nID; }
            set { m_nID = value; }  
        }

        public string Text
        {
            get { return m_strText; }
            set { m_strText = value; }  
        }

        public ItmeObj(int nID, string strText)
        {
            m_nID = nID;
            m_strText = strText;
        }

        /// <summary>
        /// List controls show Text through ToString while ID travels with the item.
        /// </summary>
        public override string ToString()
        {
            return m_strText;
        }
    }
  
    public class ItemKeyValue<T_key,T_value>
    {
        T_key m_key;
        T_value m_value;
        /// <summary>
        /// Tag carries extra data and is not used by ToString.
        /// </summary>
        object m_tag;

        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        public T_key Key
        {
            get { return m_key; }
            set { m_key = value; }
        }

        public T_value Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public ItemKeyValue(T_key k, T_value v)
        {
            m_key = k;
            m_value = v;
        }

        public override string ToString()
        {
            // A null Value of a reference type shows as an empty entry.
            return m_value == null ? "" : m_value.ToString();
        }
    }

    ///<summary>
    /// Visual Studio UI designer bug "fix".
    ///</summary>
    public class VSDesignerFix
    {
        /// <summary>
        /// Gets whether the control is in design mode (running under Visual Studio).
        /// </summary>
        /// <param name="control">Control to check</param>
        /// <returns>True if the control is currently in design mode (running under Visual Studio), otherwise false.</returns>
        public static bool IsInDesignMode(Control control)
        {
            if (control == null)
            {
                MessageBox.Show("design");
                throw new ArgumentNullException("control");
            }
            bool returnValue = false;
            Control parentControl = control;
            // Site, and so DesignMode, exists only on components sited by the designer. A child of
            // a control being designed has no site of its own, so ancestors are checked up to the
            // top-level control.
            do
            {
                System.ComponentModel.ISite site = parentControl.Site;
                if (site != null)
                {
                   
                    returnValue = site.DesignMode;
                    if (returnValue)
                    {
                        break;
                    }
                }
                parentControl = parentControl.Parent;
            }
            while (parentControl != null);
            return returnValue;
        }
    }
}
