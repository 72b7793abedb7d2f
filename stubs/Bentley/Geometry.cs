// Stand-in of the host (MicroStation CONNECT): the geometry types of Bentley.GeometryNET, real maths.
using System;

namespace Bentley.GeometryNET
{
    /// <summary>
    /// 角度（弧度）
    /// </summary>
    public struct Angle
    {
        public double Radians;

        public static Angle PI
        {
            get { return new Angle { Radians = Math.PI }; }
        }

        public static Angle operator *(Angle a, double s)
        {
            return new Angle { Radians = a.Radians * s };
        }
    }

    /// <summary>
    /// 三维点
    /// </summary>
    public struct DPoint3d
    {
        public double X, Y, Z;

        public DPoint3d(double x, double y, double z = 0)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static DPoint3d Zero
        {
            get { return new DPoint3d(0, 0, 0); }
        }

        public static DVector3d operator -(DPoint3d a, DPoint3d b)
        {
            return new DVector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static DPoint3d operator +(DPoint3d a, DVector3d v)
        {
            return new DPoint3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
        }

        public static DPoint3d Add(DPoint3d p, DVector3d v, double s)
        {
            return p + v * s;
        }

        public static DPoint3d Add(DPoint3d p, DVector3d v1, double s1, DVector3d v2, double s2)
        {
            return p + v1 * s1 + v2 * s2;
        }

        public double Distance(DPoint3d p)
        {
            return (p - this).Magnitude;
        }

        public double DistanceXY(DPoint3d p)
        {
            return Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y));
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###},{1:0.###},{2:0.###}", X, Y, Z);
        }
    }

    /// <summary>
    /// 三维向量
    /// </summary>
    public struct DVector3d
    {
        public double X, Y, Z;

        public DVector3d(double x, double y, double z = 0)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static DVector3d UnitX
        {
            get { return new DVector3d(1, 0, 0); }
        }

        public static DVector3d UnitZ
        {
            get { return new DVector3d(0, 0, 1); }
        }

        public double Magnitude
        {
            get { return Math.Sqrt(X * X + Y * Y + Z * Z); }
        }

        public static DVector3d operator -(DVector3d v)
        {
            return new DVector3d(-v.X, -v.Y, -v.Z);
        }

        public static DVector3d operator +(DVector3d a, DVector3d b)
        {
            return new DVector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static DVector3d operator *(DVector3d v, double s)
        {
            return new DVector3d(v.X * s, v.Y * s, v.Z * s);
        }

        public void NormalizeInPlace()
        {
            double m = Magnitude;
            if (m > 0)
            {
                X /= m;
                Y /= m;
                Z /= m;
            }
        }

        /// <summary>
        /// 在XY平面内逆时针旋转
        /// </summary>
        public DVector3d RotateXY(Angle angle)
        {
            double c = Math.Cos(angle.Radians), s = Math.Sin(angle.Radians);
            return new DVector3d(X * c - Y * s, X * s + Y * c, Z);
        }

        /// <summary>
        /// 在XY平面内从本向量转到 v 的有向角
        /// </summary>
        public Angle AngleToXY(DVector3d v)
        {
            return new Angle { Radians = Math.Atan2(X * v.Y - Y * v.X, X * v.X + Y * v.Y) };
        }

        public static Angle AngleXYBetween(DVector3d a, DVector3d b)
        {
            return a.AngleToXY(b);
        }
    }

    /// <summary>
    /// 3×3 矩阵（按行存放）
    /// </summary>
    public struct DMatrix3d
    {
        private double[] m;

        public DMatrix3d(double[] rows)
        {
            m = (double[])rows.Clone();
        }

        public static DMatrix3d Identity
        {
            get { return new DMatrix3d(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 }); }
        }

        public double this[int row, int col]
        {
            // In this stub a default DMatrix3d, whose array is null, reads as the identity. In the
            // library, a default DMatrix3d value is the zero matrix.
            get { return (m ?? Identity.m)[row * 3 + col]; }
        }

        /// <summary>
        /// 绕坐标轴（0=X，1=Y，2=Z）旋转的矩阵
        /// </summary>
        public static DMatrix3d Rotation(int axis, double radians)
        {
            double c = Math.Cos(radians), s = Math.Sin(radians);
            if (axis == 0) return new DMatrix3d(new[] { 1, 0, 0, 0, c, -s, 0, s, c });
            if (axis == 1) return new DMatrix3d(new[] { c, 0, s, 0, 1, 0, -s, 0, c });
            return new DMatrix3d(new[] { c, -s, 0, s, c, 0, 0, 0, 1 });
        }

        public static DMatrix3d operator *(DMatrix3d a, DMatrix3d b)
        {
            var r = new double[9];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    r[i * 3 + j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j];
            return new DMatrix3d(r);
        }

        public DVector3d Multiply(DVector3d v)
        {
            return new DVector3d(this[0, 0] * v.X + this[0, 1] * v.Y + this[0, 2] * v.Z,
                this[1, 0] * v.X + this[1, 1] * v.Y + this[1, 2] * v.Z,
                this[2, 0] * v.X + this[2, 1] * v.Y + this[2, 2] * v.Z);
        }
    }
}
