// Stand-in of the host (OpenRoads): alignments, profiles, corridors and feature lines of Bentley.CifNET, real maths.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Bentley.CifNET.LinearGeometry;
using Bentley.GeometryNET;

namespace Bentley.CifNET.LinearGeometry
{
    /// <summary>
    /// 线上的点：平面距离、偏移（正值在前进方向右侧）、切线方向（弧度，自 +X 起算）
    /// </summary>
    public class LinearPoint
    {
        public DPoint3d Coordinates;
        public double DistanceAlong;
        public double Offset;
        public double TangentDirection;

        /// <summary>
        /// 指向正偏移一侧（右侧）的单位法向量
        /// </summary>
        public DVector3d NormalVector
        {
            get { return new DVector3d(Math.Sin(TangentDirection), -Math.Cos(TangentDirection)); }
        }
    }

    /// <summary>
    /// 折线：距离按平面量取，高程沿线性插值
    /// </summary>
    public class LinearElement
    {
        protected readonly List<DPoint3d> Vertices;

        public LinearElement(IEnumerable<DPoint3d> vertices)
        {
            Vertices = vertices.ToList();
        }

        public IEnumerable<DPoint3d> GetVertices()
        {
            return Vertices;
        }

        private double SegmentLength(int i)
        {
            return Vertices[i].DistanceXY(Vertices[i + 1]);
        }

        public LinearPoint GetPointAtDistanceOffset(double distance, double offset = 0)
        {
            int i = 0;
            double start = 0;
            while (i < Vertices.Count - 2 && start + SegmentLength(i) < distance)
            {
                start += SegmentLength(i);
                i++;
            }
            DPoint3d a = Vertices[i], b = Vertices[i + 1];
            double len = SegmentLength(i), t = len > 0 ? (distance - start) / len : 0;
            var tangent = Math.Atan2(b.Y - a.Y, b.X - a.X);
            var lp = new LinearPoint { DistanceAlong = distance, Offset = offset, TangentDirection = tangent };
            lp.Coordinates = new DPoint3d(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t) + lp.NormalVector * offset;
            return lp;
        }

        public LinearPoint ProjectPointOnPerpendicular(DPoint3d p)
        {
            double best = double.MaxValue, along = 0, start = 0;
            for (int i = 0; i < Vertices.Count - 1; i++)
            {
                DPoint3d a = Vertices[i], b = Vertices[i + 1];
                double len = SegmentLength(i);
                double t = len > 0 ? ((p.X - a.X) * (b.X - a.X) + (p.Y - a.Y) * (b.Y - a.Y)) / (len * len) : 0;
                t = Math.Max(0, Math.Min(1, t));
                double d = p.DistanceXY(new DPoint3d(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t));
                if (d < best)
                {
                    best = d;
                    along = start + t * len;
                }
                start += len;
            }
            var lp = GetPointAtDistanceOffset(along);
            var n = lp.NormalVector;
            lp.Offset = (p.X - lp.Coordinates.X) * n.X + (p.Y - lp.Coordinates.Y) * n.Y;
            return lp;
        }

        private LineString Part(double from, double to)
        {
            var points = new List<DPoint3d> { GetPointAtDistanceOffset(from).Coordinates };
            double d = 0;
            for (int i = 0; i < Vertices.Count - 1; i++)
            {
                d += SegmentLength(i);
                if (d > from && d < to) points.Add(Vertices[i + 1]);
            }
            points.Add(GetPointAtDistanceOffset(Math.Max(from, to)).Coordinates);
            return new LineString(points);
        }

        public double Length
        {
            get { return Enumerable.Range(0, Vertices.Count - 1).Sum(i => SegmentLength(i)); }
        }

        /// <summary>
        /// The projection is clamped to the line's ends, so here these methods only trim and never
        /// extend, unlike the Bentley methods, which also lengthen the element out to the point.
        /// </summary>
        public LinearElement ExtendOrTrimEndByPoint(DPoint3d p)
        {
            return Part(0, ProjectPointOnPerpendicular(p).DistanceAlong);
        }

        public LinearElement ExtendOrTrimBeginByPoint(DPoint3d p)
        {
            return Part(ProjectPointOnPerpendicular(p).DistanceAlong, Length);
        }
    }

    public class LineString : LinearElement
    {
        public LineString(IEnumerable<DPoint3d> vertices) : base(vertices)
        {
        }
    }

    /// <summary>
    /// 三维折线，带沿线距离→高程的剖面
    /// </summary>
    public class LineString3d : LineString
    {
        public LineString3d(IEnumerable<DPoint3d> vertices) : base(vertices)
        {
            var points = new List<DPoint3d>();
            double d = 0;
            for (int i = 0; i < Vertices.Count; i++)
            {
                if (i > 0) d += Vertices[i].DistanceXY(Vertices[i - 1]);
                points.Add(new DPoint3d(d, Vertices[i].Z));
            }
            ProfileDefinition = new ProfileElement(points);
        }

        public ProfileElement ProfileDefinition { get; private set; }
    }

    /// <summary>
    /// 纵断面：X 为沿线距离，Y 为高程，线性插值，两端外取端点值
    /// </summary>
    public class ProfileElement
    {
        private readonly List<DPoint3d> points;

        public ProfileElement(IEnumerable<DPoint3d> points)
        {
            this.points = points.OrderBy(p => p.X).ToList();
        }

        public double GetYAtX(double x)
        {
            if (points.Count == 0) return 0;
            if (x <= points[0].X) return points[0].Y;
            for (int i = 1; i < points.Count; i++)
            {
                DPoint3d a = points[i - 1], b = points[i];
                if (x <= b.X) return b.X > a.X ? a.Y + (b.Y - a.Y) * (x - a.X) / (b.X - a.X) : b.Y;
            }
            return points[points.Count - 1].Y;
        }
    }
}

namespace Bentley.CifNET.GeometryModel
{
    public class LinearEntity
    {
        public string Name { get; set; }
        public LinearElement BaseGeometry { get; set; }
    }

    public class Profile
    {
        public ProfileElement BaseProfileGeometry { get; set; }
    }

    /// <summary>
    /// 平面线形：平面折线、起点里程、纵断面
    /// </summary>
    public class LinearEntity2dInPlan : LinearEntity
    {
        public LinearElement PlanGeometry
        {
            get { return BaseGeometry; }
        }

        public double StartStation { get; set; }
        public Profile ActiveProfile { get; set; }

        /// <summary>
        /// 里程（如 "K1+234.5" 或 "1234.5"）换算为自线形起点的距离
        /// </summary>
        public double DistanceFromStation(string station)
        {
            return ParseStation(station) - StartStation;
        }

        internal static double ParseStation(string station)
        {
            var s = (station ?? "").Trim().TrimStart('K', 'k', 'D', 'd');
            var parts = s.Split('+');
            if (parts.Length == 2)
                return double.Parse(parts[0], CultureInfo.InvariantCulture) * 1000 + double.Parse(parts[1], CultureInfo.InvariantCulture);
            return double.Parse(s, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// 三维线（走廊特征线）
    /// </summary>
    public class LinearEntity3d : LinearEntity
    {
        public Profile ParentActiveProfile { get; set; }

        /// <summary>
        /// The tolerance is ignored here and the stored vertices come back unchanged, since every
        /// geometry here is a polyline; the Bentley method strokes arcs and spirals into chords
        /// within that tolerance.
        /// </summary>
        public LineString3d GetStrokedGeometry(double tolerance)
        {
            return new LineString3d(BaseGeometry.GetVertices());
        }
    }

    public class BaseRule
    {
        public LinearEntity TrueBaseHorizontal { get; set; }
    }

    public class Corridor
    {
        public BaseRule BaseRule { get; set; }
        public List<LinearEntity3d> FeatureLines { get; } = new List<LinearEntity3d>();
    }

    public class CorridorSet
    {
        public List<Corridor> Corridors { get; } = new List<Corridor>();
    }

    /// <summary>
    /// 模型中的线形与走廊，从设计文件的 alignment / corridor 节点读出
    /// </summary>
    public class GeometricModel
    {
        public List<LinearEntity2dInPlan> Alignments { get; } = new List<LinearEntity2dInPlan>();
        public CorridorSet CorridorSet { get; } = new CorridorSet();

        internal static List<DPoint3d> ParsePoints(string text)
        {
            return (text ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray())
                .Select(v => new DPoint3d(v[0], v[1], v.Length > 2 ? v[2] : 0)).ToList();
        }

        internal static GeometricModel Read(XElement model)
        {
            var gm = new GeometricModel();
            foreach (var a in model.Elements("alignment"))
            {
                gm.Alignments.Add(new LinearEntity2dInPlan
                {
                    Name = (string)a.Attribute("name"),
                    BaseGeometry = new LineString(ParsePoints((string)a.Attribute("plan"))),
                    StartStation = LinearEntity2dInPlan.ParseStation((string)a.Attribute("start") ?? "0"),
                    ActiveProfile = a.Attribute("profile") == null ? null
                        : new Profile { BaseProfileGeometry = new ProfileElement(ParsePoints((string)a.Attribute("profile"))) }
                });
            }
            foreach (var c in model.Elements("corridor"))
            {
                var corridor = new Corridor();
                corridor.BaseRule = new BaseRule { TrueBaseHorizontal = gm.Alignments.Find(a => a.Name == (string)c.Attribute("alignment")) };
                foreach (var f in c.Elements("featureline"))
                {
                    corridor.FeatureLines.Add(new LinearEntity3d { Name = (string)f.Attribute("name"), BaseGeometry = new LineString(ParsePoints((string)f.Attribute("points"))) });
                }
                gm.CorridorSet.Corridors.Add(corridor);
            }
            return gm;
        }
    }
}
