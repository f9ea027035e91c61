/*
 * Lets the user pick a file, then writes a DataGridView to it as tab-separated text. The first
 * line holds the visible columns' header texts, and each grid row follows with its visible cells
 * in the same column order. Despite the .xls name the file is plain text in the system's default
 * code page. Returns false when the dialog is cancelled or writing fails, and true once all rows
 * are written.
 */
using System;
using System.Windows.Forms;
using System.Data.Common;
using System.Reflection;

using System.IO;

namespace ZalneNex.Export
{
    /// <summary>
    /// 数据导出.
    /// </summary>
    public class Export
    {
        /// <summary>
        /// 输出Dbg的处理.
        /// </summary>
        public static bool Export_DagaGridView(DataGridView gridView)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Execl files (*.xls)|*.xls|All files(*.*)|*.*";
            sfd.FilterIndex = 0;
            sfd.RestoreDirectory = true;
            sfd.Title = "Export Excel File To";
            sfd.FileName = "book1.xls";
            // Cancelling the dialog returns before any file is opened.
            if (sfd.ShowDialog() != DialogResult.OK)
                return false;

            Stream myStream = sfd.OpenFile();
            // Code page 0 selects the system's default encoding.
            StreamWriter sw = new StreamWriter(myStream, System.Text.Encoding.GetEncoding(0));
            string Title = "";
            try
            {
                //写仿Grid的标题行
                for (int i = 0; i < gridView.Columns.Count; i++)
                {
                    // Hidden columns are skipped in both the header loop and the data loop, so
                    // each value stays under its header.
                    if (gridView.Columns[i].Visible == false) continue;

                    if (Title != "") Title += "\t";

                    Title = Title + gridView.Columns[i].HeaderText;

                }

                sw.WriteLine(Title);

                //写仿Grid的数据
                for (int rowindex = 0; rowindex < gridView.Rows.Count; rowindex++)
                {
                    string Text = "";
                    for (int columnindex = 0; columnindex < gridView.Columns.Count; columnindex++)
                    {
                        if (gridView.Columns[columnindex].Visible == false) continue;

                        if (Text != "")
                            Text += "\t";

                        // Convert.ToString turns a null cell value into an empty string instead of
                        // throwing.
                        Text = Text + Convert.ToString(gridView.Rows[rowindex].Cells[columnindex].Value);

                    }
                    sw.WriteLine(Text);

                }

                sw.Close();
                myStream.Close();

                return true;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Error_{0}", MethodBase.GetCurrentMethod().Name);
                Console.WriteLine("{0}", ex.Message);
            }
            finally
            {
                sw.Close();
                myStream.Close();
            }
            return false;
        }


    }
}
