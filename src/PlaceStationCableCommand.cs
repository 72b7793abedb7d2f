/*
 * Registers the station cable placement command under its key-in. It has no interactive states:
 * OnInstall sets prerequisites, runs PersistForState and exits immediately, and the state, restart
 * and exit hooks do nothing.
 */
using System.Windows.Forms;
using KSJ.SDK.Command.KSJCommand;

namespace milavan.BIMDesign.XH
{
    /// <summary>
    /// 放置信号站内电缆模型
    /// </summary>
    partial class PlaceStationCableCommand : KSJGeometryCommand
    {
        /// <summary>
        /// Key-in text shared by KeyIn and KeyInCommand.
        /// </summary>
        private const string COMMAND_STRING = ("EBDXHCmd PlaceStationCable");


        /// <summary>
        /// 构造函数
        /// </summary>
        public PlaceStationCableCommand()
            : base("PlaceStationCable")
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
            // Parameter text is ignored.
            if (string.IsNullOrEmpty(unparsedParams)) return;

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
            // Prerequisites are set before PersistForState runs, and Exit follows at once.
            SetPrerequisites(true);

            PersistForState();
            Exit();
            return true;
        }
    }
}
