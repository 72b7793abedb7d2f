/*
 * Places signal-site models along rail alignments. Installing the command runs `SetPrerequisites`,
 * then `PersistForState`, then `Exit`, so all work happens in one pass with no interactive states.
 * `PersistForState` reads placement records for the active rail point and resolves each record's
 * route to a plan alignment through `GetRoute`. It builds the record's component cells from dgnlib
 * libraries and can add a fenced yard from `PlaceSite`. The group is then moved and rotated onto
 * the station and offset, added to the active model, and its item-type data is rewritten. The
 * other helpers delete cells, attach design files to the `Default` and `Default-3D` models, build
 * a normal-based rotation matrix and copy EC property values into item types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bentley.CifNET.GeometryModel;
using Bentley.DgnPlatformNET;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.ItemType;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;
using KSJ.SDK.CivilCorridor;
using KSJ.SDK.Command.KSJCommand;
using KSJ.SDK.MstnNet;
using Element = Bentley.DgnPlatformNET.Elements.Element;
using LevelUtil = milavan.BIMDesign.Core.LevelUtil;
using ModelIndex = Bentley.DgnPlatformNET.ModelIndex;

namespace milavan.BIMDesign.XH
{
    /// <summary>
    /// Command class. The state hooks are empty because `OnInstall` does all the placement and then
    /// exits at once.
    /// </summary>
    internal class ImprtcellModelCommand : KSJGeometryCommand
    {
        /// <summary>
        /// `KeyIn` and the static `KeyInCommand` both return this string, so outside code can start
        /// the command with the same text the command registers.
        /// </summary>
        private const string COMMAND_STRING = "EBDPSCmd ImportcellModel";

        public ImprtcellModelCommand()
            : base("ImprtcellModelCommand")
        {
        }

        #region ICvilCommand 成员

        protected override void OnBeforeRestartCommand()
        {
        }

        protected override string KeyIn
        {
            get { return COMMAND_STRING; }
        }

        public static string KeyInCommand
        {
            get { return COMMAND_STRING; }
        }

        protected override void OnExit()
        {
        }

        /// <summary>
        /// Install parameters are never used; the method returns in every case.
        /// </summary>
        protected override void ProcessInstallParams(string unparsedParams)
        {
            if (string.IsNullOrEmpty(unparsedParams))
            {
                return;
            }
        }

        #endregion

        /// <summary>
        /// 获取路线
        /// </summary>
        /// <param name="route_code"></param>
        private route GetRoute(string route_code)
        {
            // Returns null for an unknown route code, so `PersistForState` skips that record.
            // Otherwise `GetModel` loads the route's fields into the same instance.
            var r = new route();
            if (!r.Exists(route_code)) return null;
            r.GetModel(route_code);
            return r;
        }

        protected override void MoveToNextState()
        {
        }

        protected override bool OnInstall()
        {
            // Returns true even if placement fails, because `PersistForState` catches its own
            // exceptions and reports them.
            SetPrerequisites(true);
            PersistForState();
            Exit();
            return true;
        }

        /// <summary>
        /// Returns the zero matrix, not an exception, when the road or its base geometry is
        /// missing. Otherwise it takes the normal at distance `dis`, reverses it and builds the
        /// rotation that carries the X axis onto it. Example: normal (0,1,0) becomes (0,-1,0),
        /// giving a rotation that maps X to -Y.
        /// </summary>
        private Matrix3d GetMatrix(LinearEntity2dInPlan road, double dis)
        {
            var matrix3D = GeneralUtil.ComApp.Matrix3dZero();
            if (road == null || road.BaseGeometry == null)
            {
                return matrix3D;
            }

            var directionV3d = road.BaseGeometry.GetPointAtDistanceOffset(dis).NormalVector;
            var startPoint3d = GeneralUtil.ComApp.Point3dFromXYZ(1, 0, 0);
            var endPoint3d = GeneralUtil.ComApp.Point3dFromXYZ(directionV3d.X, directionV3d.Y, directionV3d.Z);
            // Negating all three components reverses the normal, so X is rotated onto the opposite
            // side of the alignment.
            endPoint3d.X *= -1;
            endPoint3d.Y *= -1;
            endPoint3d.Z *= -1;
            matrix3D = GeneralUtil.ComApp.Matrix3dFromRotationBetweenVectors(ref startPoint3d, ref endPoint3d);
            return matrix3D;
        }

        /// <summary>
        /// 清除
        /// </summary>
        public void ClearCells()
        {
            // `ToList` copies the elements before any deletion, so deleting does not disturb the
            // loop. Every normal or shared cell header in the active model is removed, not only
            // cells this command placed.
            var list = Session.Instance.GetActiveDgnModel().GetGraphicElements().ToList();
            if (list == null) return;
            for (var i = 0; i < list.Count; i++)
            {
                var e = list[i];
                if (e.ElementType == MSElementType.CellHeader ||
                    e.ElementType == MSElementType.SharedCell)
                {
                    e.DeleteFromModel();
                }
            }
        }

        //触发关联文件生成方法,attach：1关联，2嵌套
        public static bool CreateAttach(string attachFilePath, int attach, int NestDepth = 0)
        {
            // Returns false only when the file does not exist; after that it returns true even if
            // every attachment throws.
            if (!System.IO.File.Exists(attachFilePath)) return false;
            DgnAttachment attachment = null;
            var attachFileDir = System.IO.Path.GetDirectoryName(attachFilePath);
            var models = new List<DgnModel>();
            foreach (ModelIndex item in GeneralUtil.ActiveFile.GetModelIndexCollection())
            {
                StatusInt status;
                // All root models are loaded first, and those that return null are left out of the
                // list.
                var model = GeneralUtil.ActiveFile.LoadRootModelById(out status, item.Id);
                if (model != null)
                {
                    models.Add(model);
                }
            }
            foreach (var model in models)
            {
                try
                {
                    // The `Default` model gets the file's `Default-3D` model attached whatever the
                    // value of `attach`.
                    if (model.ModelName == "Default")
                    {
                        var docMoniker = DgnDocumentMoniker.CreatePortableMoniker(null, attachFilePath, GeneralUtil.ActiveFile.GetFileName(), null, attachFileDir);
                        attachment = model.CreateDgnAttachment(docMoniker, "Default-3D");
                        if (attachment != null)
                        {
                            // The attachment is locate-locked and then written, so it is stored in
                            // the model.
                            attachment.SetLocateLock(true);
                            attachment.WriteToModel(true);
                        }
                    }
                    // In `Default-3D`, `attach` 1 references the file's `Default-3D` model and 2
                    // references its `Default` model; any other value adds nothing here.
                    if (model.ModelName == "Default-3D")
                    {
                        if (attach == 1)//1关联
                        {
                            var docMoniker = DgnDocumentMoniker.CreatePortableMoniker(null, attachFilePath, GeneralUtil.ActiveFile.GetFileName(), null, attachFileDir);
                            attachment = model.CreateDgnAttachment(docMoniker, "Default-3D");
                            if (attachment != null)
                            {
                                attachment.SetLocateLock(true);
                                attachment.WriteToModel(true);
                            }
                        }
                        else if (attach == 2)//2嵌套
                        {
                            var docMoniker = DgnDocumentMoniker.CreatePortableMoniker(null, attachFilePath, GeneralUtil.ActiveFile.GetFileName(), null, attachFileDir);
                            attachment = model.CreateDgnAttachment(docMoniker, "Default");
                            if (attachment != null)
                            {
                                attachment.SetLocateLock(true);
                                attachment.WriteToModel(true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure is shown per model, and the loop goes on to the remaining models.
                    MessageBox.Show(ex.Message);
                }
            }
            return true;
        }


        private bool SetItemTypeToElement(Element element, string code, string name)
        {

            // An element without EC instances gets no item type, and the method returns false.
            var lstInstance = element.GetECInstanceFromElement();

            if (lstInstance.Count == 0)
            {
                return false;
            }
            var item = new XHcellItemType(element);
            item.Code = code;
            item.Name = name;
            // For classes with no base classes and no display label, each non-null property value
            // overwrites `Name`, so the last one wins. Example: values "A" then "B" leave `Name`
            // as "B".
            foreach (var ins in lstInstance)
            {
                if (!ins.ClassDefinition.HasBaseClasses && !ins.ClassDefinition.IsDisplayLabelDefined)
                {
                    foreach (IECProperty propty in ins.ClassDefinition.Properties(true))
                    {
                        IECPropertyValue value = ins.FindPropertyValue(propty.Name);
                        if (value != null)
                            item.Name = value.NativeValue.ToString();
                    }
                }
            }
            // Attaches only after all instances are scanned, so the final `Code` and `Name` are
            // what get written.
            item.Attach();
            return true;
        }




        private void PersistForState()
        {
            try
            {
                var alignRailPointObject = ProjectManager.Instance.ActiveRailPoint;
                // Returns silently when there is no active rail point, or when its navigation
                // object is missing or has no code.
                if (alignRailPointObject == null) return;
                var obj = alignRailPointObject.GetNavFileObjectFromActiveDgnFile(Core.EBDEnum.CivilTypes.XhSignalCloss);
                if (obj == null || string.IsNullOrEmpty(obj.milavanCode))
                    return;
                
                var newElements = new List<Element>();
                // Placement records are filtered by the active rail point code. The component sets
                // are read once with an empty filter and matched per record by cell code below.
                var placeList = new signal_cellModel().Getsignal_cellModels(ProjectManager.Instance.ActiveRailPointCode);
                var setList = signal_cell_set.GetList(new signal_cell_set().GetList(""));
                // The bar counts records. `pi` rises before any skip, so records skipped by
                // `continue` miss their update, but the next update still shows the correct count.
                KSJProgressBar.StartProgressBar("正在生成基站……", 0, placeList.Count);
                int pi = 0;
                foreach (var placeModel in placeList)
                {
                    pi++;
                    var route = GetRoute(placeModel.Route_code);
                    if (route == null)
                    {
                        continue;
                    }
                    LinearEntity2dInPlan geoAlign = null;
                    // The alignment is looked up by the route's name in this command's model. A
                    // non-plan entity casts to null and the record is skipped.
                    geoAlign = LinearEntityTools.GetLinearEntityFromName(route.route_name, Model) as LinearEntity2dInPlan;
                    if (geoAlign == null)
                    {
                        continue;
                    }
                    var tempElemList = new List<Element>();
                    //取出满足该类型的所有组件
                    var getSetList = setList.FindAll((x) => (x.cell_code == placeModel.Cell_code));
                    foreach (var set in getSetList)
                    {
                        var setX = set.x.Value;
                        var setY = set.y.Value;
                        // A component whose x or y equals 9999 is treated as having no position
                        // and is not built.
                        if (setX == 9999 || setY == 9999)
                        {
                            continue;   
                        }
                        if (!string.IsNullOrEmpty(set.set_base))
                        {
                            // `set_base` is relative to the template folder. The file name becomes
                            // the cell search name and its folder is attached as a library.
                            // Example: "sub\\X" gives search name "X" in folder template\\sub.
                            var path = EBDSystem.Instance.DgnlibTempaltePath + "\\" + set.set_base;
                            var searchString = System.IO.Path.GetFileName(path);
                            path = System.IO.Path.GetDirectoryName(path);
                            KSJCell.AttachLibrary(path);
                            var cell = KSJCell.CreateCellFromLib(searchString, DPoint3d.Zero, DMatrix3d.Identity,
                                new DPoint3d(1, 1, 1),
                                true, path);
                            if (cell != null)
                            {
                                var pos = new DPoint3d(setX, setY);
                                // The cell is rotated about the origin and then moved, so it turns
                                // in place before going to (x, y). The other order would swing it
                                // around the origin. A rotation of 90 degrees gives π/2 radians.
                                cell.Rotate(RotationAxis.Z, DPoint3d.Zero, set.rotation.Value / 180.0 * Math.PI);

                                cell.Move(pos);
                                tempElemList.Add(cell);
                            }
                        }
                        // A set can yield both a base cell and a model cell. Only the model cell
                        // gets an item type, with the set number as its name.
                        if (!string.IsNullOrEmpty(set.set_model))
                        {
                            var path = EBDSystem.Instance.DgnlibTempaltePath + "\\" + set.set_model;
                            var searchString = System.IO.Path.GetFileName(path);
                            path = System.IO.Path.GetDirectoryName(path);
                            KSJCell.AttachLibrary(path);
                            var cell = KSJCell.CreateCellFromLib(searchString, DPoint3d.Zero, DMatrix3d.Identity,
                                new DPoint3d(1, 1, 1),
                                true, path);
                            if (cell != null)
                            {
                                var pos = new DPoint3d(setX, setY);
                                cell.Rotate(RotationAxis.Z, DPoint3d.Zero, set.rotation.Value / 180.0 * Math.PI);

                                cell.Move(pos);
                                tempElemList.Add(cell);
                                new XHcellItemType(cell)
                                {
                                    Code = set.cell_code,
                                    Name = set.set_no
                                }.Attach();
                            }
                        }

                    }
                    // `Site_area` is read as "length/width"; for example "20/15" gives `dL` 20 and
                    // `dW` 15. The yard is built only when there are exactly two parts, and a part
                    // that fails to parse stays 0.
                    var siteAreaString = placeModel.Site_area.Split('/');
                    double dL = 0, dW = 0;
                    if (siteAreaString.Length == 2)
                    {
                        double.TryParse(siteAreaString[0], out dL);
                        double.TryParse(siteAreaString[1], out dW);
                        tempElemList.AddRange(PlaceSite(dL, dW, placeModel.Door_side, placeModel.Door_type));
                    }
                    //位置计算
                    if (tempElemList.Count > 0)
                    {
                        var offset = placeModel.Cell_offset_distance;
                        // Only a positive offset is widened by the yard width; for example offset
                        // 5 with `dW` 15 gives 20. Zero or negative offsets are kept as they are.
                        if (placeModel.Cell_offset_distance > 0)
                            offset += dW;
                        // The station string becomes a distance along the alignment, which gives
                        // both the tangent direction and the 3D point at that distance and offset.
                        var geoDist = StationEquationTools.GetDistanceFromStationString(geoAlign,
                            placeModel.Cell_station);
                        double overlength = 0;
                        var direction = AlignmentUtil
                            .GetLinearPointAtThreeDSpace(geoAlign, geoDist, offset, ref overlength).TangentDirection;
                        var originPoint = AlignmentUtil.GetPointAtThreeDSpace(geoAlign, geoDist, offset);
                        var alt = 0.0;
                        // An altitude of 9999 means the alignment elevation is used instead.
                        // Example: Z 100 plus relative altitude 2 gives 102.
                        if (placeModel.Altitude != 9999)
                        {
                            alt = placeModel.Altitude;
                        }
                        else
                        {
                            alt = originPoint.Z + placeModel.Relative_altitude;
                        }
                        foreach (var cell in tempElemList)
                        {
                            // `Move` translates, and every element was laid out around the local
                            // origin. The same shift therefore keeps the components in their
                            // relative positions before all turn together about the placed point.
                            cell.Move(new DPoint3d(originPoint.X, originPoint.Y, alt));
                            // The final angle is the tangent plus the route angle in radians; for
                            // example 0.5 rad plus 90° gives about 2.0708.
                            cell.Rotate(RotationAxis.Z, originPoint,
                                direction + placeModel.Angle_with_route * Math.PI / 180);
  

                            cell.AddToModel();
                            // After the element is added, its item type is detached. It is
                            // reattached with the same code and name plus the angle only when a
                            // code exists, so yard elements without one stay bare.
                            var detachElement = new XHcellItemType(cell);
                            if (detachElement != null)
                            {
                                detachElement.Detach();
                                if (!string.IsNullOrEmpty(detachElement.Code))
                                {
                                    new XHcellItemType(cell)
                                    {
                                        Code = detachElement.Code,
                                        Name = detachElement.Name,
                                        Angle = (direction + placeModel.Angle_with_route * Math.PI / 180).ToString()
                                    }.Attach();
                                }
                            }
                        }
                    }
                    KSJProgressBar.UpdateProgressBar(pi, placeModel.Cell_name);
                }
                KSJProgressBar.EndProgressBar();

                // The view is fitted once, after all records are placed.
                KSJKeyIn.KeyIn("EBDCmd FitAllView");

            }
            catch (Exception ex)
            {
                // The bar is closed on failure, and elements already added to the model stay
                // there.
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建信号所模型失败", ex.Message, true);
            }
        }

        /// <summary>
        /// Builds a yard in local coordinates with corners (0,0) and (dL,dW). It makes 3-unit-high
        /// swept walls 0.24 thick, a gate on one side, posts along the walls and a 4-unit-deep
        /// ground slab. When `nDoorSide` is 0, none of these are built and the result holds only
        /// the grouping of an empty post list.
        /// </summary>
        private List<Element> PlaceSite(double dL, double dW, int nDoorSide, string doorType, bool bTower = false)
        {
            double height = 3;
            var newElements = new List<Element>();
            var sideElements = new List<Element>();
            var points = new List<DPoint3d>();
            points.Add(new DPoint3d(0, 0));
            points.Add(new DPoint3d(0, dW));
            points.Add(new DPoint3d(dL, dW));
            points.Add(new DPoint3d(dL, 0));
            if (points.Count > 0)
            {
                // Repeating the first point closes the loop, so the four sides run x=0, y=dW, x=dL
                // and y=0 in that order.
                points.Add(points[0]);
            }
            if (nDoorSide != 0)//设置站门
            {
                var path = EBDSystem.Instance.DgnlibTempaltePath + "\\" + "滚龙刺丝.dgnlib";
                var searchString = "滚龙刺丝";
                KSJCell.AttachLibrary(path);
                var vertice = DPoint3d.Zero;
                // Each door value puts the gate 10 units from a corner: 1 on x=0, 2 on y=dW, 3 on
                // x=dL and 4 on y=0. If that side is shorter than 10 the point lies on no side,
                // and every side gets a plain wall. Any other nonzero value leaves the point at
                // (0,0), which lies on the first and last sides.
                if (nDoorSide == 1)//在底边
                {
                    vertice = new DPoint3d(0, 10);
                }
                else if (nDoorSide == 2)//在右边
                {
                    vertice = new DPoint3d(10, dW);
                }
                else if (nDoorSide == 3)//在顶边
                {
                    vertice = new DPoint3d(dL, 10);
                }
                else if (nDoorSide == 4)//在左边
                {
                    vertice = new DPoint3d(10, 0);
                }
                //um的设置为0.24
                var fence_L = 0.24;
                var doorLine = KSJApplication.CreateLineElement2(DPoint3d.Zero, new DPoint3d(0, 0, height));
                for (int i = 0; i < points.Count - 1; i++)
                {
                    var ptStart = points[i];
                    var ptEnd = points[i + 1];
                    // `vec` points from the side's end back toward its start, and `vec2` is
                    // perpendicular to it in XY. The wall thickness is laid along `vec2`.
                    var vec = ptStart - ptEnd;
                    vec.NormalizeInPlace();
                    var vec2 = vec.RotateXY(Angle.PI * 0.5);//获取垂直方向量
                    //获取点到线的距离
                    if (Math.Abs(ptStart.DistanceXY(vertice) + ptEnd.DistanceXY(vertice) - ptStart.DistanceXY(ptEnd)) < 0.001)
                    {
                        //生成围墙门

                        Element doorElement = null;
                        if (string.IsNullOrEmpty(doorType))
                        {
                            // The default gate is a footprint 3 long (1.5 each way) and `fence_L`
                            // + 0.2 wide, here 0.44, swept up the 3-unit line. The order pt1, pt2,
                            // pt4, pt3 keeps the outline from crossing itself.
                            var pt1 = DPoint3d.Add(vertice, vec, 1.5, vec2, fence_L * 0.5 + 0.1);
                            var pt2 = DPoint3d.Add(vertice, vec, 1.5, vec2, -fence_L * 0.5 - 0.1);
                            var pt3 = DPoint3d.Add(vertice, -vec, 1.5, vec2, fence_L * 0.5 + 0.1);
                            var pt4 = DPoint3d.Add(vertice, -vec, 1.5, vec2, -fence_L * 0.5 - 0.1);
                            doorElement =
                               KSJApplication.SweepProfileAlongPath3(
                                   KSJApplication.CreateShapeElement1(new List<DPoint3d>() { pt1, pt2, pt4, pt3, pt1 }), doorLine);
                            if (doorElement != null)
                            {
                                newElements.Add(doorElement);
                            }
                        }
                        else
                        {
                            // A named door type is a library-relative path like `set_base`. The
                            // cell is turned from X onto the side direction and then moved to the
                            // gate point.
                            var doorPath = EBDSystem.Instance.DgnlibTempaltePath + "\\" + doorType;
                            var doorSearchString = System.IO.Path.GetFileName(doorPath);
                            doorPath = System.IO.Path.GetDirectoryName(doorPath);
                            KSJCell.AttachLibrary(doorPath);
                            doorElement = KSJCell.CreateCellFromLib(doorSearchString, DPoint3d.Zero, DMatrix3d.Identity,
                                new DPoint3d(1, 1, 1),
                                true, doorPath);
                            if (doorElement != null)
                            {
                                //计算旋转
                                var angle = DVector3d.AngleXYBetween(DVector3d.UnitX, vec).Radians;
                                doorElement.Rotate(RotationAxis.Z, DPoint3d.Zero, angle);
                                doorElement.Move(vertice);
                                newElements.Add(doorElement);
                            }
                        }
                        // The side is split at 1.5 units on each side of the gate point, leaving a
                        // 3-unit opening. Pairs (start, pStart) and (pEnd, end) become the two
                        // wall pieces.
                        var pStart = DPoint3d.Add(vertice, vec, 1.5);
                        var pEnd = DPoint3d.Add(vertice, vec, -1.5);
                        var pSide = new List<DPoint3d>() { ptStart, pStart, pEnd, ptEnd };
                        var sEles = new List<Element>();
                        for (int pi = 0; pi < pSide.Count - 1; pi += 2)
                        {
                            Element newElement = null;
                            var pi1 = pSide[pi];
                            var pi2 = pSide[pi + 1];
                            if (pi == 0)
                            {
                                // The first piece reaches half a thickness beyond the side's
                                // start. This lets walls overlap at the corner and fill it.
                                var p1 = DPoint3d.Add(pi1, vec, fence_L * 0.5, vec2, fence_L * 0.5);
                                var p2 = DPoint3d.Add(pi1, vec, fence_L * 0.5, vec2, -fence_L * 0.5);
                                var p3 = DPoint3d.Add(pi2, vec2, -fence_L * 0.5);
                                var p4 = DPoint3d.Add(pi2, vec2, fence_L * 0.5);
                                newElement = KSJApplication.SweepProfileAlongPath3(
                                    KSJApplication.CreateShapeElement1(new List<DPoint3d>() { p1, p2, p3, p4, p1 }), doorLine);
                            }
                            else if (pi == pSide.Count - 2)
                            {
                                // The last piece reaches half a thickness beyond the side's end,
                                // for the same corner overlap.
                                var p1 = DPoint3d.Add(pi1, vec2, fence_L * 0.5);
                                var p2 = DPoint3d.Add(pi1, vec2, -fence_L * 0.5);
                                var p3 = DPoint3d.Add(pi2, -vec, fence_L * 0.5, vec2, -fence_L * 0.5);
                                var p4 = DPoint3d.Add(pi2, -vec, fence_L * 0.5, vec2, fence_L * 0.5);
                                newElement = KSJApplication.SweepProfileAlongPath3(
                                    KSJApplication.CreateShapeElement1(new List<DPoint3d>() { p1, p2, p3, p4, p1 }), doorLine);
                            }
                            else
                            {
                                var p1 = DPoint3d.Add(pi1, vec2, fence_L * 0.5);
                                var p2 = DPoint3d.Add(pi1, vec2, -fence_L * 0.5);
                                var p3 = DPoint3d.Add(pi2, vec2, -fence_L * 0.5);
                                var p4 = DPoint3d.Add(pi2, vec2, fence_L * 0.5);
                                newElement = KSJApplication.SweepProfileAlongPath3(
                                   KSJApplication.CreateShapeElement1(new List<DPoint3d>() { p1, p2, p3, p4, p1 }), doorLine);
                            }
                            if (newElement != null)
                            {
                                sEles.Add(newElement);
                                //边上放桩
                                var angle = vec.AngleToXY(DVector3d.UnitX).Radians;
                                var dis = pi1.Distance(pi2);
                                // Posts start 0.199 from the piece start and repeat every 0.199
                                // while inside the length. Example: length 1.0 gives posts at
                                // 0.199, 0.398, 0.597, 0.796 and 0.995. They are raised to the
                                // wall height and collected for one group.
                                for (double d = 0.199; d < dis; d += 0.199)
                                {
                                    var newCell = KSJCell.CreateCellFromLib(searchString, DPoint3d.Zero, DMatrix3d.Identity,
                                        new DPoint3d(1, 1, 1),
                                        true, path);
                                    if (newCell != null)
                                    {
                                        newCell.Rotate(RotationAxis.Z, DPoint3d.Zero, angle);
                                        var pos = DPoint3d.Add(pi1, vec, -d, DVector3d.UnitZ, height);
                                        newCell.Move(pos);
                                        sideElements.Add(newCell);
                                    }
                                }
                            }
                        }

                        //创建组合体
                        var newSideElement = KSJCell.CreateCellElement1("wq", sEles, DPoint3d.Zero, false);
                        if (newSideElement != null)
                        {
                            var wallLevel = LevelUtil.FindLevelByName("变电所围墙");
                            if (wallLevel != null)
                            {
                                KSJElementUtil.SetLevelToElement(wallLevel, newSideElement);
                            }
                            newElements.Add(newSideElement);

                        }

                    }
                    else//不在路线上设置围墙
                    {

                        // A side without the gate is one wall piece extended half a thickness at
                        // both ends, so it overlaps its neighbours at the corners.
                        var p1 = DPoint3d.Add(ptStart, vec, fence_L * 0.5, vec2, fence_L * 0.5);
                        var p2 = DPoint3d.Add(ptStart, vec, fence_L * 0.5, vec2, -fence_L * 0.5);
                        var p3 = DPoint3d.Add(ptEnd, -vec, fence_L * 0.5, vec2, -fence_L * 0.5);
                        var p4 = DPoint3d.Add(ptEnd, -vec, fence_L * 0.5, vec2, fence_L * 0.5);
                        var sEle = KSJApplication.SweepProfileAlongPath3(
                                    KSJApplication.CreateShapeElement1(new List<DPoint3d>() { p1, p2, p3, p4, p1 }), doorLine);
                        if (sEle != null)
                        {
                            var wallLevel = LevelUtil.FindLevelByName("变电所围墙");
                            if (wallLevel != null)
                            {
                                KSJElementUtil.SetLevelToElement(wallLevel, sEle);
                            }
                            //边上放桩
                            var angle = vec.AngleToXY(DVector3d.UnitX).Radians;
                            var dis = ptStart.Distance(ptEnd);
                            for (double d = 0.199; d < dis; d += 0.199)
                            {
                                var newCell = KSJCell.CreateCellFromLib(searchString, DPoint3d.Zero, DMatrix3d.Identity,
                                    new DPoint3d(1, 1, 1),
                                    true, path);
                                if (newCell != null)
                                {
                                    newCell.Rotate(RotationAxis.Z, DPoint3d.Zero, angle);
                                    var pos = DPoint3d.Add(ptStart, vec, -d, DVector3d.UnitZ, height);
                                    newCell.Move(pos);
                                    sideElements.Add(newCell);
                                }
                            }
                            newElements.Add(sEle);
                        }

                    }
                }


                if (points.Count > 3)
                {
                    //生产场地
                    var area_L = Math.Sqrt(5 * 5 + fence_L * 0.5 * fence_L * 0.5);
                    var d1 = points[0] - points[2];
                    var d2 = points[1] - points[3];
                    d1.NormalizeInPlace();
                    d2.NormalizeInPlace();
                    var p1 = DPoint3d.Add(points[0], d1, area_L);
                    var p2 = DPoint3d.Add(points[1], d2, area_L);
                    var p3 = DPoint3d.Add(points[2], -d1, area_L);
                    var p4 = DPoint3d.Add(points[3], -d2, area_L);
                    var shape = KSJApplication.CreateShapeElement1(new List<DPoint3d>() { p1, p2, p3, p4, p1 });
                    // The slab outline is swept 4 units downward, so it sits below the yard base.
                    var line = KSJApplication.CreateLineElement2(DPoint3d.Zero, new DPoint3d(0, 0, -4));
                    var sweepEle = KSJApplication.SweepProfileAlongPath3(shape, line);
                    if (sweepEle != null)
                    {
                        var siteLevel = LevelUtil.FindLevelByName("变电所场地");
                        if (siteLevel != null)
                        {
                            KSJElementUtil.SetLevelToElement(siteLevel, sweepEle);
                        }

                        newElements.Add(sweepEle);
                    }
                }

            }
            // All posts become one group cell. It is added even when no posts were made.
            newElements.Add(KSJCell.CreateCellElement1("glcs", sideElements, DPoint3d.Zero, false));


            // Shifts everything so the yard centre sits at the origin; for example a 20×15 yard
            // moves by (-10, -7.5). `PersistForState` uses the default false, keeping the corner
            // at the origin.
            if (bTower)
            {
                var ptt = new DPoint3d(dL * 0.5, dW * 0.5, 0);

                foreach (Element ele in newElements)
                {
                    ele.Move(DPoint3d.Zero - ptt);
                }

            }


            return newElements;


        }
    }
}
