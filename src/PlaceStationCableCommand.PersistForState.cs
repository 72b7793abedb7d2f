/*
 * Turns the active rail point's station cable rows into model lines between signal boxes already
 * placed. The signal item-type instances in Model are read and detached first and serve as a
 * lookup by Code; each cable row is then matched to its two boxes by box number. A progress bar
 * runs over the cable rows, the view is fitted at the end, and any exception closes the progress
 * bar and shows an error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.ItemType;
using milavan.BIMDesign.UI;
using KSJ.SDK.MstnNet;
using KSJ.SDK.PlatformNET.ItemType;

namespace milavan.BIMDesign.XH
{
    partial class PlaceStationCableCommand
    {
        /// <summary>
        /// 当前工点的站内电缆（signal_cable_section 中线路名称为空的电缆）：由起点箱盒原点到终点箱盒原点画线，
        /// 线宽 2、颜色 3，标记电缆编码后加入模型。箱盒不在模型中的电缆跳过。
        /// </summary>
        private void PersistForState()
        {
            try
            {
                NavRailPointObject railPoint = ProjectManager.Instance.ActiveRailPoint;
                // A missing rail point, or one not in the database, ends the command without a
                // message.
                if (railPoint == null) return;
                List<XHcellItemType> boxes = KSJItemType.FindAllInstance<XHcellItemType>(Model).Select(instance =>
                {
                    XHcellItemType item = new XHcellItemType(instance);
                    item.Detach();
                    return item;
                }).ToList();
                List<signal_cable_section> cables = signal_cable_section.GetList(DbHelperSQLite.Query(
                    "select * from signal_cable_section where rail_point_code = @p0 and ifnull(route_name, '') = ''", railPoint.milavanCode));
                KSJProgressBar.StartProgressBar("正在放置站内电缆……", 0, cables.Count);
                int i = 0;
                foreach (signal_cable_section cable in cables)
                {
                    // Counted before the skip check, so the bar shows the position among all
                    // cables even when some are skipped.
                    i++;
                    // Find returns the first box with that code, so a duplicated code resolves to
                    // the earliest box in the list.
                    XHcellItemType start = boxes.Find(x => x.Code == cable.box_no_start);
                    XHcellItemType end = boxes.Find(x => x.Code == cable.box_no_end);
                    if (start == null || end == null) continue;
                    Element line = KSJApplication.CreateLineElement2(start.ItemTypeElement.Origin, end.ItemTypeElement.Origin);
                    KSJElementUtil.SetLineWeightColorStyle(line, 2, 3, -1);
                    // The cable code is set on the line's item type before the line is added to
                    // the model.
                    new XHcellItemType(line) { Code = cable.cable_code }.Attach();
                    line.AddToModel();
                    KSJProgressBar.UpdateProgressBar(i, cable.cable_code);
                }
                KSJProgressBar.EndProgressBar();
                KSJKeyIn.KeyIn("EBDCmd FitAllView");
            }
            catch (Exception ex)
            {
                // Also runs when the failure came before StartProgressBar.
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建信号站内电缆模型失败", ex.Message, true);
            }
        }
    }
}
