/*
 * Draws signal cables along railway corridors from database records for the active rail point. It
 * reads cable sections for the rail point and finds each cable's start and end boxes among the
 * XHcellItemType instances in the active model. It projects the box origins onto the plan
 * alignment named by the cable to get distances along it. Cables are grouped left then right. For
 * each cable, every corridor whose base horizontal has that alignment's name has its "signal_l" or
 * "signal_r" feature line cut between those distances. The cut line, joined to both box origins,
 * is added to the model tagged with the cable code. The whole import runs during install and the
 * command exits straight after.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.UI;
using KSJ.SDK.CivilCorridor;
using Bentley.DgnPlatformNET.Elements;
using Bentley.CifNET.GeometryModel;
using KSJ.SDK.MstnNet;
using KSJ.SDK.PlatformNET.ItemType;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.ItemType;
using Bentley.CifNET.LinearGeometry;
using Bentley.GeometryNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.MstnPlatformNET;

namespace milavan.BIMDesign.XH.Command
{
    public partial class ImportDianLan : KSJ.SDK.Command.KSJCommand.KSJGeometryCommand
    {
        /// <summary>
        /// Key-in string returned by both the instance KeyIn and the static KeyInCommand.
        /// </summary>
        private const string COMMAND_STRING = "EBDXHCmd ImportDianLan";
        /// <summary>
        /// List that GetRoute searches by route_code, which GetMainLine relies on.
        /// </summary>
        List<route> allRoute = new List<route>();
        public ImportDianLan()
            : base("ImportDianLan")
        {
        }

        protected override void OnBeforeRestartCommand()
        {
        }

        protected override string KeyIn
        {
            get
            {
                return ImportDianLan.COMMAND_STRING;
            }
        }

        /// <summary>
        /// Static KeyIn command string function.
        /// </summary>
        public static string KeyInCommand
        {
            get
            {
                return ImportDianLan.COMMAND_STRING;
            }
        }

        /// <summary>
        /// Exit function.
        /// </summary>
        protected override void OnExit()
        {
        }

        protected override void ProcessInstallParams(string unparsedParams)
        {
        }
        protected override void MoveToNextState()
        {

        }

        /// <summary>
        /// The import runs here inside install and the command exits at once, so it never waits for
        /// data points or moves through states.
        /// </summary>
        protected override bool OnInstall()
        {
            SetPrerequisites(ModelRequired: true);
            PersistForState();
            Exit();
            return true;
        }
        #region
        /// <summary>
        /// 从数据库读取电缆
        /// </summary>
        /// <param name="railcode"></param>
        /// <returns></returns>
        private List<signal_cable_section> GetCable(string railcode)
        {
            signal_cable_section csection = new signal_cable_section();
            // A null code becomes an empty string, and each single quote is doubled so it stays
            // inside the quoted literal; a code a'b becomes 'a''b'.
            string sqlWhere = string.Format("rail_point_code = '{0}' ", (railcode ?? string.Empty).Replace("'", "''"));

            // The instance query runs the filter, and the static GetList turns its result into
            // typed rows.
            return signal_cable_section.GetList(csection.GetList(sqlWhere));
        }

        /// <summary>
        /// 从数据库读取机械室
        /// </summary>
        /// <param name="railcode"></param>
        /// <returns></returns>
        private List<section_eqiupment> GetBoxDb(string railcode)
        {
            section_eqiupment cbox = new section_eqiupment();
            // Same null and quote handling as GetCable, applied to the equipment table.
            string sqlWhere = string.Format("rail_point_code = '{0}' ", (railcode ?? string.Empty).Replace("'", "''"));

            return section_eqiupment.GetList(cbox.GetList(sqlWhere));
        }

        /// <summary>
        /// 查找一个机械室数据
        /// </summary>
        /// <param name="boxs"></param>
        /// <param name="boxno"></param>
        /// <returns></returns>
        private section_eqiupment GetBoxDb(List<section_eqiupment> boxs, string boxno)
        {
            // Returns the first equipment row whose box_no equals boxno exactly, or null when none
            // matches.
            return boxs.Find(delegate (section_eqiupment obj)
            {
                if (obj.box_no == boxno)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
             );

        }

        /// <summary>
        /// 从电缆生成电缆信息
        /// </summary>
        /// <param name="da"></param>
        /// <returns></returns>
        private List<DianLan> GetDianL(List<signal_cable_section> da, List<XHcellItemType> models, List<section_eqiupment> boxs)
        {
            // A cable is dropped silently when its route_name does not resolve to a plan alignment
            // in Model, or when either box code has no matching XHcellItemType.
            List<DianLan> results = new List<DianLan>();
            foreach (signal_cable_section obj in da)
            {
                LinearEntity2dInPlan plan = LinearEntityTools.GetLinearEntityFromName(obj.route_name, Model) as LinearEntity2dInPlan;
                if (plan != null)
                {

                    XHcellItemType boxS = GetOneBox(models, obj.box_no_start);
                    XHcellItemType boxE = GetOneBox(models, obj.box_no_end);
                    if (boxS != null && boxE != null)
                    {
                        DPoint3d boxSp = GetOri(boxS.ItemTypeElement);
                        DPoint3d boxEp = GetOri(boxE.ItemTypeElement);
                        // DistanceAlong is measured at the foot of the perpendicular from the box
                        // origin. An origin whose foot lies 150 m from the alignment start gives
                        // 150. The start box may lie further along than the end box, and GetPart
                        // handles that order.
                        double boxSDis = plan.BaseGeometry.ProjectPointOnPerpendicular(boxSp).DistanceAlong;
                        double boxEDis = plan.BaseGeometry.ProjectPointOnPerpendicular(boxEp).DistanceAlong;
                        DianLan item = new DianLan();
                        item.DianLanCode = obj.cable_code;
                        // Only the value 1 marks a left cable; 0, 2 or any other value is treated
                        // as right.
                        if (obj.left_right == 1)
                        {
                            item.L = true;
                        }
                        else
                        {
                            item.L = false;
                        }
                        item.StartDis = boxSDis;
                        item.EndDis = boxEDis;
                        item.routeName = obj.route_name;
                        // The box origins become the first and last vertices of the placed line in
                        // GetPart.
                        item.orgS = boxSp;
                        item.orgE = boxEp;

                        results.Add(item);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// 获取所有的route
        /// </summary>
        /// <param name="railpoint"></param>
        private void GetAllRoute(string railpoint)
        {
            // Returns early when the rail point does not exist. Otherwise it selects routes by the
            // rail point's project_code and loads every route_code that Exists confirms.
            List<route> routes = new List<route>();
            routes.Clear();
            rail_point rp = new rail_point();
            rp.GetModel(railpoint);
            if (!rp.Exists(railpoint))
            {
                return;
            }
            route r = new route();
            // project_code gets the same null and quote handling as the cable filter.
            string sqlwhere = string.Format("project_code = '{0}' ", (rp.project_code ?? string.Empty).Replace("'", "''"));
            foreach (DataRow dr in r.GetList(sqlwhere).Tables[0].Rows)
            {
                route item = new route();
                if (item.Exists(dr["route_code"].ToString()))
                {
                    item.GetModel(dr["route_code"].ToString());
                    if (item != null)
                    {
                        routes.Add(item);
                    }
                }
            }

        }

        /// <summary>
        /// 按照routecode 查询route对象
        /// </summary>
        /// <param name="route_code"></param>
        /// <returns></returns>
        private route GetRoute(string route_code)
        {
            // First route in allRoute with an exactly equal route_code, or null.
            return allRoute.Find(delegate (route obj)
            {
                if (obj.route_code == route_code)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
             );
        }

        /// <summary>
        /// 按照route_code 查找线路
        /// </summary>
        /// <param name="routcode"></param>
        /// <returns></returns>
        private LinearEntity2dInPlan GetMainLine(string routcode)
        {
            // Null when the route is not found or its route_name does not resolve to a
            // LinearEntity2dInPlan.
            route r = GetRoute(routcode);
            if (r != null)
            {
                return LinearEntityTools.GetLinearEntityFromName(r.route_name, Model) as LinearEntity2dInPlan;
            }
            return null;
        }
        #endregion

        private void PersistForState()
        {
            try
            {
                // With no active rail point the command ends without a message or any change.
                NavRailPointObject active = ProjectManager.Instance.ActiveRailPoint;
                if (active == null)
                {
                    return;
                }
              
                // The bar runs from 0 to 1 and covers only the two database reads.
                KSJProgressBar.StartProgressBar("正在读取数据", 0, 1);
                List<signal_cable_section> data = GetCable(active.milavanCode);
                List<section_eqiupment> boxs = GetBoxDb(active.milavanCode);
                KSJProgressBar.UpdateProgressBar(1, "");
                KSJProgressBar.EndProgressBar();
                List<XHcellItemType> models = GetAllBoxs();
                List<DianLan> dianls = GetDianL(data, models, boxs);//获取会沿着路基走的电缆信息

                List<DianLan> leftCables = new List<DianLan>();
                List<DianLan> rightCables = new List<DianLan>();
                // One counter runs across both loops, so the bar keeps advancing through the right
                // cables after the left ones.
                int index = 0;
                // Left cables are placed before right ones, and each side keeps its database
                // order.
                foreach (DianLan item in dianls)
                {
                    if (item.L)
                    {
                        leftCables.Add(item);
                    }
                    else
                    {
                        rightCables.Add(item);
                    }
                }
                // The upper bound dianls.Count equals the two lists together.
                KSJProgressBar.StartProgressBar("正在创建道岔", 0, dianls.Count);
                foreach (DianLan item in leftCables)
                {
                    PlaceDianLan(item);
                    KSJProgressBar.UpdateProgressBar(index++, "");
                }
                foreach (DianLan item in rightCables)
                {
                    PlaceDianLan(item);
                    KSJProgressBar.UpdateProgressBar(index++, "");
                }
                KSJProgressBar.EndProgressBar();
                // Fits the view to the newly added lines.
                KSJKeyIn.KeyIn("EBDCmd FitAllView");
            }
            catch (Exception ex)
            {
                // The progress bar is closed first because the exception may have been thrown
                // while one was open.
                KSJProgressBar.EndProgressBar();
                Bentley.MstnPlatformNET.MessageCenter.Instance.ShowErrorMessage("创建路基失败", ex.Message, true);
            }
        }

        /// <summary>
        /// 获取所有走廊
        /// </summary>
        /// <returns></returns>
        private List<Corridor> GetAllCor()
        {
            List<Corridor> cors = new List<Corridor>();
            // Gathers corridors from every model AlignmentUtil returns for Model. The result is an
            // empty list when there are none.
            foreach (var item in AlignmentUtil.GetallModel(Model))
            {
                IEnumerable<Corridor> cord = item.CorridorSet.Corridors;
                cors.AddRange(cord);
            }
            return cors;
        }

        /// <summary>
        /// 电缆布置
        /// </summary>
        /// <param name="dianl"></param>
        private void PlaceDianLan(DianLan dianl)
        {
            // The alignment is resolved again by name, and the corridor list is rebuilt for each
            // cable.
            LinearEntity2dInPlan plan = LinearEntityTools.GetLinearEntityFromName(dianl.routeName, Model) as LinearEntity2dInPlan;
            if (plan == null)
            {
                return;
            }
            List<Corridor> corlist = GetAllCor();

            LinearEntity3d left = null;
            LinearEntity3d right = null;
            string leftName = "signal_l";
            string rightName = "signal_r";
            if (corlist != null)
            {
                try
                {
                    LinearEntity le = null;
                    // A corridor matches when its true base horizontal has the same name as the
                    // plan. Each matching corridor adds its own line for the cable.
                    foreach (Corridor item in corlist)//通过比较线路名字找到对应的走廊 获取走廊特征线
                    {
                        le = item.BaseRule.TrueBaseHorizontal;
                        if (plan.Name == le.Name)
                        {
                            left = CorridorUtil.GetFeatureLineFromName(item, leftName);
                            right = CorridorUtil.GetFeatureLineFromName(item, rightName);
                            // Both feature lines must exist before either side is drawn, even
                            // though a cable uses only one.
                            if (left != null && right != null)
                            {
                                if (left != null && dianl.L)
                                {
                                    Element part = GetPart(plan, dianl, left);
                                    if (part != null)
                                    {
                                        KSJElementUtil.SetLineWeightColorStyle(part, 2, 3, -1);
                                        if (part != null)
                                        {
                                            // The item type is attached before the element is
                                            // added, giving the line the same item type that
                                            // GetAllBoxs collects, with the cable code as Code.
                                            new XHcellItemType(part) { Code = dianl.DianLanCode }.Attach();
                                            part.AddToModel();
                                        }
                                    }
                                }
                                if (right != null && !dianl.L)
                                {
                                    Element part = GetPart(plan, dianl, right);
                                    if (part != null)
                                    {
                                        KSJElementUtil.SetLineWeightColorStyle(part, 2, 3, -1);
                                        if (part != null)
                                        {
                                            new XHcellItemType(part) { Code = dianl.DianLanCode }.Attach();
                                            part.AddToModel();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure is reported for this cable only, and PersistForState goes on with
                    // the next one.
                    Bentley.MstnPlatformNET.MessageCenter.Instance.ShowErrorMessage(string.Format("创建电缆{0}失败", dianl.DianLanCode), ex.Message, true);
                }
            }
        }

        /// <summary>
        /// Takes XY from the horizontal geometry at the given distance and offset. Z comes from the
        /// active profile, or from a 0.01-stroked copy's profile definition when there is none.
        /// </summary>
        public static DPoint3d GetPointAtThreeDSpace(LinearEntity3d alignment, double distance, double offset)
        {
            double z = 0;
            LinearPoint planPt = alignment.BaseGeometry.GetPointAtDistanceOffset(distance, offset);
            if (alignment.ParentActiveProfile == null)
            {
                LineString3d linestring3d = alignment.GetStrokedGeometry(0.01);
                z = linestring3d.ProfileDefinition.GetYAtX(distance);
            }
            else
            {
                z = alignment.ParentActiveProfile.BaseProfileGeometry.GetYAtX(distance);
            }
            DPoint3d pt = planPt.Coordinates;
            pt.Z = z;
            return pt;
        }

        /// <summary>
        /// 按照起始距离 截取线型获取需要布置的线型
        /// </summary>
        /// <param name="plan"></param>
        /// <param name="dianl"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        private Element GetPart(LinearEntity2dInPlan plan, DianLan dianl, LinearEntity3d line)
        {
            // Points at the cable's plan distances with zero offset are projected onto the feature
            // line, which converts plan distances into feature-line distances.
            LinearPoint plstart = plan.BaseGeometry.GetPointAtDistanceOffset(dianl.StartDis, 0);
            LinearPoint plend = plan.BaseGeometry.GetPointAtDistanceOffset(dianl.EndDis, 0);
            LinearPoint startpoint = line.BaseGeometry.ProjectPointOnPerpendicular(plstart.Coordinates);
            LinearPoint endpoint =line.BaseGeometry.ProjectPointOnPerpendicular(plend.Coordinates);
            // A start box further along than the end box is trimmed from the nearer point, and the
            // vertices are turned round below so the line still runs from the start box.
            bool reversed = startpoint.DistanceAlong > endpoint.DistanceAlong;
            // If the start projects to 300 and the end to 100, trimming runs from 100 to 300 and
            // the vertices are reversed afterwards.
            if (reversed)
            {
                LinearPoint nearer = endpoint;
                endpoint = startpoint;
                startpoint = nearer;
            }

            DPoint3d s = GetPointAtThreeDSpace(line, startpoint.DistanceAlong,0);
            DPoint3d e = GetPointAtThreeDSpace(line, endpoint.DistanceAlong,0);
            // The end is trimmed first and the begin is trimmed on the result. A failed end trim
            // gives no element for this cable.
            LinearElement le = line.BaseGeometry.ExtendOrTrimEndByPoint(endpoint.Coordinates);
            if (le == null)
            {
                return null;
            }
            // Only a LineString result is used; any other geometry type makes the method return
            // null.
            LineString les = le.ExtendOrTrimBeginByPoint(startpoint.Coordinates) as LineString;

            if (les != null)
            {
                List<DPoint3d> lps = les.GetVertices().ToList();
                if (reversed)
                {
                    lps.Reverse();
                }
                // The box origins are joined to each end, so the line runs from the start box
                // along the feature line to the end box.
                lps.Insert(0, dianl.orgS);
                lps.Add(dianl.orgE);
                return KSJApplication.CreateLineElement1(lps);
            }
            return null;
        }

        /// <summary>
        /// 元素的原点
        /// </summary>
        private DPoint3d GetOri(Element element)
        {
            return element.Origin;
        }

        /// <summary>
        /// 获取机械室对象
        /// </summary>
        /// <returns></returns>
        private List<XHcellItemType> GetAllBoxs()
        {
            List<XHcellItemType> boxs = new List<XHcellItemType>();
            // Every XHcellItemType instance in the active model is collected, whatever it
            // represents. Each wrapper is detached after construction.
            foreach (IDgnECInstance instance in KSJItemType.FindAllInstance<XHcellItemType>(Session.Instance.GetActiveDgnModel()))
            {
                XHcellItemType item = new XHcellItemType(instance);
                item.Detach();
                boxs.Add(item);
            }
            return boxs;
        }

        /// <summary>
        ///找到一个机械室
        /// </summary>
        /// <param name="box_no"></param>
        /// <returns></returns>
        private XHcellItemType GetOneBox(List<XHcellItemType> boxs, string box_no)
        {
            // First item whose Code equals box_no exactly, or null.
            return boxs.Find(delegate (XHcellItemType x)
            {
                if (x.Code == box_no)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
             );
        }

       
        /// <summary>
        /// Holds one cable's data from GetDianL through GetPart: plan distances, side, alignment
        /// name, code and both box origins.
        /// </summary>
        public class DianLan : IComparable
        {
            public string StartXHName;//开始机械室名字
            public string EndXHName;//结束机械室名字
            /// <summary>
            /// Distance is measured along the plan alignment named routeName, not along the
            /// corridor feature line.
            /// </summary>
            public double StartDis;//开始距离
            public double EndDis;//结束距离
            public bool L;//左线
            public string routeName;//线路名称
            public string DianLanCode;//电缆编码
            public DPoint3d orgS;//开始坐标
            public DPoint3d orgE;//结束坐标

            public int CompareTo(object obj)
            {
                return 0;
            }
        }



    }
}
