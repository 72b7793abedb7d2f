// Replaces the outside KSJ SDK: cells from cell libraries, lines, shapes, swept solids and element helpers on the host stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace KSJ.SDK.MstnNet
{
    public enum RotationAxis
    {
        X,
        Y,
        Z
    }

    /// <summary>
    /// 单元与单元库
    /// </summary>
    public static class KSJCell
    {
        private static readonly Dictionary<string, DgnFile> libraries = new Dictionary<string, DgnFile>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 附加单元库；返回库是否存在
        /// </summary>
        public static bool AttachLibrary(string libPath)
        {
            return GetLibrary(libPath) != null;
        }

        /// <summary>
        /// 库路径按 Windows 写法给出：\ 读作目录分隔符
        /// </summary>
        private static DgnFile GetLibrary(string libPath)
        {
            libPath = libPath == null ? null : libPath.Replace('\\', Path.DirectorySeparatorChar);
            if (string.IsNullOrEmpty(libPath) || !File.Exists(libPath)) return null;
            var key = Path.GetFullPath(libPath) + "|" + File.GetLastWriteTimeUtc(libPath).Ticks;
            DgnFile library;
            if (!libraries.TryGetValue(key, out library))
            {
                library = DgnFile.Load(libPath);
                libraries[key] = library;
            }
            return library;
        }

        /// <summary>
        /// 库中该名称单元的副本，按比例、旋转放到 origin；库或单元不存在时为 null
        /// </summary>
        public static Element CreateCellFromLib(string cellName, DPoint3d origin, DMatrix3d matrix, DPoint3d scale, bool isThreeD, string libPath)
        {
            var library = GetLibrary(libPath);
            var source = library == null ? null : library.Models.SelectMany(m => m.GetGraphicElements())
                .FirstOrDefault(e => e.ElementType == MSElementType.CellHeader && e.Name == cellName);
            if (source == null) return null;
            var cell = source.Copy();
            var scaling = new DMatrix3d(new[] { scale.X, 0, 0, 0, scale.Y, 0, 0, 0, scale.Z });
            cell.ApplyTransform(matrix * scaling, cell.Origin, origin - cell.Origin);
            return cell;
        }

        public static Element CreateCellElement1(string cellName, List<Element> elements, DPoint3d origin, bool isPointCell)
        {
            return new Element { ElementType = MSElementType.CellHeader, Name = cellName, Origin = origin, Children = elements.ToList() };
        }
    }

    /// <summary>
    /// 线、形与扫掠实体
    /// </summary>
    public static class KSJApplication
    {
        public static Element CreateLineElement1(List<DPoint3d> points)
        {
            return new Element { ElementType = points.Count == 2 ? MSElementType.Line : MSElementType.LineString, Origin = points[0], Points = points.ToList() };
        }

        public static Element CreateLineElement2(DPoint3d start, DPoint3d end)
        {
            return CreateLineElement1(new List<DPoint3d> { start, end });
        }

        public static Element CreateShapeElement1(List<DPoint3d> points)
        {
            return new Element { ElementType = MSElementType.Shape, Origin = points[0], Points = points.ToList() };
        }

        /// <summary>
        /// 截面沿路径扫掠的实体：子元素为截面与路径
        /// </summary>
        public static Element SweepProfileAlongPath3(Element profile, Element path)
        {
            return new Element { ElementType = MSElementType.Solid, Origin = profile.Origin, Children = new List<Element> { profile.Copy(), path.Copy() } };
        }
    }

    /// <summary>
    /// 元素的移动、旋转与 ItemType 实例
    /// </summary>
    public static class KSJElementExtension
    {
        public static void Move(this Element element, DPoint3d offset)
        {
            element.Move(offset - DPoint3d.Zero);
        }

        public static void Move(this Element element, DVector3d offset)
        {
            element.ApplyTransform(DMatrix3d.Identity, DPoint3d.Zero, offset);
        }

        public static void Rotate(this Element element, RotationAxis axis, DPoint3d centre, double radians)
        {
            element.ApplyTransform(DMatrix3d.Rotation((int)axis, radians), centre, new DVector3d());
        }

        public static List<IDgnECInstance> GetECInstanceFromElement(this Element element)
        {
            return element.ItemInstances.Cast<IDgnECInstance>().ToList();
        }
    }

    public static class KSJElementUtil
    {
        public static void SetLevelToElement(LevelHandle level, Element element)
        {
            element.Level = level.Name;
        }

        public static void SetLineWeightColorStyle(Element element, int weight, int color, int style)
        {
            element.Weight = weight;
            element.Color = color;
            element.Style = style;
        }
    }
}
