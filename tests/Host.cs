using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Mono.Data.Sqlite;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.UI;
using Xunit;

/// <summary>
/// Runs the add-in as the host does: a work point's database, design file and cell libraries written by the test,
/// key-ins routed through the add-in's commands.xml, message boxes closed and read by the test.
/// </summary>
internal static class Host
{
    public static readonly int RunStatus = Session.Instance.LoadAddIn(typeof(milavan.BIMDesign.XH.Command.ImportDianLan).Assembly);

    public const string BaseRows = @"
insert into rail_point values ('RP01', '站', 'P01', 'R1,R2');
insert into route values ('R1', 'L1', 'P01'), ('R2', 'L2', 'P01'), ('R3', 'S3', 'P01'), ('R9', '无线形', 'P01');
insert into nav_file values ('RP01', 1, 'XH01', 'p\RP01\XH01.dgn');";

    private const string Library = @"<dgn><model name='lib' is3d='true'>
<element type='CellHeader' name='基础' origin='0,0,0'><element type='Shape' points='-1,-1,0 1,-1,0 1,1,0 -1,-1,0'/></element>
<element type='CellHeader' name='设备' origin='0,0,0'><element type='Line' points='0,0,0 0,0,3'/></element>
<element type='CellHeader' name='箱盒' origin='0,0,0'><element type='Line' points='0,0,0 0.3,0,0'/></element>
<element type='CellHeader' name='柜' origin='0,0,0'><element type='Line' points='0,0,0 0.6,0,0'/></element>
<element type='CellHeader' name='信号楼' origin='0,0,0'><element type='CellHeader' name='R01' origin='1,1,0'/></element>
</model></dgn>";

    public static string Dir { get; private set; }

    /// <summary>
    /// A new work point in a new folder, made the current one, with the settings relative to it as shipped: the schema
    /// with the base rows and the test's rows, a design file (the registered one by default) with the given elements
    /// (alignments L1 at y=5, turning by 45° at K1+000, and L2 at y=0 from K0+000, side track S3 at y=-5 from K0+100, a corridor on L2), libraries.
    /// </summary>
    public static void Open(string rows, string elements = "", string fileName = "p/RP01/XH01.dgn", string models = null)
    {
        Assert.Equal(0, RunStatus);
        Dir = Path.Combine(Path.GetTempPath(), "xh-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(Dir, "lib"));
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, fileName)));
        Environment.CurrentDirectory = Dir;
        File.WriteAllText(Path.Combine(Dir, "lib", "lib.dgnlib"), Library);
        File.WriteAllText(Path.Combine(Dir, "lib", "滚龙刺丝.dgnlib"), Library.Replace("'柜'", "'滚龙刺丝'"));
        var design = "<dgn><level name='变电所围墙'/><level name='变电所场地'/>" + (models ?? @"<model name='Default' is3d='true'>
<alignment name='L1' start='K0+000' plan='0,5 1000,5 2000,1005' profile='0,10 1000,20'/>
<alignment name='L2' start='K0+000' plan='0,0 1000,0' profile='0,10 1000,20'/>
<alignment name='S3' start='K0+100' plan='100,-5 900,-5'/>
<corridor alignment='L2'><featureline name='signal_l' points='0,2,10 1000,2,20'/><featureline name='signal_r' points='0,-2,10 1000,-2,20'/></corridor>
" + elements + "</model>") + "</dgn>";
        File.WriteAllText(Path.Combine(Dir, "seed.dgn"), design);
        File.WriteAllText(Path.Combine(Dir, fileName), design);
        var system = EBDSystem.Instance;
        system.DbPath = "xh.db";
        system.DgnlibTempaltePath = "lib";
        system.ProjectPath = "p";
        system.SeedFile = "seed.dgn";
        SqliteConnection.CreateFile(system.DbPath);
        var schema = Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), "..", "db", "schema.sql");
        DbHelperSQLite.ExecuteSql(File.ReadAllText(schema) + BaseRows + rows);
        ProjectManager.Instance.ActiveProjectCode = "P01";
        ProjectManager.Instance.ActiveRailPointCode = "RP01";
        Session.Instance.OpenDesignFile(Path.Combine(Dir, fileName));
    }

    /// <summary>
    /// Runs a key-in; every message box it shows is read and closed, every other form goes to onForm.
    /// </summary>
    public static List<string> Keyin(string keyin, Action<Form> onForm = null)
    {
        var messages = new List<string>();
        using (var timer = new Timer { Interval = 20 })
        {
            timer.Tick += (s, e) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                    {
                        messages.Add((string)text.GetValue(form));
                        form.Close();
                    }
                    else if (onForm != null)
                    {
                        onForm(form);
                    }
                }
            };
            timer.Start();
            Session.Instance.Keyin(keyin);
        }
        return messages;
    }

    public static List<Element> Elements
    {
        get { return Session.Instance.GetActiveDgnModel().GetGraphicElements().ToList(); }
    }

    public static string Tag(Element element, string property)
    {
        var instance = element.ItemInstances.FirstOrDefault(i => i.ClassName == "XHcellItemType");
        string value = null;
        if (instance != null) instance.Values.TryGetValue(property, out value);
        return value;
    }

    public static Element Tagged(string code)
    {
        return Elements.Single(e => Tag(e, "Code") == code);
    }

    public static string Report()
    {
        return File.ReadAllText(Path.ChangeExtension(Session.Instance.GetActiveDgnFile().GetFileName(), "txt"));
    }

    public static void Near(double x, double y, double z, DPoint3d p)
    {
        Assert.Equal(x, p.X, 1e-9);
        Assert.Equal(y, p.Y, 1e-9);
        Assert.Equal(z, p.Z, 1e-9);
    }

    public static double AngleDegrees(Element e)
    {
        return Math.Round(Math.Atan2(e.Rotation[1, 0], e.Rotation[0, 0]) * 180 / Math.PI, 6);
    }
}
