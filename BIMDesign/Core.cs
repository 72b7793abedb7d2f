/*
 * Holds the shared plumbing the commands build on: platform settings read once from a name=value
 * file beside the assembly, the discipline enum, and thin helpers over the active session, levels,
 * element moves and rotations, alignment points and corridor feature lines. EBDSystem.Instance is
 * built when the class is first used, so later reads of DbPath, ProjectPath or the codes see the
 * values loaded then unless a caller sets them. The alignment helpers take position from the plan
 * geometry and elevation from the active profile. GetLinearPointAtThreeDSpace reuses
 * GetPointAtThreeDSpace to lift the plan point into 3D.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using KSJ.SDK.MstnNet;

namespace milavan.BIMDesign.Core
{
    /// <summary>
    /// 平台设置：从平台程序集旁的 BIMDesign.settings（每行 名称=值）读入，可再设置
    /// </summary>
    public class EBDSystem
    {
        public static EBDSystem Instance { get; } = Load();

        public string DbPath { get; set; }
        public string DgnlibTempaltePath { get; set; }
        public string ProjectPath { get; set; }
        public string SeedFile { get; set; }
        public string ProjectCode { get; set; }
        public string RailPointCode { get; set; }

        private static EBDSystem Load()
        {
            var system = new EBDSystem();
            var path = Path.Combine(Path.GetDirectoryName(typeof(EBDSystem).Assembly.Location), "BIMDesign.settings");
            // A missing settings file is read as no lines, so every property stays null.
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                // Only a line with '=' after at least one character can name a property; lines
                // like '=x' or lines with no '=' are skipped.
                var cut = line.IndexOf('=');
                // GetProperty matches the name case-sensitively, and unknown names give null and
                // are ignored; a later line for the same name overwrites an earlier one.
                var property = cut > 0 ? typeof(EBDSystem).GetProperty(line.Substring(0, cut).Trim()) : null;
                // The value is everything after the first '=', trimmed, so 'DbPath = data=1.db'
                // sets DbPath to 'data=1.db'.
                if (property != null) property.SetValue(system, line.Substring(cut + 1).Trim());
            }
            return system;
        }
    }

    public class EBDEnum
    {
        /// <summary>
        /// 专业类型：信号专业在各命令中的四个名称同为一个值
        /// </summary>
        public enum CivilTypes
        {
            /// <summary>
            /// Description holds the display name; the aliases below share the value 1, so an int
            /// cast or a stored 1 cannot tell them apart.
            /// </summary>
            [Description("信号")]
            XH = 1,
            RailSignalUnit = XH,
            XhSignalCloss = XH,
            电力信号 = XH
        }
    }

    public static class GeneralUtil
    {
        public static Bentley.Interop.MicroStationDGN.Application ComApp
        {
            get { return Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp; }
        }

        public static DgnFile ActiveFile
        {
            // Fetched from the session on every read, so it follows whichever file is active at
            // that moment.
            get { return Session.Instance.GetActiveDgnFile(); }
        }
    }

    public static class LevelUtil
    {
        /// <summary>
        /// 当前文件中该名称的层，没有时为 null
        /// </summary>
        public static LevelHandle FindLevelByName(string name)
        {
            return GeneralUtil.ActiveFile.GetLevelByName(name);
        }
    }

    public static class MSUtil
    {
        /// <summary>
        /// 旋转轴
        /// </summary>
        public static class Direction
        {
            /// <summary>
            /// Matches the 0/1/2 numbering that Rotate casts to RotationAxis.
            /// </summary>
            public const int Z = 2;
        }

        public static void Move(Element element, DPoint3d offset)
        {
            element.Move(offset);
        }

        /// <summary>
        /// 绕过 centre 的坐标轴（0=X，1=Y，2=Z）旋转 angle 弧度
        /// </summary>
        public static void Rotate(Element element, int axis, DPoint3d centre, double angle)
        {
            element.Rotate((RotationAxis)axis, centre, angle);
        }

        /// <summary>
        /// 单元中该名称的嵌套单元的原点；没有时为原点 (0,0,0)
        /// </summary>
        public static DPoint3d GetBasePointOfCellByCellName(Element cell, string cellName)
        {
            // Only descendants are searched, never the given cell itself; with no match callers
            // get (0,0,0) and cannot tell it from a real origin there.
            var found = FindCell(cell, cellName);
            return found == null ? DPoint3d.Zero : found.Origin;
        }

        private static Element FindCell(Element cell, string cellName)
        {
            // Depth-first in child order: a child is returned if it is a cell header named
            // cellName, otherwise its own children are searched, and the lazy Select stops at the
            // first non-null result. E.g. children A (cell 'x' holding B, cell 'y') then C (cell
            // 'y'): searching 'y' yields B before C is reached.
            return cell.Children.Select(c => c.ElementType == MSElementType.CellHeader && c.Name == cellName ? c : FindCell(c, cellName))
                .FirstOrDefault(c => c != null);
        }
    }

    public static class AlignmentUtil
    {
        /// <summary>
        /// 线形上距离、偏移处的平面点，高程取自纵断面（无纵断面时为 0）
        /// </summary>
        public static DPoint3d GetPointAtThreeDSpace(LinearEntity2dInPlan alignment, double distance, double offset)
        {
            // Distance and offset go straight to the plan geometry, so the offset moves the point
            // sideways in plan only.
            var pt = alignment.PlanGeometry.GetPointAtDistanceOffset(distance, offset).Coordinates;
            // The profile is read at the same along-line distance, not at a station, and any Z
            // from the plan point is replaced.
            pt.Z = alignment.ActiveProfile == null ? 0 : alignment.ActiveProfile.BaseProfileGeometry.GetYAtX(distance);
            return pt;
        }

        /// <summary>
        /// 线形上距离、偏移处的线上点；angle 得到该处的切线方向
        /// </summary>
        public static LinearPoint GetLinearPointAtThreeDSpace(LinearEntity2dInPlan alignment, double distance, double offset, ref double angle)
        {
            var lp = alignment.PlanGeometry.GetPointAtDistanceOffset(distance, offset);
            // Only the coordinates are swapped for the 3D point; distance, offset and tangent stay
            // as this call's plan query gave them.
            lp.Coordinates = GetPointAtThreeDSpace(alignment, distance, offset);
            angle = lp.TangentDirection;
            return lp;
        }

        /// <summary>
        /// 从该模型可达的线形模型
        /// </summary>
        public static List<GeometricModel> GetallModel(DgnModel model)
        {
            // Holds one entry, the model's own geometric model; no other models are gathered.
            return new List<GeometricModel> { model.GeometricModel };
        }
    }

    public static class CorridorUtil
    {
        /// <summary>
        /// 走廊中该名称的特征线，没有时为 null
        /// </summary>
        public static LinearEntity3d GetFeatureLineFromName(Corridor corridor, string name)
        {
            // Returns the first feature line whose name matches exactly, case-sensitive.
            return corridor.FeatureLines.Find(f => f.Name == name);
        }
    }
}
