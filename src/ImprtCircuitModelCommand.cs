/*
 * Places signal circuit cells for the active rail point as a one-shot command. OnInstall sets
 * prerequisites, runs PersistForState and exits at once, so the command has no interactive states.
 * PersistForState reads the signal_circuit rows for the rail point and loads each row's cell from
 * a library under the template path. It then places the cell with GetMovePoint, which turns a
 * station string and an offset into a point and a tangent angle on an alignment, switching to a
 * main route when the row's route is not one of the rail point's main routes. Helpers attach a DGN
 * file to the Default and Default-3D models and delete cell elements from the active model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.GeometryNET;
using Bentley.CifNET.GeometryModel;
using milavan.BIMDesign.UI;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.DB;
using Bentley.CifNET.LinearGeometry;
using KSJ.SDK.MstnNet;
using milavan.BIMDesign.ItemType;
using KSJ.SDK.Command.KSJCommand;
using KSJ.SDK.CivilCorridor;
using Element = Bentley.DgnPlatformNET.Elements.Element;

namespace milavan.BIMDesign.XH
{
    /// <summary>
    /// 导入电路模型
    /// </summary>
    partial class ImprtCircuitModelCommand : KSJGeometryCommand
    {
        /// <summary>
        /// Key-in text returned by both KeyIn and KeyInCommand, so command registration and
        /// external callers use the same string.
        /// </summary>
        private const string COMMAND_STRING = ("EBDPSCmd ImportCircuitModel");


        /// <summary>
        /// 构造函数
        /// </summary>
        public ImprtCircuitModelCommand() : base("ImprtCircuitModelCommand")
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
            // Any parameter text is accepted and ignored.
            if (string.IsNullOrEmpty(unparsedParams)) return;

        }

        /// <summary>
        /// Returns the route loaded by code, or null when no route has that code; Exists is checked
        /// first so GetModel only runs for a known code.
        /// </summary>
        private route GetRoute(string route_code)
        {
            route dbModel = new route();
            if (!dbModel.Exists(route_code))
                return null;

            dbModel.GetModel(route_code);
            return dbModel;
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
            // Placement runs entirely inside install and the command exits right after, so it
            // never waits for data points.
            SetPrerequisites(true);

            PersistForState();
            Exit();
            return true;
        }

        /// <summary>
        /// Builds a rotation that takes the X axis onto the reversed normal of the alignment at
        /// distance dis with offset 0; a null road or base geometry returns the zero matrix from
        /// Matrix3dZero.
        /// </summary>
        private Matrix3d GetMatrix(LinearEntity2dInPlan road, double dis)
        {
            Matrix3d ret = GeneralUtil.ComApp.Matrix3dZero();
            if (road == null || road.BaseGeometry == null)
            {
                return ret;
            }

            DVector3d pt = road.BaseGeometry.GetPointAtDistanceOffset(dis, 0).NormalVector;
            Point3d point1 = GeneralUtil.ComApp.Point3dFromXYZ(1, 0, 0);
            Point3d point2 = GeneralUtil.ComApp.Point3dFromXYZ(pt.X, pt.Y, pt.Z);
            // The normal is negated so the target vector points the other way, e.g. a normal of
            // (0,1,0) becomes (0,-1,0).
            point2.X *= -1;
            point2.Y *= -1;
            point2.Z *= -1;
            ret = GeneralUtil.ComApp.Matrix3dFromRotationBetweenVectors(ref point1, ref point2);

            return ret;
        }

        /// <summary>
        /// 放置当前工点的信号电路（signal_circuit）：单元取自族库，按线路里程与偏移移到取点处，按切线方向旋转，
        /// 加入模型并标记编号、单元名与角度。线路、线形或单元缺失的记录跳过。
        /// </summary>
        private void PersistForState()
        {
            try
            {
                NavRailPointObject railPoint = ProjectManager.Instance.ActiveRailPoint;
                if (railPoint == null) return;
                rail_point point = new rail_point();
                point.GetModel(railPoint.milavanCode);
                // main_route_codes is a comma-separated list; a null value becomes an empty
                // string, so Split yields one empty entry instead of throwing. GetMovePoint reads
                // entries 0 and 1 of this list when a row's route is not a main route.
                List<string> mainRouteCodes = (point.main_route_codes ?? "").Split(',').ToList();
                // Parameterised query on the rail point code; each returned row is one placement
                // attempt.
                System.Data.DataRowCollection rows = DbHelperSQLite.Query("select * from signal_circuit where rail_point_code = @p0", railPoint.milavanCode).Tables[0].Rows;
                // The progress range runs from 0 to the row count; each row advances it by one at
                // the end of the loop, whether or not a cell was placed.
                KSJProgressBar.StartProgressBar("正在放置信号电路……", 0, rows.Count);
                for (int i = 0; i < rows.Count; i++)
                {
                    string routeCode = rows[i]["route_code"].ToString();
                    // A route code with no route record gives a null name, which leaves road null
                    // so the row is skipped.
                    string routeName = GetRoute(routeCode, false);
                    LinearEntity2dInPlan road = routeName == null ? null : LinearEntityTools.GetLinearEntityFromName(routeName, Model) as LinearEntity2dInPlan;
                    // circuit_model is a path relative to the template folder; it is split into
                    // the directory, attached as the cell library, and the file name, used as the
                    // cell name.
                    string fpath = EBDSystem.Instance.DgnlibTempaltePath + "\\" + rows[i]["circuit_model"];
                    string fname = Path.GetFileName(fpath);
                    fpath = Path.GetDirectoryName(fpath);
                    KSJCell.AttachLibrary(fpath);
                    // The cell is created at the origin with identity rotation and unit scale;
                    // position and angle are applied afterwards.
                    var cell = KSJCell.CreateCellFromLib(fname, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, fpath);
                    if (road != null && cell != null)
                    {
                        double dAngle = 0;
                        // dAngle comes back by reference as the tangent direction at the placement
                        // point.
                        DPoint3d pt = GetMovePoint(road, Convert.ToDouble(rows[i]["offset_distance"]), rows[i]["circuit_station"].ToString(), mainRouteCodes, routeCode, ref dAngle);
                        MSUtil.Move(cell, pt);
                        // The rotation pivots on the point the cell was just moved to, so the cell
                        // turns in place; doing the move first keeps the insertion point as the
                        // pivot.
                        MSUtil.Rotate(cell, MSUtil.Direction.Z, pt, dAngle);
                        cell.AddToModel();
                        // Tags the placed cell with the circuit number, the cell name and the same
                        // angle text used for its rotation.
                        new XHcellItemType(cell)
                        {
                            Code = rows[i]["circuit_no"].ToString(),
                            Name = fname,
                            Angle = dAngle.ToString()
                        }.Attach();
                    }
                    KSJProgressBar.UpdateProgressBar(i + 1, fname);
                }
                KSJProgressBar.EndProgressBar();
                // Fits the view once all rows are processed so the new cells are visible.
                KSJKeyIn.KeyIn("EBDCmd FitAllView");
            }
            catch (Exception ex)
            {
                // Closes the progress bar when a row throws; rows after the failing one are not
                // placed.
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建信号电路模型失败", ex.Message, true);
            }
        }

        /// <summary>
        /// Deletes each cell header and shared cell among the active model's graphic elements; the
        /// list is a snapshot taken before deleting, so removals do not disturb the loop.
        /// </summary>
        public void ClearCells()
        {
            List<Element> list = Session.Instance.GetActiveDgnModel().GetGraphicElements().ToList();
            if (list == null)
            {
                return;
            }
            for (int k = 0; k < list.Count; k++)
            {
                Element element = list[k];
                if (element.ElementType == MSElementType.CellHeader || element.ElementType == MSElementType.SharedCell)
                {
                    element.DeleteFromModel();
                }
            }
        }

        /// <summary>
        /// Returns the route name for a code, or null when no route has that code.
        /// </summary>
        private string GetRoute(string route_code, bool isDaoCha)
        {
            route route = new route();
            if (!route.Exists(route_code))
                return null;
            route.GetModel(route_code);
            return route.route_name;
        }

        /// <summary>
        /// Attaches the file at attachFilePath to models of the active file. The Default model gets
        /// a reference to the file's Default-3D model; Default-3D gets Default-3D when attach is 1
        /// and Default when attach is 2, and nothing for other values. Returns false only when the
        /// file does not exist; an error on one model is shown in a message box and the loop moves
        /// on.
        /// </summary>
        public static bool CreateAttach(string attachFilePath, int attach, int NestDepth = 0)
        {
            if (!File.Exists(attachFilePath))
                return false;

            DgnAttachment dgnAttachment = null;
            string dir = Path.GetDirectoryName(attachFilePath);

            List<DgnModel> models = new List<DgnModel>();
            ModelIndexCollection indexCol = GeneralUtil.ActiveFile.GetModelIndexCollection();
            // All root models are loaded into a list before attaching, and models that fail to
            // load are skipped.
            foreach (ModelIndex index in indexCol)
            {
                StatusInt status;
                DgnModel model = GeneralUtil.ActiveFile.LoadRootModelById(out status, index.Id);
                if (model == null) continue;
                models.Add(model);
            }

            foreach (DgnModel model in models)
            {
                try
                {
                    if (model.ModelName == "Default")
                    {
                        // The moniker is forced relative to the active file's location, so the
                        // reference still resolves if both files move together.
                        DgnDocumentMoniker docMoniker = DgnDocumentMoniker.CreatePortableMoniker(null, attachFilePath, GeneralUtil.ActiveFile.GetFileName(), null, dir, RelativePathPreference.ForceRelative);
                        // The attachment goes into the model being visited by the loop.
                        dgnAttachment = model.CreateDgnAttachment(docMoniker, "Default-3D");

                        if (dgnAttachment != null)
                        {
                            // The attachment is locate-locked and then written to the model so it
                            // persists in the file.
                            dgnAttachment.SetLocateLock(true);
                            dgnAttachment.WriteToModel(true);
                        }
                    }

                    if (model.ModelName == "Default-3D")
                    {
                        if (attach == 1)
                        {
                            DgnDocumentMoniker docMoniker = DgnDocumentMoniker.CreatePortableMoniker(null, attachFilePath, GeneralUtil.ActiveFile.GetFileName(), null, dir, RelativePathPreference.ForceRelative);
                            dgnAttachment = model.CreateDgnAttachment(docMoniker, "Default-3D");

                            if (dgnAttachment != null)
                            {
                                dgnAttachment.SetLocateLock(true);
                                dgnAttachment.WriteToModel(true);
                            }
                        }
                        else if (attach == 2)
                        {
                            DgnDocumentMoniker docMoniker = DgnDocumentMoniker.CreatePortableMoniker(null, attachFilePath, GeneralUtil.ActiveFile.GetFileName(), null, dir, RelativePathPreference.ForceRelative);
                            dgnAttachment = model.CreateDgnAttachment(docMoniker, "Default");

                            if (dgnAttachment != null)
                            {
                                dgnAttachment.SetLocateLock(true);
                                dgnAttachment.WriteToModel(true);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(e.Message);
                }
            }

            return true;
        }

        /// <summary>
        /// Converts a station string and lateral offset cx into a point and tangent angle. If
        /// routeCode is one of the main routes, the given alignment is used as is. Otherwise the
        /// point is measured on a main route, entry 0 for zero or negative cx and entry 1 for
        /// positive cx, and cx is reduced by that main route's offset from the given alignment.
        /// distance is added along the route before the point is evaluated.
        /// </summary>
        private DPoint3d GetMovePoint(LinearEntity2dInPlan linearEntity2DInPlan, double cx, string station, List<string> mainRouteCodes, string routeCode, ref double dAngle, double distance = 0.0)
        {
            string r_mainRouteCode = mainRouteCodes.Find(x => x == routeCode);

            // Distance along the given alignment for the station; it is replaced below when a main
            // route is used instead.
            double dist = StationEquationTools.GetDistanceFromStationString(linearEntity2DInPlan, station);
            LinearEntity2dInPlan r_linearEntity2DInPlan = linearEntity2DInPlan;

            if (string.IsNullOrEmpty(r_mainRouteCode))
            { 
                if(cx < 0)
                {
                    LinearEntity2dInPlan r_road = LinearEntityTools.GetLinearEntityFromName(GetRoute(mainRouteCodes[0],false), Model) as LinearEntity2dInPlan;
                    if (r_road != null)
                    {
                        dist = StationEquationTools.GetDistanceFromStationString(r_road, station);
                        DPoint3d dpt = AlignmentUtil.GetPointAtThreeDSpace(r_road, dist, 0);
                        LinearPoint lp = linearEntity2DInPlan.PlanGeometry.ProjectPointOnPerpendicular(dpt);
                        // Example: cx = -5 and the main route point projects at offset -2 from the
                        // row's alignment, so cx becomes -5 - (-2) = -3, now measured from the
                        // main route.
                        cx -= lp.Offset;
                        r_linearEntity2DInPlan = r_road;
                    }
                }
                else if (cx > 0)
                {
                    // Positive offsets use the second main route, so mainRouteCodes needs at least
                    // two entries on this path.
                    LinearEntity2dInPlan r_road = LinearEntityTools.GetLinearEntityFromName(GetRoute(mainRouteCodes[1], false), Model) as LinearEntity2dInPlan;
                    if (r_road != null)
                    {
                        dist = StationEquationTools.GetDistanceFromStationString(r_road, station);
                        DPoint3d dpt = AlignmentUtil.GetPointAtThreeDSpace(r_road, dist, 0);
                        LinearPoint lp = linearEntity2DInPlan.PlanGeometry.ProjectPointOnPerpendicular(dpt);
                        cx -= lp.Offset;
                        r_linearEntity2DInPlan = r_road;
                    }
                }
                else
                {
                    LinearEntity2dInPlan r_road = LinearEntityTools.GetLinearEntityFromName(GetRoute(mainRouteCodes[0], false), Model) as LinearEntity2dInPlan;
                    if (r_road != null)
                    {
                        dist = StationEquationTools.GetDistanceFromStationString(r_road, station);
                        DPoint3d dpt = AlignmentUtil.GetPointAtThreeDSpace(r_road, dist, 0);
                        LinearPoint lp = linearEntity2DInPlan.PlanGeometry.ProjectPointOnPerpendicular(dpt);
                        cx -= lp.Offset;
                        r_linearEntity2DInPlan = r_road;
                    }
                }
            }

            dist += distance;
            double _dAngle= 0.0;
            // Only the tangent direction is taken from the linear point; it is returned through
            // dAngle as the rotation angle.
            LinearPoint _pt = AlignmentUtil.GetLinearPointAtThreeDSpace(r_linearEntity2DInPlan, dist,cx, ref _dAngle);
            dAngle = _pt.TangentDirection;
            // The placement point is computed at the same distance and offset on whichever
            // alignment was chosen above.
            return AlignmentUtil.GetPointAtThreeDSpace(r_linearEntity2DInPlan, dist, cx);
        }

     
    }
}
