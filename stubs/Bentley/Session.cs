// Stand-in of the host (MicroStation CONNECT): session, add-in loading and key-in routing, message center, COM application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Bentley.DgnPlatformNET;
using Bentley.ResourceManagement;

namespace Bentley.ResourceManagement
{
    public interface IMatchLifetime
    {
    }
}

namespace Bentley.MstnPlatformNET
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
    }

    /// <summary>
    /// 插件基类：宿主以 IntPtr 构造，再调用 Run
    /// </summary>
    public abstract class AddIn : IMatchLifetime
    {
        public class ReloadEventArgs : EventArgs
        {
        }

        public class UnloadedEventArgs : EventArgs
        {
        }

        public class UnloadingEventArgs : EventArgs
        {
        }

        public delegate void ReloadEventHandler(AddIn sender, ReloadEventArgs eventArgs);

        public delegate void UnloadedEventHandler(AddIn sender, UnloadedEventArgs eventArgs);

        /// <summary>
        /// Neither event is ever raised in this stub, and OnUnloading is never called. The platform
        /// raises these events and calls OnUnloading when the add-in is reloaded or unloaded.
        /// </summary>
        public event ReloadEventHandler ReloadEvent;
        public event UnloadedEventHandler UnloadedEvent;

        /// <summary>
        /// The descriptor is ignored here. The platform ties the add-in to the MDL descriptor it is
        /// given.
        /// </summary>
        protected AddIn(IntPtr mdlDesc)
        {
        }

        protected abstract int Run(string[] commandLine);

        protected virtual void OnUnloading(UnloadingEventArgs eventArgs)
        {
        }

        internal int Start(string[] commandLine)
        {
            return Run(commandLine);
        }
    }

    public class MessageCenter
    {
        public static MessageCenter Instance { get; } = new MessageCenter();

        /// <summary>
        /// In this stub, the message only goes to the console and openAlertDialog is ignored. The
        /// platform posts it to the message center and, when asked, opens an alert dialog.
        /// </summary>
        public void ShowErrorMessage(string brief, string detailed, bool openAlertDialog)
        {
            Console.WriteLine("Error: {0} {1}", brief, detailed);
        }
    }

    /// <summary>
    /// 会话：激活的设计文件与模型、已加载的插件及其键入命令表
    /// </summary>
    public class Session
    {
        private readonly Dictionary<string, MethodInfo> keyins = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private DgnFile activeFile;
        private DgnModel activeModel;

        public static Session Instance { get; } = new Session();

        /// <summary>
        /// 打开设计文件，第一个模型为激活模型
        /// </summary>
        public DgnFile OpenDesignFile(string path)
        {
            activeFile = DgnFile.Load(path);
            if (activeFile == null) throw new FileNotFoundException("design file not found", path);
            activeModel = activeFile.Models.First();
            return activeFile;
        }

        public DgnFile GetActiveDgnFile()
        {
            return activeFile;
        }

        public DgnModel GetActiveDgnModel()
        {
            return activeModel;
        }

        public void SetActiveDgnModel(DgnModel model)
        {
            activeModel = model;
        }

        /// <summary>
        /// 加载插件：构造带 [AddIn] 的类，调用 Run，读入其嵌入的 commands.xml；返回 Run 的结果
        /// </summary>
        public int LoadAddIn(Assembly assembly, params string[] commandLine)
        {
            var type = assembly.GetTypes().First(t => t.IsDefined(typeof(AddInAttribute), false));
            var addIn = (AddIn)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { IntPtr.Zero }, null);
            var table = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("commands.xml", StringComparison.OrdinalIgnoreCase));
            if (table != null)
            {
                using (var stream = assembly.GetManifestResourceStream(table))
                {
                    foreach (var handler in XDocument.Load(stream).Descendants().Where(x => x.Name.LocalName == "KeyinHandler"))
                    {
                        var function = (string)handler.Attribute("Function");
                        var cut = function.LastIndexOf('.');
                        keyins[(string)handler.Attribute("Keyin")] = assembly.GetType(function.Substring(0, cut), true)
                            .GetMethod(function.Substring(cut + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    }
                }
            }
            return addIn.Start(commandLine);
        }

        /// <summary>
        /// 键入命令：按最长的命令表前缀调用其静态方法，其余部分为参数；无人处理时写到控制台
        /// </summary>
        public void Keyin(string keyin)
        {
            keyin = (keyin ?? "").Trim();
            var key = keyins.Keys.Where(k => keyin.Equals(k, StringComparison.OrdinalIgnoreCase)
                    || keyin.StartsWith(k + " ", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(k => k.Length).FirstOrDefault();
            if (key == null)
            {
                Console.WriteLine("Unknown key-in: {0}", keyin);
                return;
            }
            try
            {
                keyins[key].Invoke(null, new object[] { keyin.Substring(key.Length).Trim() });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}

namespace Bentley.MstnPlatformNET.InteropServices
{
    public static class Utilities
    {
        public static Bentley.Interop.MicroStationDGN.Application ComApp { get; } = new Bentley.Interop.MicroStationDGN.Application();
    }
}

namespace Bentley.Interop.MicroStationDGN
{
    public struct Point3d
    {
        public double X, Y, Z;
    }

    public struct Matrix3d
    {
        public Point3d RowX, RowY, RowZ;
    }

    public class DesignFile
    {
        public string FullName { get; internal set; }
    }

    public class Application
    {
        public DesignFile ActiveDesignFile
        {
            get
            {
                var file = Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnFile();
                return new DesignFile { FullName = file.GetFileName() };
            }
        }

        public Point3d Point3dFromXYZ(double x, double y, double z)
        {
            return new Point3d { X = x, Y = y, Z = z };
        }

        public Matrix3d Matrix3dZero()
        {
            return new Matrix3d();
        }

        /// <summary>
        /// 把 v1 的方向转到 v2 方向的旋转矩阵（Rodrigues）
        /// </summary>
        public Matrix3d Matrix3dFromRotationBetweenVectors(ref Point3d v1, ref Point3d v2)
        {
            var a = new Bentley.GeometryNET.DVector3d(v1.X, v1.Y, v1.Z);
            var b = new Bentley.GeometryNET.DVector3d(v2.X, v2.Y, v2.Z);
            a.NormalizeInPlace();
            b.NormalizeInPlace();
            double[] k = { a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X };
            double c = a.X * b.X + a.Y * b.Y + a.Z * b.Z, f = c > -1 + 1e-12 ? 1 / (1 + c) : 0;
            double[,] kx = { { 0, -k[2], k[1] }, { k[2], 0, -k[0] }, { -k[1], k[0], 0 } };
            var r = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    double kk = 0;
                    for (int n = 0; n < 3; n++) kk += kx[i, n] * kx[n, j];
                    r[i, j] = (i == j ? 1 : 0) + kx[i, j] + kk * f;
                }
            // 反向的两向量（此处均在 XY 平面内）绕 Z 轴转半圈
            if (f == 0) r = new double[,] { { -1, 0, 0 }, { 0, -1, 0 }, { 0, 0, 1 } };
            Func<int, Point3d> row = i => new Point3d { X = r[i, 0], Y = r[i, 1], Z = r[i, 2] };
            return new Matrix3d { RowX = row(0), RowY = row(1), RowZ = row(2) };
        }
    }
}
