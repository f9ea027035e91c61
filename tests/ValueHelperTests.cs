/*
 * Checks side-effect-free helpers: BaseDbConn's connection-string builders, DbFunc's
 * DBNull-tolerant readers, its where-clause builder and numeric check, the cyclic stem and branch
 * types of the calendar, list-item display text, and design-mode detection. The assembly attribute
 * turns off xUnit parallelism for every test class here, because tests elsewhere share forms,
 * registry keys and the database server.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Xunit;
using ZalneNex;
using ZalneNex.Db;
using ZalneNex.Utility.ChineseCalender;

// Forms, the registry and the SQL Server stand-in are shared by the whole run.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ValueHelperTests
{
    [Fact]
    public void ConnectionStringsCarryServerDatabaseAndLogin()
    {
        Assert.Equal("Data Source=srv;Initial Catalog=db;User ID=sa;Password=pw;Asynchronous Processing=true",
            BaseDbConn.GetSqlConnString("srv", "db", "sa", "pw"));
        Assert.Equal("Provider=SQLOLEDB.1;Data Source=srv;Initial Catalog=db;User ID=sa;Password=pw;",
            BaseDbConn.GetOleDbSqlConnString("srv", "db", "sa", "pw"));
        Assert.Equal(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=C:\data\a.mdb;Jet OLEDB:Database Password=pw;",
            BaseDbConn.GetAccessConnString(@"C:\data\a.mdb", "pw"));
    }

    [Fact]
    public void DbValuesComeThroughAndDBNullGivesTheDefault()
    {
        // Each reader passes a real value through and maps DBNull to its type's default: "", 0,
        // DateTime.MinValue, false, 0.0 or 0m.
        DateTime day = new DateTime(2024, 2, 29);
        Assert.Equal("a", DbFunc.GetDbString("a"));
        Assert.Equal("", DbFunc.GetDbString(DBNull.Value));
        Assert.Equal(7, DbFunc.GetDbInt(7));
        Assert.Equal(0, DbFunc.GetDbInt(DBNull.Value));
        Assert.Equal(day, DbFunc.GetDbDate(day));
        Assert.Equal(DateTime.MinValue, DbFunc.GetDbDate(DBNull.Value));
        Assert.True(DbFunc.GetDbBool(true));
        Assert.False(DbFunc.GetDbBool(DBNull.Value));
        Assert.Equal(1.5, DbFunc.GetDbDouble(1.5));
        Assert.Equal(0.0, DbFunc.GetDbDouble(DBNull.Value));
        Assert.Equal(2.5m, DbFunc.GetDbDecimal(2.5m));
        Assert.Equal(0m, DbFunc.GetDbDecimal(DBNull.Value));
    }

    [Fact]
    public void StrcatWhereStartsThenExtendsTheCondition()
    {
        // With no where present, StrcatWhere appends "where ". Once a condition follows, it
        // appends "and " after it, so the caller can keep adding conditions.
        string sql = DbFunc.StrcatWhere("select * from t ");
        Assert.Equal("select * from t where ", sql);
        Assert.Equal("select * from t where a=1 and ", DbFunc.StrcatWhere(sql + "a=1 "));
    }

    [Theory]
    [InlineData("12", true)]
    [InlineData("12.5", true)]
    [InlineData("-.5", true)]
    [InlineData("", false)]
    [InlineData(".5", false)]
    [InlineData("1.2.3", false)]
    [InlineData("1-2", false)]
    [InlineData("1a", false)]
    public void IsDititalAcceptsOneDotAndALeadingMinus(string text, bool expected)
    {
        // "-.5" passes but ".5" fails, and "1-2" fails: a minus is accepted only in first place, a
        // single dot is allowed, and an empty string fails.
        Assert.Equal(expected, DbFunc.IsDitital(text));
    }

    [Fact]
    public void StemsStepAroundTheirCycleBothWays()
    {
        // The stem built from 10 starts at tgGui. Inc wraps it forward to tgJia and Dec wraps it
        // back. Add(-12) works like -2 over ten stems and lands on tgXin. IncTG(tgRen, 13) steps
        // three past tgRen to tgYi, and 20 steps is two full cycles. Constructor arguments 0 and
        // 11 both yield tgJia.
        TTianGan stem = new TTianGan(10);
        Assert.Equal("癸", stem.Name);
        stem.Inc();
        Assert.Equal(etTianGan.tgJia, stem.ID);
        stem.Dec();
        Assert.Equal(etTianGan.tgGui, stem.ID);
        stem.Add(-12);
        Assert.Equal(etTianGan.tgXin, stem.ID);
        Assert.Equal(etTianGan.tgYi, TTianGan.IncTG(etTianGan.tgRen, 13));
        Assert.Equal(etTianGan.tgRen, TTianGan.IncTG(etTianGan.tgRen, 20));
        Assert.Equal(etTianGan.tgJia, new TTianGan(0).ID);
        Assert.Equal(etTianGan.tgJia, new TTianGan(11).ID);
    }

    [Fact]
    public void BranchesStepAroundTheirCycleWithTheirZodiac()
    {
        // Name and ShengXiao change together as the branch wraps. Add(5) from dzHai reaches
        // dzChen. IncDZ wraps both ways: dzXu+3 gives dzChou and back again, dzZi-13 acts as -1
        // and gives dzHai, and 24 steps is two full cycles. Arguments 0 and 13 both yield dzZi.
        TDiZhi branch = new TDiZhi(12);
        Assert.Equal("亥", branch.Name);
        Assert.Equal("猪", branch.ShengXiao);
        branch.Inc();
        Assert.Equal("子", branch.Name);
        Assert.Equal("鼠", branch.ShengXiao);
        branch.Dec();
        Assert.Equal(etDiZhi.dzHai, branch.ID);
        branch.Add(5);
        Assert.Equal(etDiZhi.dzChen, branch.ID);
        Assert.Equal(etDiZhi.dzChou, TDiZhi.IncDZ(etDiZhi.dzXu, 3));
        Assert.Equal(etDiZhi.dzXu, TDiZhi.IncDZ(etDiZhi.dzChou, -3));
        Assert.Equal(etDiZhi.dzHai, TDiZhi.IncDZ(etDiZhi.dzZi, -13));
        Assert.Equal(etDiZhi.dzWu, TDiZhi.IncDZ(etDiZhi.dzWu, 24));
        Assert.Equal(etDiZhi.dzZi, new TDiZhi(0).ID);
        Assert.Equal(etDiZhi.dzZi, new TDiZhi(13).ID);
    }

    /// <summary>
    /// A site whose only meaningful answer is DesignMode true; its other members return null.
    /// </summary>
    class DesignSite : ISite
    {
        public IComponent Component { get { return null; } }
        public IContainer Container { get { return null; } }
        public bool DesignMode { get { return true; } }
        public string Name { get; set; }
        public object GetService(Type serviceType) { return null; }
    }

    [Fact]
    public void ListItemsShowTheirTextAndDesignModeIsFoundOnAnAncestor()
    {
        ComboBox combo = new ComboBox();
        combo.Items.Add(new ItmeObj(3, "Beijing"));
        combo.Items.Add(new ItemKeyValue<int, string>(4, "Shanghai"));
        Assert.Equal("Beijing", combo.GetItemText(combo.Items[0]));
        Assert.Equal("Shanghai", combo.GetItemText(combo.Items[1]));
        // An item with a null value is displayed as an empty string.
        combo.Items.Add(new ItemKeyValue<int, string>(5, null));
        Assert.Equal("", combo.GetItemText(combo.Items[2]));

        Panel panel = new Panel();
        TextBox box = new TextBox();
        panel.Controls.Add(box);
        Assert.False(VSDesignerFix.IsInDesignMode(box));
        // The box has no site of its own, so design mode is detected through its parent panel's
        // site.
        panel.Site = new DesignSite();
        Assert.True(VSDesignerFix.IsInDesignMode(box));
    }
}
