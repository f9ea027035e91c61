/*
 * Round-trips settings through three stores: an XML file reached through an Xml subclass that sets
 * ConfigPath, INI files through Ini instances, and the registry through Regs under LocalMachine's
 * SOFTWARE key. App's path helpers and nested folder creation are also checked. File-based tests
 * use GUID-named temp paths, so runs do not collide, and delete them after the asserts.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;
using ZalneNex.Utility;

public class SettingsFileTests
{
    static string TempPath(string name)
    {
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);
    }

    /// <summary>
    /// Points Xml at a file of its own, as a caller's subclass does through ConfigPath.
    /// </summary>
    class FileXml : Xml
    {
        public FileXml(string path)
        {
            ConfigPath = path;
        }
    }

    [Fact]
    public void XmlNodesAreCreatedReadBackAndOverwritten()
    {
        string path = TempPath("config.xml");
        Xml xml = new FileXml(path) { Section = "app" };

        // Reading from a file that does not exist yet returns the default and also creates the
        // file, with Section as its root element.
        Assert.Equal("none", xml.ReadNode("server", "none"));
        XmlDocument created = new XmlDocument();
        created.Load(path);
        Assert.Equal("app", created.DocumentElement.Name);

        Assert.True(xml.WriteNode("server", "alpha"));
        Assert.True(xml.WriteNode("user", "sa"));
        // Writing an existing node replaces its value, so only one app/server node remains.
        Assert.True(xml.WriteNode("server", "beta"));
        Assert.Equal("beta", xml.ReadNode("server", "none"));
        Assert.Equal("sa", xml.ReadNode("user", "none"));
        XmlDocument written = new XmlDocument();
        written.Load(path);
        Assert.Equal(1, written.SelectNodes("app/server").Count);
        File.Delete(path);
    }

    [Fact]
    public void IniValuesAndIntegersAreWrittenAndReadBack()
    {
        string path = TempPath("app.ini");
        Ini ini = new Ini(path);
        Ini other = new Ini(TempPath("other.ini"));
        ini.IniWriteValue("Database", "Server", "127.0.0.1");
        ini.IniWriteValue("Window", "Title", "Main");
        ini.IniWriteInt(42, "Window", "Width");
        // IniReadInt reads leading digits, so "12abc" yields 12; a missing key reads as "" and as
        // 0.
        ini.IniWriteValue("Window", "Height", "12abc");
        ini.IniWriteValue("Database", "Server", "db1");

        Assert.Equal("db1", ini.IniReadValue("Database", "Server"));
        Assert.Equal("Main", ini.IniReadValue("Window", "Title"));
        Assert.Equal(42, ini.IniReadInt("Window", "Width"));
        Assert.Equal(12, ini.IniReadInt("Window", "Height"));
        Assert.Equal("", ini.IniReadValue("Window", "Missing"));
        Assert.Equal(0, ini.IniReadInt("Window", "Missing"));
        // A second Ini on its own file sees none of the first file's values.
        Assert.Equal("", other.IniReadValue("Database", "Server"));
        File.Delete(path);
    }

    [Fact]
    public void RegistryItemsAreWrittenReadAndDeleted()
    {
        string key = "ZalneNexTests";
        Regs.WriteItem(key, "Server", "db1");
        Assert.True(Regs.IsItemExist(key, "Server"));
        string value = "";
        Assert.True(Regs.ReadItem(key, "Server", ref value));
        Assert.Equal("db1", value);

        Assert.True(Regs.DeleteItem(key, "Server"));
        Assert.False(Regs.IsItemExist(key, "Server"));
        // Deleting a value that is already gone returns false instead of throwing.
        Assert.False(Regs.DeleteItem(key, "Server"));
        Regs.WriteItem(key + "\\Window", "Title", "Main");
        // DeleteKey removes the key together with the nested Window subkey written just before, as
        // the null OpenSubKey shows; a second call returns false.
        Assert.True(Regs.DeleteKey(key));
        Assert.Null(Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + key));
        Assert.False(Regs.DeleteKey(key));
        Assert.False(Regs.ReadItem(key, "Server", ref value));
    }

    [Fact]
    public void RunItemsAreSetReadAndDeleted()
    {
        // Windows has the Run key; a new Mono registry does not.
        Registry.LocalMachine.CreateSubKey("SOFTWARE\\MICROSOFT\\WINDOWS\\CURRENTVERSION\\RUN").Close();
        Regs.WriteRunItem("ZalneNexTests", "/opt/app/app.exe");
        Assert.Equal("/opt/app/app.exe", Regs.ReadRunItem("ZalneNexTests"));
        Regs.DeleteRunItem("ZalneNexTests");
        // After deletion, ReadRunItem returns "" rather than null.
        Assert.Equal("", Regs.ReadRunItem("ZalneNexTests"));
    }

    [Fact]
    public void AppPathsAndNestedFoldersAreMade()
    {
        Assert.Equal(Application.StartupPath, App.GetAppParentFullPath());
        Assert.Equal(Application.ExecutablePath, App.GetAppFullPath());

        string root = TempPath("dirs");
        Directory.CreateDirectory(root);
        // The backslash-separated path has every missing level created beneath root, and the check
        // rebuilds the path with Path.Combine.
        new App().CreateDir(root + "\\logs\\2024\\05");
        Assert.True(Directory.Exists(Path.Combine(root, "logs", "2024", "05")));
        Directory.Delete(root, true);
    }
}
