/*
 * Places section equipment for the active rail point as a one-shot command: OnInstall runs
 * PersistForState and exits. Equipment records for the rail point are grouped by route code,
 * resolved to an alignment through the route name, and sorted by distance along it. For each
 * record up to three library cells (base, equipment and box) are created from paths under the
 * template folder, moved to their station and offset, and rotated from the tangent there. Cells
 * missing from their libraries are gathered as messages and written to a text file beside the
 * active design file, which is then opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Bentley.CifNET.GeometryModel;
using Bentley.MstnPlatformNET;
using Bentley.GeometryNET;
using milavan.BIMDesign.UI;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.DB;
using KSJ.SDK.MstnNet;
using milavan.BIMDesign.ItemType;
using KSJ.SDK.Command.KSJCommand;
using KSJ.SDK.CivilCorridor;
using Element = Bentley.DgnPlatformNET.Elements.Element;

namespace milavan.BIMDesign.XH
{
    /// <summary>
    /// 放置区间设备（机柜）模型
    /// </summary>
    class PlaceSeModelCommand : KSJGeometryCommand
    {
        /// <summary>
        /// Key-in text shared by KeyIn and KeyInCommand.
        /// </summary>
        private const string COMMAND_STRING = ("EBDXHCmd PlaceSeModel");


        /// <summary>
        /// 构造函数
        /// </summary>
        public PlaceSeModelCommand()
            : base("PlaceSeModel")
        { 
        
        }

        /// <summary>
        /// 业务逻辑处理
        /// </summary>
        protected override void OnBeforeRestartCommand()
        {
           
        }

        /// <summary>
        /// 外部进入命令
        /// </summary>
        protected override string KeyIn
        {
            get { return COMMAND_STRING; }
        }

        /// <summary>
        /// 外部进入命令
        /// </summary>
        public static string KeyInCommand
        {
            get { return COMMAND_STRING; }
        }

        /// <summary>
        /// 退出
        /// </summary>
        protected override void OnExit()
        {
        }

        /// <summary>
        /// 处理输入参数
        /// </summary>
        /// <param name="unparsedParams"></param>
        protected override void ProcessInstallParams(string unparsedParams)
        {
            if (string.IsNullOrEmpty(unparsedParams)) return;

        }

        /// <summary>
        /// 状态变换到下一个状态
        /// </summary>
        protected override void MoveToNextState()
        {
    
        }
        /// <summary>
        /// 安装事件
        /// </summary>
        protected override bool OnInstall()
        {
            // All placement happens here, followed by an immediate exit.
            SetPrerequisites(true);
            PersistForState();

            Exit();
            return true;
        }

        private void PersistForState()
        {
            try
            {
                NavRailPointObject result = ProjectManager.Instance.ActiveRailPoint;
                if (result == null)
                {
                    return;
                }
                result.GetNavFileObjectFromActiveDgnFile(Core.EBDEnum.CivilTypes.RailSignalUnit);
                //模型
                List<milavanModelBase> ms = new section_eqiupment_model().GetModelBases(ProjectManager.Instance.ActiveRailPointCode);
                List<section_eqiupment_model> models = new List<section_eqiupment_model>();
                ms.ForEach(arg => models.Add(arg as section_eqiupment_model));

                // With no equipment records for this rail point the command ends without placing
                // anything.
                if (models.Count == 0) return;

                // Route codes are requested for the active rail point code; records are then
                // matched to each route by route_code.
                List<string> routeCodes = models.First().GetRouteCodes(ProjectManager.Instance.ActiveRailPointCode);
                List<string> missingCells = new List<string>();
                //放置设备模型
                foreach (var routeCode in routeCodes)
                {
                    // Codes with no route record are skipped.
                    route dbModel = GetRoute(routeCode);
                    if (dbModel == null) continue;
                    LinearEntity2dInPlan road = null;
                    road = LinearEntityTools.GetLinearEntityFromName(dbModel.route_name, Model) as LinearEntity2dInPlan;
                    // An unresolved alignment skips to the next route.
                    if (road == null) continue;
                  
                    // Only this route's records are placed against its alignment.
                    List<section_eqiupment_model> r_models = models.FindAll(a =>
                     {
                         return a.route_code == routeCode;
                     });

                     if (r_models.Count == 0) continue;

                    // One progress bar per route, started and ended inside the route loop.
                    KSJProgressBar.StartProgressBar(string.Format("正在放置股道{0}的区间设备模型……",dbModel.route_name), 0, r_models.Count - 1);

                    foreach (var model in r_models)
                    {
                        // Each record's station becomes a distance along this alignment, stored in
                        // Distance1 for the sort below.
                        double r_dist = StationEquationTools.GetDistanceFromStationString(road, model.equipment_station);
                        model.Distance1 = r_dist;
                    }

                    // Sorting by Distance1 places records in order along the route, e.g. stations
                    // at 120, 40 and 80 m are placed as 40, 80, 120.
                    r_models.Sort((x, y) => { return x.Distance1.CompareTo(y.Distance1); });

                    for(int i = 0; i< r_models.Count;i++)
                    {
                        string equipmentNo = r_models[i].equipment_no;
                        string s = string.Empty;

                        section_eqiupment_model r_model = r_models[i];
                        // base_model is a path relative to the template folder, split into the
                        // library directory and the cell name.
                        string fpath = EBDSystem.Instance.DgnlibTempaltePath + "\\" + r_model.base_model;

                        string fbase = Path.GetFileName(fpath);
                        fpath = Path.GetDirectoryName(fpath);

                        KSJCell.AttachLibrary(fpath);

                        Element eleBase = KSJCell.CreateCellFromLib(fbase, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, fpath);
                        if (eleBase != null)
                        {
                            // The base is added to the model and tagged before it is moved and
                            // rotated further down.
                            eleBase.AddToModel();

                            new XHcellItemType(eleBase){ Code = r_model.base_code, Name = r_model.box_type }.Attach();
                        }
                        else
                        {
                            // A missing base is reported only when a base model name was given, so
                            // records without a base produce no message.
                            if(!string.IsNullOrEmpty(r_model.base_model))
                            {
                                s = string.Format("{0}号区间设备在族库{1}无基础model名称{2}", equipmentNo, fpath, fbase);
                                missingCells.Add(s);
                            }
                        }

                        // The equipment cell comes from equipment_model, resolved the same way as
                        // the base.
                        fpath = EBDSystem.Instance.DgnlibTempaltePath + "\\" + r_model.equipment_model;

                        string fname = Path.GetFileName(fpath);
                        fpath = Path.GetDirectoryName(fpath);

                        KSJCell.AttachLibrary(fpath);

                        Element eleEquipment = KSJCell.CreateCellFromLib(fname, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, fpath);
                        if (eleEquipment == null)
                        {
                            s = string.Format("{0}号区间设备在族库{1}无铁塔model名称{2}", equipmentNo, fpath, fname);
                            missingCells.Add(s);
                        }

                        if (eleEquipment != null)
                        {
                            int side = 0;//左右侧标志
                            // side is 1 only for a positive offset; zero and negative offsets both
                            // give 0 and add no extra rotation.
                            if (r_model.equipment_offset_distance > 0) side = 1;
                            // The distance is recomputed from the station and Distance1 is set
                            // again to that value.
                            double r_dist = StationEquationTools.GetDistanceFromStationString(road, r_model.equipment_station);
                            r_models[i].Distance1 = r_dist;
                            double r_angle = 0;
                            // Only the tangent direction is kept; it drives the rotation of both
                            // the base and the equipment.
                            double dAngle = AlignmentUtil.GetLinearPointAtThreeDSpace(road, r_dist, r_model.equipment_offset_distance, ref r_angle).TangentDirection;
                            DPoint3d pt = AlignmentUtil.GetPointAtThreeDSpace(road, r_dist, r_model.equipment_offset_distance);
                            MSUtil.Move(eleEquipment, pt);

                            if(eleBase!=null)
                            {
                                // The base goes to the same point as the equipment.
                                MSUtil.Move(eleBase, pt);
                                if (r_model.equipment_orientation == 1)
                                {
                                    // The angle is the tangent plus a quarter turn for a positive
                                    // offset, e.g. tangent 0.2 rad at offset 3 gives 0.2 + π/2 ≈
                                    // 1.77 rad, while at offset -3 it stays 0.2 rad.
                                    MSUtil.Rotate(eleBase, MSUtil.Direction.Z, pt, dAngle + side * Math.PI * 0.5);
                                }
                                else
                                {
                                    MSUtil.Rotate(eleBase, MSUtil.Direction.Z, pt, dAngle + side * Math.PI * 0.5);
                                }
                            }

                            if (r_model.equipment_orientation == 1)
                            {
                                MSUtil.Rotate(eleEquipment, MSUtil.Direction.Z, pt, dAngle + side * Math.PI * 0.5);
                            }
                            else
                            {
                                MSUtil.Rotate(eleEquipment, MSUtil.Direction.Z, pt, dAngle + side * Math.PI * 0.5);
                            }

                            // Added after its move and rotation, then tagged with the equipment
                            // number.
                            eleEquipment.AddToModel();

                            new XHcellItemType(eleEquipment)
                            {
                                Code = r_model.equipment_no,
                                Name = "设备"
                            }.Attach();
                        }

                        // The box cell comes from box_model, resolved the same way.
                        fpath = EBDSystem.Instance.DgnlibTempaltePath + "\\" + r_model.box_model;
                        fname = Path.GetFileName(fpath);
                        fpath = Path.GetDirectoryName(fpath);

                        KSJCell.AttachLibrary(fpath);

                        Element element = KSJCell.CreateCellFromLib(fname, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, fpath);

                        if (element == null)
                        {
                            s = string.Format("{0}号区间设备在族库{1}无铁塔model名称{2}", equipmentNo, fpath, fname);
                            missingCells.Add(s);
                        }
                        if (element != null)
                        {
                            // side is -1 for a negative box offset and +1 otherwise, zero
                            // included.
                            int side = (r_model.box_offset_distance < 0 ? -1 : 1);//左右侧标志
                            double r_dist = StationEquationTools.GetDistanceFromStationString(road, r_model.equipment_station);
                            // The box sits box_equipment_distance further along the route than the
                            // equipment, e.g. a station distance of 100 with
                            // box_equipment_distance 5 places it at 105; Distance1 now holds that
                            // shifted value.
                            r_models[i].Distance1 = r_dist + r_model.box_equipment_distance;
                            double r_angle = 0;
                            double dAngle = AlignmentUtil.GetLinearPointAtThreeDSpace(road, r_models[i].Distance1, r_model.box_offset_distance, ref r_angle).TangentDirection;
                            DPoint3d pt = AlignmentUtil.GetPointAtThreeDSpace(road, r_models[i].Distance1, r_model.box_offset_distance);

                            // The box is lowered 0.3 below the alignment point; the rotation below
                            // still pivots on pt.
                            MSUtil.Move(element, new DPoint3d(pt.X, pt.Y, pt.Z-0.3));
                            // Orientation 1 adds side·π/2 + π/2, giving tangent + π for a positive
                            // offset and the tangent itself for a negative one; other orientations
                            // add 3π/2, giving a full turn (same heading) for positive and tangent
                            // + π for negative.
                            if (r_model.equipment_orientation == 1)
                            {
                                MSUtil.Rotate(element, MSUtil.Direction.Z, pt, dAngle + side * Math.PI * 0.5 + Math.PI * 0.5);
                            }
                            else
                            {
                                MSUtil.Rotate(element, MSUtil.Direction.Z, pt, dAngle + side * Math.PI * 0.5 + Math.PI * 1.5);
                            }
                            element.AddToModel();

                            new XHcellItemType(element){ Code = r_model.box_no, Name = "箱盒" }.Attach();
                        }

                        // Progress advances once per record, whichever cells were found.
                        KSJProgressBar.UpdateProgressBar(i + 1,"");
                    }

                    KSJProgressBar.EndProgressBar();
                    // The view is fitted after each route's records are placed.
                    KSJKeyIn.KeyIn("EBDCmd FitAllView");
                  }

                // Messages from all routes go to a file named after the design file with a .txt
                // extension, created anew in the system default encoding and then opened with its
                // associated program.
                if(missingCells.Count>0)
                {
                    string fpath = GeneralUtil.ComApp.ActiveDesignFile.FullName;
                    fpath = Path.ChangeExtension(fpath, "txt");
                    FileStream flow = new FileStream(fpath, FileMode.Create);
                    StreamWriter writer = new StreamWriter(flow, System.Text.Encoding.Default);
                    foreach (string s in missingCells)
                    {
                        writer.WriteLine(s);
                    }
                    writer.Flush();
                    writer.Close();
                    flow.Close();
                    System.Diagnostics.Process.Start(fpath);
                }

            }
            catch (Exception e)
            {
                // Closes the progress bar when placement throws, then shows the error.
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建信号区间设备模型失败", e.Message, true);
            }
        }

        /// <summary>
        /// Returns the route loaded by code, or null when no route has that code.
        /// </summary>
        private route GetRoute(string route_code)
        {
            route dbModel = new route();
            if (!dbModel.Exists(route_code))
                return null;

            dbModel.GetModel(route_code);
            return dbModel;
        }

    }
}
