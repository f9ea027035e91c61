/*
 * Connects MDI child forms that implement IMsgClient to the Msg event of an IMsgServer, so each
 * client's AcceptMsg receives what the server raises. One handler is kept in the static
 * ThisHandler. The first CreateHandler call builds it, and every call then hands the given server
 * to SetServer, which subscribes the main form's current MDI children. Forms opened later join
 * through AddClient, and each subscribed form is unsubscribed when it closes.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
namespace ZalneNex.MelbeTor
{
    /// <summary>
    /// 窗体间消息处理接口范例
    /// </summary>
    public class MsgHandler
    {
        /// <summary>
        /// The main form is fixed by the first CreateHandler call; later calls change only the
        /// server.
        /// </summary>
        public static MsgHandler ThisHandler;
        IMsgServer m_server;
        Form m_main;

        MsgHandler(IMsgServer server, Form fMain)
        {
            m_server = server;
            m_main = fMain;
        }

        /// <summary>
        /// 设置服务器,主要用在所有窗口都创建后.替换消息服务器.
        /// </summary>
        public void SetServer(IMsgServer server)
        {
            m_server = server;

            // With no main form, as with the dialog overload, no children are walked and only the
            // server is replaced.
            if (m_main != null)
            {

                foreach (Form fClient in m_main.MdiChildren)
                {
                    IMsgClient client = fClient as IMsgClient;
                    if (client != null)
                    {
                        m_server.Msg += new EventHandler(client.AcceptMsg);
                        fClient.FormClosed += new FormClosedEventHandler(Client_FormClosed);
                    }
                }
            }
        }

        /// <summary>
        /// 增加消息接受客户端.客户端释放时会移除消息接受.
        /// </summary>
        public void AddClient(Form fClient)
        {


            IMsgClient client = fClient as IMsgClient;
            // Debug.Assert runs only in debug builds. In release, a form that is not an IMsgClient
            // fails at client.AcceptMsg with a NullReferenceException.
            Debug.Assert(client != null);
            // With no server yet, the form is neither subscribed nor hooked for closing.
            if (m_server == null)
                return;

            m_server.Msg += new EventHandler(client.AcceptMsg);

            fClient.FormClosed += new FormClosedEventHandler(Client_FormClosed);

        }


        void Client_FormClosed(object sender, FormClosedEventArgs e)
        {
            // A new delegate removes the earlier subscription because delegates compare equal when
            // their target and method match.
            m_server.Msg -= new EventHandler((sender as IMsgClient).AcceptMsg);

        }

        /// <summary>
        /// 使用这个新建一个处理.
        /// </summary>
        public static MsgHandler CreateHandler(IMsgServer server, Form fMain)
        {
            Debug.Assert(fMain.IsMdiContainer);

            if (ThisHandler == null)
                ThisHandler = new MsgHandler(server, fMain);

            ThisHandler.SetServer(server);

            return ThisHandler;
        }

        /// <summary>
        /// 用于dlg这种不处理客户端管理此接口的.
        /// </summary>
        public static MsgHandler CreateHandler(IMsgServer server)
        {
            if (ThisHandler == null)
                ThisHandler = new MsgHandler(server, null);

            ThisHandler.SetServer(server);

            return ThisHandler;
        }
    }
}
