/*
 * One xUnit test per job: each builds a fresh work point with Host.Open, adding rows for that
 * job's table and sometimes extra design elements, runs the job's key-in with Host.Keyin, then
 * checks what it left in the active model, the report file, the database or the project folder.
 * Elements are found by the Code value of their XHcellItemType item. Positions are checked to 1e-9
 * against the default design: L2 along y=0 with height 10 + x/100, L1 along y=5 turning 45° at
 * x=1000, and S3 along y=-5 with no profile. An empty message list means no message box was shown.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.UI;
using Xunit;

/// <summary>
/// One test for each job the add-in's key-ins offer.
/// </summary>
public class JobTests
{
    /// <summary>
    /// The eight command key-ins that the first test sends. Each must stop with the empty-project
    /// message, which shows that the key-in reached a command of the add-in.
    /// </summary>
    private static readonly string[] CommandKeyins =
    {
        "EBDXHCmd CreateModelsFile", "EBDPSCmd ImportcellModel", "EBDXHCmd PlaceSeModel", "EBDPSCmd ImportCircuitModel",
        "EBDPSCmd ImportXHStationEquipmentModel", "EBDXHCmd ImportIndoorEMs", "EBDXHCmd PlaceStationCable", "EBDXHCmd ImportDianLan"
    };

    [Fact]
    public void AddInLoadsAndEveryKeyinReachesItsCommand()
    {
        Host.Open("");
        Assert.Equal(0, Host.RunStatus);
        // Open sets the project to P01, so it is cleared here, after Open, to force the
        // empty-project path.
        ProjectManager.Instance.ActiveProjectCode = null;
        foreach (var keyin in CommandKeyins)
        {
            Assert.Equal(new[] { "当前项目为空，请先选择项目" }, Host.Keyin(keyin));
        }
        // None of the eight commands may place anything once the project check fails.
        Assert.Empty(Host.Elements);
    }

    [Fact]
    public void TestKeyinShowsItsMessage()
    {
        Host.Open("");
        Assert.Equal(new[] { "milavanBIMDesigncellModels TestKeyin" }, Host.Keyin("EBDXHCmd Test"));
    }

    [Fact]
    public void CreateModelsFileRegistersAndCreatesTheTickedModels()
    {
        // XH01 is already in nav_file from Host.BaseRows, and XH02 and XH03 are new.
        Host.Open("insert into signal_model values ('XH01', 'RP01', '一'), ('XH02', 'RP01', '二'), ('XH03', 'RP01', '三');");
        string[] listed = null;
        Host.Keyin("EBDXHCmd CreateModelsFile", form =>
        {
            var list = form.Controls.OfType<CheckedListBox>().Single();
            listed = list.Items.Cast<milavan.BIMDesign.Model.milavanModelBase>().Select(m => m.milavanCode).ToArray();
            for (int i = 0; i < list.Items.Count; i++) list.SetItemChecked(i, true);
            // Every item was ticked, yet the first one, XH01, reads as unchecked, so the dialog
            // does not let an already registered model be ticked again.
            Assert.False(list.GetItemChecked(0));
            form.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Single(b => b.DialogResult == DialogResult.OK).PerformClick();
        });
        Assert.Equal(new[] { "XH01", "XH02", "XH03" }, listed);
        // XH01 is listed only once, so the command added rows only for XH02 and XH03 and did not
        // add a second XH01 row.
        var rows = DbHelperSQLite.Query("select milavan_code, file_path from nav_file where rail_point_code = 'RP01' and civil_type = 1 order by milavan_code").Tables[0].Rows.Cast<DataRow>();
        Assert.Equal(new[] { "XH01", "XH02", "XH03" }, rows.Select(r => (string)r[0]));
        foreach (var code in new[] { "XH02", "XH03" })
        {
            // Each new model file is a plain copy of the seed file that Host.Open wrote.
            Assert.Equal(File.ReadAllText(Path.Combine(Host.Dir, "seed.dgn")), File.ReadAllText(Path.Combine(Host.Dir, "p", "RP01", code + ".dgn")));
        }
    }

    [Fact]
    public void ImportcellModelPlacesTheStationWithItsFencedSite()
    {
        // Row columns as used here: offset 8.3, site size '20/15', door side 1, altitude 9999
        // (relative to the profile), extra height 0.5, angle 90. Set row 1 places the 基础 pad and
        // the 信号楼 part at (5, 4). Set row 2 has no pad and names 柜.
        Host.Open(@"insert into signal_cell values ('RP01', 'C01', '站1', 'R2', 'K0+200', 8.3, '20/15', 1, '', 9999, 0.5, 90);
insert into signal_cell_set values ('C01', '1', 'lib.dgnlib\基础', 'lib.dgnlib\信号楼', 5, 4, 0), ('C01', '2', '', 'lib.dgnlib\柜', 9999, 0, 0);");
        Assert.Empty(Host.Keyin("EBDPSCmd ImportcellModel"));
        // Offset 8.3 is pushed out by the site width 15: origin (200, -23.3), height 12 + 0.5; the part at (5, 4) turned by 90°.
        var building = Host.Tagged("C01");
        Assert.Equal("信号楼", building.Name);
        // (5, 4) turned by 90° is (−4, 5), and (200, −23.3) plus (−4, 5) gives (196, −18.3). The
        // height is 12.5, the profile's 12 at x=200 plus 0.5.
        Host.Near(196, -18.3, 12.5, building.Origin);
        Assert.Equal(90, Host.AngleDegrees(building));
        Assert.Equal("1", Host.Tag(building, "Name"));
        // The Angle tag holds radians, π/2, while the rotation matrix reads 90 degrees.
        Assert.Equal(Math.PI / 2, double.Parse(Host.Tag(building, "Angle")), 6);
        var pad = Host.Elements.Single(e => e.Name == "基础");
        Host.Near(196, -18.3, 12.5, pad.Origin);
        Assert.Null(Host.Tag(pad, "Code"));
        // Set row 2 gives no 柜 cell.
        Assert.DoesNotContain(Host.Elements, e => e.Name == "柜");
        // With door side 1 there are four fence elements, the site solid and one solid on no
        // level. RuleTests expects no solid for door side 0.
        Assert.Equal(4, Host.Elements.Count(e => e.Level == "变电所围墙"));
        Assert.Single(Host.Elements, e => e.Level == "变电所场地" && e.ElementType == MSElementType.Solid);
        Assert.Single(Host.Elements, e => e.Level == null && e.ElementType == MSElementType.Solid);
        Assert.NotEmpty(Host.Elements.Single(e => e.Name == "glcs").Children);
    }

    [Fact]
    public void PlaceSeModelPlacesBaseEquipmentAndBoxAndReportsMissingCells()
    {
        // Columns used here: route, code, station, offset 4, equipment cell, base code and cell,
        // box code, box name, box cell, then box offsets −3 and 2. Row S2 names an equipment cell
        // and a box cell that lib.dgnlib lacks.
        Host.Open(@"insert into section_eqiupment values
('RP01', 'R2', 'S1', 'K0+300', 4, 1, 'lib.dgnlib\设备', 'J1', 'lib.dgnlib\基础', 'B1', 'XB', 'lib.dgnlib\箱盒', -3, 2),
('RP01', 'R2', 'S2', 'K0+400', 4, 1, 'lib.dgnlib\无此设备', 'J2', 'lib.dgnlib\基础', 'B2', 'XB', 'lib.dgnlib\无此箱盒', -3, 2);");
        Assert.Empty(Host.Keyin("EBDXHCmd PlaceSeModel"));
        var equipment = Host.Tagged("S1");
        // An offset of 4 to the right of L2 gives y = −4, and the profile at x=300 gives z = 13.
        Host.Near(300, -4, 13, equipment.Origin);
        Assert.Equal(90, Host.AngleDegrees(equipment));
        Assert.Equal("设备", Host.Tag(equipment, "Name"));
        Host.Near(300, -4, 13, Host.Tagged("J1").Origin);
        // The base J1 carries the Name value XB, which the row gives in the box-name column.
        Assert.Equal("XB", Host.Tag(Host.Tagged("J1"), "Name"));
        var box = Host.Tagged("B1");
        // The box offsets move it 2 along the route and 3 to the left, to (302, 3). Its height is
        // 0.3 below the profile's 13.02 at x=302.
        Host.Near(302, 3, 13.02 - 0.3, box.Origin);
        Assert.Equal(0, Host.AngleDegrees(box));
        // The report is the .txt file beside the active design file. It must name the station code
        // and both missing cells.
        var report = Host.Report();
        Assert.Contains("S2号区间设备在族库", report);
        Assert.Contains("无此设备", report);
        Assert.Contains("无此箱盒", report);
    }

    [Fact]
    public void ImportCircuitModelPlacesOnTheMainLineAndTheSideTrack()
    {
        Host.Open(@"insert into signal_circuit values ('RP01', 'D1', 'R1', 'K1+100', 2, 'lib.dgnlib\设备'),
('RP01', 'D2', 'R3', 'K0+500', -1.5, 'lib.dgnlib\设备');");
        Assert.Empty(Host.Keyin("EBDPSCmd ImportCircuitModel"));
        // 100 past the 45° turn of L1, 2 to the right, turned along the track.
        var main = Host.Tagged("D1");
        // 100 along the leg's direction (H, H), plus 2 along the right normal (H, −H), gives (1000
        // + 102H, 5 + 98H). The height 20 is the last profile value, at 1000, for distance 1100.
        Host.Near(1000 + 102 * H, 5 + 98 * H, 20, main.Origin);
        Assert.Equal(45, Host.AngleDegrees(main));
        Assert.Equal(Math.PI / 4, double.Parse(Host.Tag(main, "Angle")), 6);
        // Left of the side track (y = -5) is measured from the first main route L1 (y = 5), whose profile gives 15.
        var side = Host.Tagged("D2");
        // −1.5 is 1.5 to the left of S3, at y = −5, so y = −3.5. L1's profile at 500 gives 10 + 5
        // = 15.
        Host.Near(500, -3.5, 15, side.Origin);
        Assert.Equal("设备", Host.Tag(side, "Name"));

        // Main routes without a record (R8) or an alignment (R9): the side track is measured from itself.
        Host.Open(@"update rail_point set main_route_codes = 'R8,R9';
insert into signal_circuit values ('RP01', 'D3', 'R3', 'K0+500', -1.5, 'lib.dgnlib\设备'), ('RP01', 'D4', 'R3', 'K0+600', 2, 'lib.dgnlib\设备'),
('RP01', 'D5', 'R3', 'K0+700', 0, 'lib.dgnlib\设备');");
        Assert.Empty(Host.Keyin("EBDPSCmd ImportCircuitModel"));
        // S3 has no profile, and the height comes out 0. Offsets of −1.5, 2 and 0 give y = −3.5,
        // −7 and −5.
        Host.Near(500, -3.5, 0, Host.Tagged("D3").Origin);
        Host.Near(600, -7, 0, Host.Tagged("D4").Origin);
        Host.Near(700, -5, 0, Host.Tagged("D5").Origin);
    }

    /// <summary>
    /// The cosine and sine of 45°, the unit step along the turned leg of L1.
    /// </summary>
    private static readonly double H = Math.Sqrt(0.5);

    [Fact]
    public void ImportXHStationEquipmentModelPlacesOnTheMainLineAndTheSideTrack()
    {
        Host.Open(@"insert into signal_station_equipment values ('RP01', 'Z1', 'R3', 'K0+600', 2, 'lib.dgnlib\设备'),
('RP01', 'Z2', 'R1', 'K1+500', -1, 'lib.dgnlib\设备');");
        Assert.Empty(Host.Keyin("EBDPSCmd ImportXHStationEquipmentModel"));
        // Right of the side track is measured from the second main route L2 (y = 0).
        Host.Near(600, -7, 16, Host.Tagged("Z1").Origin);
        var main = Host.Tagged("Z2");
        // 500 along (H, H) and 1 to the left along (−H, H) gives (1000 + 499H, 5 + 501H).
        Host.Near(1000 + 499 * H, 5 + 501 * H, 20, main.Origin);
        Assert.Equal(45, Host.AngleDegrees(main));
        Assert.Equal("设备", Host.Tag(main, "Name"));

        // Main routes without a record (R8) or an alignment (R9): the side track is measured from itself.
        Host.Open(@"update rail_point set main_route_codes = 'R8,R9';
insert into signal_station_equipment values ('RP01', 'Z3', 'R3', 'K0+600', -2, 'lib.dgnlib\设备'), ('RP01', 'Z4', 'R3', 'K0+700', 2, 'lib.dgnlib\设备');");
        Assert.Empty(Host.Keyin("EBDPSCmd ImportXHStationEquipmentModel"));
        // Measured from S3 itself: −2 gives y = −3 and 2 gives y = −7, both at height 0.
        Host.Near(600, -3, 0, Host.Tagged("Z3").Origin);
        Host.Near(700, -7, 0, Host.Tagged("Z4").Origin);
    }

    [Fact]
    public void ImportIndoorEMsPlacesCabinetsFromTheirRoomAndReportsMissingCells()
    {
        // Cabinet G01 sits in room R01 of station C01 with offsets 0.5, 0.25, 0. G02 names a cell
        // that lib.dgnlib lacks. The given building carries a 90° Angle tag and holds the room
        // cell R01 at (101, −19, 12).
        Host.Open(@"insert into signal_indoor_cabinet values ('XH01', 'C01', 'R01', 'G01', 'lib.dgnlib\柜', 0.5, 0.25, 0),
('XH01', 'C01', 'R01', 'G02', 'lib.dgnlib\无此柜', 1, 1, 0);",
            @"<element type='CellHeader' name='信号楼' origin='100,-20,12'><item class='XHcellItemType' Code='C01' Name='1' Angle='1.5707963267949'/>
<element type='CellHeader' name='R01' origin='101,-19,12'/></element>");
        Assert.Empty(Host.Keyin("EBDXHCmd ImportIndoorEMs"));
        var cabinet = Host.Tagged("G01");
        // The offsets are added to the room origin as they stand, without turning them by the
        // building's 90°, which would give (100.75, −18.5).
        Host.Near(101.5, -18.75, 12, cabinet.Origin);
        // The cabinet takes its angle from the building's Angle tag.
        Assert.Equal(90, Host.AngleDegrees(cabinet));
        Assert.Equal("柜", Host.Tag(cabinet, "Name"));
        Assert.Contains("G02号机柜在族库", Host.Report());
    }

    /// <summary>
    /// Two tagged box cells, B1 and B2, that the cable rows refer to by code.
    /// </summary>
    private const string Boxes = @"<element type='CellHeader' name='箱盒' origin='100,3,11'><item class='XHcellItemType' Code='B1'/></element>
<element type='CellHeader' name='箱盒' origin='300,-3,13'><item class='XHcellItemType' Code='B2'/></element>";

    [Fact]
    public void PlaceStationCableDrawsTheCablesInsideTheStation()
    {
        // The last column picks the feature line for route cables: 1 gives signal_l here, and 0
        // gives signal_r in RuleTests.
        Host.Open(@"insert into signal_cable_section values ('L1', 'RP01', '', 'B1', 'B2', 0), ('L2', 'RP01', null, 'B1', 'B9', 0),
('L3', 'RP01', 'L2', 'B1', 'B2', 1);", Boxes);
        Assert.Empty(Host.Keyin("EBDXHCmd PlaceStationCable"));
        // Only one line is drawn, L1, which has an empty route and two boxes that exist. L2 names
        // box B9, which is not placed, and L3 names route L2.
        var cable = Host.Elements.Single(e => e.ElementType == MSElementType.Line);
        Assert.Equal("L1", Host.Tag(cable, "Code"));
        Host.Near(100, 3, 11, cable.Points[0]);
        Host.Near(300, -3, 13, cable.Points[1]);
        // Cables are drawn with weight 2 and color 3.
        Assert.Equal(2, cable.Weight);
        Assert.Equal(3, cable.Color);
    }

    [Fact]
    public void ImportDianLanDrawsRouteCablesAlongTheSignalFeatureLine()
    {
        // L2 has no route and gets no line string. L3 runs from B2 back to B1.
        Host.Open("insert into signal_cable_section values ('L1', 'RP01', 'L2', 'B1', 'B2', 1), ('L2', 'RP01', '', 'B1', 'B2', 0), ('L3', 'RP01', 'L2', 'B2', 'B1', 1);", Boxes);
        Assert.Empty(Host.Keyin("EBDXHCmd ImportDianLan"));
        // L1 and L3 are the only line strings, in that order.
        Assert.Equal(new[] { "L1", "L3" }, Host.Elements.Where(e => e.ElementType == MSElementType.LineString).Select(e => Host.Tag(e, "Code")));
        var cable = Host.Tagged("L1");
        // Points: start box, its foot on signal_l (y=2, z = 10 + x/100), the end box's foot, then
        // the end box.
        Assert.Equal(4, cable.Points.Count);
        Host.Near(100, 3, 11, cable.Points[0]);
        Host.Near(100, 2, 11, cable.Points[1]);
        Host.Near(300, 2, 13, cable.Points[2]);
        Host.Near(300, -3, 13, cable.Points[3]);
        Assert.Equal(2, cable.Weight);
        Assert.Equal(3, cable.Color);
        // A start box further along the route than the end box: the cable runs back along the feature line.
        var back = Host.Tagged("L3");
        Assert.Equal(4, back.Points.Count);
        Host.Near(300, 2, 13, back.Points[1]);
        Host.Near(100, 2, 11, back.Points[2]);
    }
}
