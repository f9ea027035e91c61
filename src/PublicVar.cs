/*
 * Declares a public class whose only member is an empty parameterless constructor.
 */
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Management;
using System.IO.Ports;

namespace ZalneNex
{
    public class PublicVar
    {
        public PublicVar() { }
    }
}
