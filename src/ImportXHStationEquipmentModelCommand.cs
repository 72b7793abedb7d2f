/*
 * A key-in command that, when installed, places station signal equipment cells for the active rail
 * point and then exits. It reads the rail point's main route codes and its rows in
 * signal_station_equipment. For each row it resolves the route name, finds the plan alignment with
 * that name, and creates the cell from the library. It then gets a position and tangent angle from
 * GetMovePoint, moves and rotates the cell, adds it, and tags it with the equipment number, cell
 * name and angle. For equipment on routes that are not main routes, GetMovePoint re-measures the
 * station and offset on a main route chosen by the side of the offset. Errors close the progress
 * bar and show a message.
 */
using System.Collections.Generic;
using System.Linq;
using milavan.BIMDesign.UI;
using milavan.BIMDesign.Core;
using KSJ.SDK.MstnNet;
using Bentley.CifNET.LinearGeometry;
using System.Windows.Forms;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Bentley.CifNET.GeometryModel;
using KSJ.SDK.CivilCorridor;
using KSJCommand = KSJ.SDK.Command.KSJCommand;

namespace milavan.BIMDesign.XH
{
    /// <summary>
    /// 导入站场信号设备
    /// </summary>
    partial class ImportXHStationEquipmentModelCommand : KSJCommand.KSJGeometryCommand
    {
        /// <summary>
        /// The same string is returned by the overridden KeyIn and by the static KeyInCommand.
        /// </summary>
        const string COMMAND_STRING = "EBDPSCmd ImportXHStationEquipmentModel";

        /// <summary>
        /// 构造函数
        /// </summary>
        public ImportXHStationEquipmentModelCommand() : base("ImportXHStationEquipmentModelCommand") { }

        /// <summary>
        /// 命令重新启动时操作
        /// </summary>
        protected override void OnBeforeRestartCommand() { }

        /// <summary>
        /// 命令输入
        /// </summary>
        protected override string KeyIn
        {
            get
            {
                return COMMAND_STRING;
            }
        }
        public static string KeyInCommand
        {
            get
            {
                return COMMAND_STRING;
            }
        }

        /// <summary>
        /// 退出命令
        /// </summary>
        protected override void OnExit()
        {

        }

        /// <summary>
        /// 命令操作
        /// </summary>
        /// <param name="unparsedParams">命令参数</param>
        protected override void ProcessInstallParams(string unparsedParams)
        {
            if (!string.IsNullOrEmpty(unparsedParams))
            {

            }
        }
        /// <summary>
        /// 得到线路名称
        /// </summary>
        private string GetRoute(string route_code, bool isDaoCha)
        {
            // Returns null when the route code is not in the route table. Otherwise it loads that
            // record and returns its route_name, which is the name used to look up the alignment.
            milavan.BIMDesign.DB.route _DBRoute = new DB.route();
            if (!_DBRoute.Exists(route_code))
            {
                return null;
            }
            _DBRoute.GetModel(route_code);
            return _DBRoute.route_name;
        }
        /// <summary>
        /// 下一状态操作
        /// </summary>
        protected override void MoveToNextState()
        {
        }

        /// <summary>
        /// 启动命令
        /// </summary>
        /// <returns>返回是否成功启动命令</returns>
        protected override bool OnInstall()
        {
            // Placement runs synchronously and the command then exits. It returns true even if
            // placement failed, because the errors are handled inside.
            SetPrerequisites(true);
            PersistForState();
            this.Exit();
            return true;
        }


        /// <summary>
        /// Builds a COM rotation matrix that turns the X axis onto the reversed alignment normal at
        /// distance dis with zero offset. For example, a normal of (0, 1, 0) gives a target of (0,
        /// -1, 0), which is a -90° turn about Z.
        /// </summary>
        Bentley.Interop.MicroStationDGN.Matrix3d GetMatrix(LinearEntity2dInPlan road, double dis)
        {
            Bentley.Interop.MicroStationDGN.Matrix3d matrix = GeneralUtil.ComApp.Matrix3dZero();
            // Without an alignment or base geometry, the zero matrix is returned instead of an
            // identity matrix.
            if (road == null || road.BaseGeometry == null) return matrix;
            DVector3d dVector = road.BaseGeometry.GetPointAtDistanceOffset(dis, 0).NormalVector;
            Bentley.Interop.MicroStationDGN.Point3d from = GeneralUtil.ComApp.Point3dFromXYZ(1, 0, 0);
            Bentley.Interop.MicroStationDGN.Point3d to = GeneralUtil.ComApp.Point3dFromXYZ(dVector.X, dVector.Y, dVector.Z);
            to.X *= -1;
            to.Y *= -1;
            to.Z *= -1;
            matrix = GeneralUtil.ComApp.Matrix3dFromRotationBetweenVectors(ref from, ref to);
            return matrix;
        }

        /// <summary>
        /// 放置当前工点的站场信号设备（signal_station_equipment）：单元取自族库，按线路里程与偏移移到取点处，按切线方向旋转，
        /// 加入模型并标记编号、单元名与角度。线路、线形或单元缺失的记录跳过。
        /// </summary>
        private void PersistForState()
        {
            try
            {
                NavRailPointObject railPoint = ProjectManager.Instance.ActiveRailPoint;
                if (railPoint == null) return;
                DB.rail_point point = new DB.rail_point();
                point.GetModel(railPoint.milavanCode);
                // A null main_route_codes becomes a list holding one empty string. "R1,R2" gives
                // [R1, R2]. GetMovePoint uses index 0 for negative offsets and index 1 for the
                // others.
                List<string> mainRouteCodes = (point.main_route_codes ?? "").Split(',').ToList();
                System.Data.DataRowCollection rows = DB.DbHelperSQLite.Query("select * from signal_station_equipment where rail_point_code = @p0", railPoint.milavanCode).Tables[0].Rows;
                KSJProgressBar.StartProgressBar("正在放置站场信号设备……", 0, rows.Count);
                for (int i = 0; i < rows.Count; i++)
                {
                    string routeCode = rows[i]["route_code"].ToString();
                    string routeName = GetRoute(routeCode, false);
                    // When the route is unknown, road is null and the row is skipped. Its cell is
                    // still created from the library but is never added to the model.
                    LinearEntity2dInPlan road = routeName == null ? null : LinearEntityTools.GetLinearEntityFromName(routeName, Model) as LinearEntity2dInPlan;
                    string fpath = EBDSystem.Instance.DgnlibTempaltePath + "\\" + rows[i]["equipment_model"];
                    string fname = System.IO.Path.GetFileName(fpath);
                    fpath = System.IO.Path.GetDirectoryName(fpath);
                    KSJCell.AttachLibrary(fpath);
                    var cell = KSJCell.CreateCellFromLib(fname, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, fpath);
                    if (road != null && cell != null)
                    {
                        double dAngle = 0;
                        DPoint3d pt = GetMovePoint(road, System.Convert.ToDouble(rows[i]["offset_distance"]), rows[i]["equipment_station"].ToString(), mainRouteCodes, routeCode, ref dAngle);
                        MSUtil.Move(cell, pt);
                        MSUtil.Rotate(cell, MSUtil.Direction.Z, pt, dAngle);
                        cell.AddToModel();
                        new ItemType.XHcellItemType(cell)
                        {
                            Code = rows[i]["equipment_no"].ToString(),
                            Name = fname,
                            Angle = dAngle.ToString()
                        }.Attach();
                    }
                    // Progress advances for every row, including skipped ones, so the final count
                    // equals rows.Count.
                    KSJProgressBar.UpdateProgressBar(i + 1, fname);
                }
                KSJProgressBar.EndProgressBar();
                KSJKeyIn.KeyIn("EBDCmd FitAllView");
            }
            catch (System.Exception ex)
            {
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建站场信号设备模型失败", ex.Message, true);
            }
        }

        /// <summary>
        /// 获取要放置实体的点
        /// </summary>
        private DPoint3d GetMovePoint(LinearEntity2dInPlan linearEntity2DInPlan, double cx, string station, List<string> mainRouteCodes, string routeCode, ref double dAngle, double distance = 0)
        {
            DPoint3d result = DPoint3d.Zero;
            // A route counts as a main route only if its code appears exactly in the main route
            // list.
            string mainRouteCode = mainRouteCodes.Find(x => x == routeCode);
            // This distance is measured on the equipment's own route. It is kept when the route is
            // a main route or when the main-line lookup fails.
            double dst = StationEquationTools.GetDistanceFromStationString(linearEntity2DInPlan, station);
            var line = linearEntity2DInPlan;
            if (string.IsNullOrEmpty(mainRouteCode))
            {
                // Negative offsets use mainRouteCodes[0] and all other offsets use
                // mainRouteCodes[1]. If the list holds only one code, reading index 1 throws, and
                // the caller's catch stops the run.
                if (cx < 0)
                {
                    LinearEntity2dInPlan lLine = LinearEntityTools.GetLinearEntityFromName(GetRoute(mainRouteCodes[0], false), base.Model) as LinearEntity2dInPlan;
                    // The station is converted on the main line only when the line lookup
                    // succeeded; otherwise the route's own line and distance are kept.
                    if (lLine != null)
                    {
                        dst = StationEquationTools.GetDistanceFromStationString(lLine, station);
                        DPoint3d refP = AlignmentUtil.GetPointAtThreeDSpace(lLine, dst, 0);
                        // The main-line point at the station is projected onto the route's
                        // perpendicular, which gives the main line's offset from the route. For
                        // example, cx = -5 and a projected offset of -3 give cx = -2, which is the
                        // offset now measured from the main line.
                        LinearPoint pcpOnl = linearEntity2DInPlan.PlanGeometry.ProjectPointOnPerpendicular(refP);
                        cx -= pcpOnl.Offset;
                        line = lLine;
                    }
                }
                else
                {
                    // Mirrors the negative-offset branch, but for zero or positive offsets it uses
                    // the second main route code.
                    LinearEntity2dInPlan rLine = LinearEntityTools.GetLinearEntityFromName(GetRoute(mainRouteCodes[1], false), base.Model) as LinearEntity2dInPlan;
                    if (rLine != null)
                    {
                        dst = StationEquationTools.GetDistanceFromStationString(rLine, station);
                        DPoint3d refP = AlignmentUtil.GetPointAtThreeDSpace(rLine, dst, 0);
                        LinearPoint pcpOnR = linearEntity2DInPlan.PlanGeometry.ProjectPointOnPerpendicular(refP);
                        cx -= pcpOnR.Offset;
                        line = rLine;
                    }

                }
            }

            // distance shifts the point along the chosen line. Its default of 0 leaves the point
            // unchanged.
            dst += distance;
            double angleRad = 0;
            // The returned angle is the tangent direction of the linear point at the same distance
            // and offset that are used to compute the position.
            LinearPoint lp = AlignmentUtil.GetLinearPointAtThreeDSpace(line, dst, cx, ref angleRad);
            dAngle = lp.TangentDirection;
            result = AlignmentUtil.GetPointAtThreeDSpace(line, dst, cx);
            return result;
        }
    }

}
