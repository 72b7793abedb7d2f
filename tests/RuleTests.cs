using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.UI;
using Xunit;

/// <summary>
/// The rules and error paths that the jobs rest on.
/// </summary>
public class RuleTests
{
    private const string Station = @"insert into signal_cell values ('RP01', 'C01', '站1', 'R2', 'K0+200', 5, '20/15', 1, '', 9999, 0.5, 0);
insert into signal_cell_set values ('C01', '1', '', 'lib.dgnlib\信号楼', 5, 4, 0);";

    [Fact]
    public void PlacementKeyinsCheckWorkPointSignalFileAndThreeDModel()
    {
        Host.Open(Station);
        ProjectManager.Instance.ActiveRailPointCode = "RP99";
        Assert.Equal(new[] { "当前工点为空" }, Host.Keyin("EBDPSCmd ImportcellModel"));
        Assert.Equal(new[] { "当前工点为空" }, Host.Keyin("EBDXHCmd CreateModelsFile"));

        // A file outside the work point's folder is not its signal file, though it shares the registered file's name.
        Host.Open(Station, fileName: "other/xh01.DGN");
        Assert.Equal(new[] { "当前文件不是【信号】文件，请先打开【信号】文件再继续操作！！！" }, Host.Keyin("EBDPSCmd ImportcellModel"));

        Host.Open(Station, models: "<model name='Sheet' is3d='false'/>");
        Assert.Equal(new[] { "请先激活三维模型在进行操作" }, Host.Keyin("EBDPSCmd ImportcellModel"));
        Assert.Empty(Host.Elements);

        // With a 3D model beside the active 2D one, the 3D model is made active and the station is placed there.
        Host.Open(Station, models: "<model name='Sheet' is3d='false'/><model name='Default' is3d='true'><alignment name='L2' plan='0,0 1000,0'/></model>");
        Assert.Empty(Host.Keyin("EBDPSCmd ImportcellModel"));
        Assert.Equal("Default", Session.Instance.GetActiveDgnModel().ModelName);
        Assert.Equal("信号楼", Host.Tagged("C01").Name);
    }

    [Fact]
    public void StationsWithoutRouteOrAlignmentAreSkippedAndLeftOffsetsKeepTheirHeight()
    {
        Host.Open(@"insert into signal_cell values ('RP01', 'C01', '无线路', 'R8', 'K0+200', 5, '20/15', 0, '', 9999, 0, 0),
('RP01', 'C01', '无线形', 'R9', 'K0+200', 5, '20/15', 0, '', 9999, 0, 0),
('RP01', 'C01', '左侧', 'R1', 'K0+300', -3, '20/15', 0, '', 30, 0, 0);
insert into signal_cell_set values ('C01', '1', '', 'lib.dgnlib\信号楼', 5, 4, 0);");
        Assert.Empty(Host.Keyin("EBDPSCmd ImportcellModel"));
        // A left offset is not pushed out by the site width, and an altitude other than 9999 is the absolute height.
        Host.Near(305, 12, 30, Host.Tagged("C01").Origin);
        // Door side 0 gives no fence, only the empty wire group.
        Assert.DoesNotContain(Host.Elements, e => e.ElementType == MSElementType.Solid);
    }

    [Fact]
    public void PlaceSeModelGoesOnPastARouteWithoutAlignmentAndTurnsRightBoxesAround()
    {
        Host.Open(@"insert into section_eqiupment values
('RP01', 'R9', 'S9', 'K0+300', 4, 1, 'lib.dgnlib\设备', '', '', 'B9', 'XB', 'lib.dgnlib\箱盒', -3, 2),
('RP01', 'R2', 'S1', 'K0+300', -4, 1, 'lib.dgnlib\设备', '', '', 'B1', 'XB', 'lib.dgnlib\箱盒', 3, 0);");
        Assert.Empty(Host.Keyin("EBDXHCmd PlaceSeModel"));
        Assert.DoesNotContain(Host.Elements, e => Host.Tag(e, "Code") == "S9");
        var equipment = Host.Tagged("S1");
        Host.Near(300, 4, 13, equipment.Origin);
        Assert.Equal(0, Host.AngleDegrees(equipment));
        var box = Host.Tagged("B1");
        Host.Near(300, -3, 12.7, box.Origin);
        Assert.Equal(180, System.Math.Abs(Host.AngleDegrees(box)));
    }

    [Fact]
    public void RightRouteCablesFollowTheRightFeatureLineAndCablesWithoutBoxesAreSkipped()
    {
        Host.Open("insert into signal_cable_section values ('L1', 'RP01', 'L2', 'B1', 'B2', 0), ('L2', 'RP01', 'L2', 'B1', 'B9', 1), ('L3', 'RP01', '无此', 'B1', 'B2', 1);",
            @"<element type='CellHeader' name='箱盒' origin='100,-3,11'><item class='XHcellItemType' Code='B1'/></element>
<element type='CellHeader' name='箱盒' origin='200,-3,12'><item class='XHcellItemType' Code='B2'/></element>");
        Assert.Empty(Host.Keyin("EBDXHCmd ImportDianLan"));
        var cable = Host.Elements.Single(e => e.ElementType == MSElementType.LineString);
        Assert.Equal("L1", Host.Tag(cable, "Code"));
        Host.Near(100, -2, 11, cable.Points[1]);
        Host.Near(200, -2, 12, cable.Points[2]);
    }
}
