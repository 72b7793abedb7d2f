// Replaces the outside KSJ SDK: the command base, key-ins, progress bar, enum descriptions, alignments and stations.
using System;
using System.ComponentModel;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;

namespace KSJ.SDK.Command.KSJCommand
{
    /// <summary>
    /// 几何命令基类：Install 先处理参数再调用 OnInstall，Exit 调用 OnExit
    /// </summary>
    public abstract class KSJGeometryCommand
    {
        protected KSJGeometryCommand(string name)
        {
        }

        /// <summary>
        /// 命令所用的模型（SetPrerequisites 要求模型时为激活模型）
        /// </summary>
        protected DgnModel Model { get; private set; }

        protected abstract string KeyIn { get; }

        protected abstract void OnBeforeRestartCommand();

        protected abstract void OnExit();

        protected abstract void ProcessInstallParams(string unparsedParams);

        protected abstract void MoveToNextState();

        protected abstract bool OnInstall();

        public bool Install(string unparsedParams = "")
        {
            ProcessInstallParams(unparsedParams);
            return OnInstall();
        }

        protected void SetPrerequisites(bool ModelRequired)
        {
            Model = ModelRequired ? Session.Instance.GetActiveDgnModel() : null;
        }

        public void Exit()
        {
            OnExit();
        }
    }
}

namespace KSJ.SDK.MstnNet
{
    public static class KSJKeyIn
    {
        public static void KeyIn(string keyin)
        {
            Session.Instance.Keyin(keyin);
        }
    }

    /// <summary>
    /// 进度条（写到控制台）
    /// </summary>
    public static class KSJProgressBar
    {
        private static int maximum;

        public static void StartProgressBar(string title, int minimum, int max)
        {
            maximum = max;
            Console.WriteLine("{0} ({1}..{2})", title, minimum, max);
        }

        public static void UpdateProgressBar(int value, string message)
        {
            Console.WriteLine("  {0}/{1} {2}", value, maximum, message);
        }

        public static void EndProgressBar()
        {
        }
    }

    public static class KSJView
    {
        /// <summary>
        /// 激活模型为二维时，激活第一个三维模型
        /// </summary>
        public static void MakeThreeDViewActive()
        {
            var session = Session.Instance;
            if (session.GetActiveDgnModel().Is3d) return;
            var model = session.GetActiveDgnFile().Models.FirstOrDefault(m => m.Is3d);
            if (model != null) session.SetActiveDgnModel(model);
        }
    }
}

namespace KSJ.SDK.PlatformNET.Enum
{
    public static class KSJEnum
    {
        /// <summary>
        /// 枚举值的 [Description]，没有时为其名称
        /// </summary>
        public static string GetDescrption(System.Enum value)
        {
            var attribute = value.GetType().GetFields()
                .Where(f => f.IsStatic && f.GetValue(null).Equals(value))
                .SelectMany(f => f.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>())
                .FirstOrDefault();
            return attribute != null ? attribute.Description : value.ToString();
        }
    }
}

namespace KSJ.SDK.CivilCorridor
{
    public static class LinearEntityTools
    {
        /// <summary>
        /// 模型中该名称的线形，没有时为 null
        /// </summary>
        public static LinearEntity GetLinearEntityFromName(string name, DgnModel model)
        {
            return model.GeometricModel.Alignments.Find(a => a.Name == name);
        }
    }

    public static class StationEquationTools
    {
        /// <summary>
        /// 里程字符串（如 "K1+234.5"）减去线形起点里程，得沿线距离
        /// </summary>
        public static double GetDistanceFromStationString(LinearEntity2dInPlan alignment, string station)
        {
            return alignment.DistanceFromStation(station);
        }
    }
}
