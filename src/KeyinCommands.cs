/*
 * Static key-in handlers for the XH discipline. Each placement handler checks for an active
 * project, then uses CheckActiveOpenFileVaild to confirm the open file is registered as an XH file
 * of the active rail point. It then activates a 3D view and installs its command only when the
 * active model is 3D, otherwise showing a message. CreateModelsFileCmd opens a model creation
 * dialog instead and adds the chosen models to the rail point.
 */
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;
using milavan.BIMDesign.XH.Command;
using System;
using System.Windows.Forms;

namespace milavan.BIMDesign.XH
{
    class KeyinCommands
    {
        /// <summary>
        /// Returns false with a message when there is no active rail point, and true when the open
        /// file is registered for civilType. Otherwise it shows the given prompt, or a generated
        /// one when the prompt is null or empty, and returns false.
        /// </summary>
        public static bool CheckActiveOpenFileVaild(EBDEnum.CivilTypes civilType, string prompt = "")
        {
            // The active DGN's file name is what FileExist checks against the rail point's files
            // for this civil type.
            string fileName = Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnFile().GetFileName();
            NavRailPointObject active = ProjectManager.Instance.ActiveRailPoint;
            if (active == null)
            {
                MessageBox.Show("当前工点为空");
                return false;
            }
            if (active.FileExist(civilType, fileName))
            {
                return true;
            }
            else if (string.IsNullOrEmpty(prompt))
            {
                // The description of civilType fills both {0} placeholders of the default message.
                prompt = string.Format("当前文件不是【{0}】文件，请先打开【{0}】文件再继续操作！！！", KSJ.SDK.PlatformNET.Enum.KSJEnum.GetDescrption(civilType));
            }
            MessageBox.Show(prompt);
            return false;
        }

        /// <summary>
        /// Shows a fixed message and ignores its argument.
        /// </summary>
        public static void TestKeyin(string unparsed)
        {
            MessageBox.Show("milavanBIMDesigncellModels TestKeyin");


        }

        /// <summary>
        /// 创建文件Dgn文件
        /// </summary>
        /// <param name="unparsed"></param>
        public static void CreateModelsFileCmd(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            NavRailPointObject activePoint = ProjectManager.Instance.ActiveRailPoint;
            if (activePoint == null)
            {
                MessageBox.Show("当前工点为空");
                return;
            }
            // The rail point changes only when the dialog closes with OK.
            CreateModelsForm<SignalModel> cellModelsForm = new CreateModelsForm<SignalModel>(EBDEnum.CivilTypes.XH);
            if (cellModelsForm.ShowDialog() == DialogResult.OK)
            {
                // Type, models and creation option all come from the dialog's choices.
                activePoint.AddCivilItemSubObject(cellModelsForm.CivilType, cellModelsForm.milavanModels, cellModelsForm.mCreateModel);
            }
        }

        /// <summary>
        /// 构件布置
        /// </summary>
        /// <param name="unparsed"></param>
        public static void PlacecellModelsCmd(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            // Stops here when the open file is not an XH file; CheckActiveOpenFileVaild has
            // already shown the message.
            if (!CheckActiveOpenFileVaild(EBDEnum.CivilTypes.XH)) return;
            KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
            if (Session.Instance.GetActiveDgnModel().Is3d)
            {
                // A new command instance is installed on each key-in.
                new ImprtcellModelCommand().Install();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("请先激活三维模型在进行操作");
            }
        }
        /// <summary>
        /// 构件布置
        /// </summary>
        /// <param name="unparsed"></param>
        public static void PlaceSeModelsCmd(string unparsed)
        {
            // Same checks and order as PlacecellModelsCmd, installing PlaceSeModelCommand.
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            if (!CheckActiveOpenFileVaild(EBDEnum.CivilTypes.XH)) return;
            KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
            if (Session.Instance.GetActiveDgnModel().Is3d)
            {
                new PlaceSeModelCommand().Install();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("请先激活三维模型在进行操作");
            }
        }
        /// <summary>
        /// Same checks and order as PlacecellModelsCmd, installing ImprtCircuitModelCommand.
        /// </summary>
        public static void PlaceCircuitCmd(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            if (!CheckActiveOpenFileVaild(EBDEnum.CivilTypes.XH)) return;
            KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
            if (Session.Instance.GetActiveDgnModel().Is3d)
            {
                new ImprtCircuitModelCommand().Install();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("请先激活三维模型在进行操作");
            }
        }

        /// <summary>
        /// Same checks and order as PlacecellModelsCmd, installing
        /// ImportXHStationEquipmentModelCommand.
        /// </summary>
        public static void CreateXHStationEuipmentModelsCMD(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            if (!CheckActiveOpenFileVaild(EBDEnum.CivilTypes.XH)) return;
            KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
            if (Session.Instance.GetActiveDgnModel().Is3d)
            {
                new ImportXHStationEquipmentModelCommand().Install();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("请先激活三维模型在进行操作");
            }
        }
        /// <summary>
        /// Same checks and order as PlacecellModelsCmd, installing ImportIndoorEquipmentCommand.
        /// </summary>
        public static void ImportIndoorEquipmentCmd(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            if (!CheckActiveOpenFileVaild(EBDEnum.CivilTypes.XH)) return;
            KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
            if (Session.Instance.GetActiveDgnModel().Is3d)
            {
                new ImportIndoorEquipmentCommand().Install();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("请先激活三维模型在进行操作");
            }
        }
        /// <summary>
        /// Same checks and order as PlacecellModelsCmd, installing PlaceStationCableCommand.
        /// </summary>
        public static void PlaceStationCableCmd(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            if (!CheckActiveOpenFileVaild(EBDEnum.CivilTypes.XH)) return;
            KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
            if (Session.Instance.GetActiveDgnModel().Is3d)
            {
                new PlaceStationCableCommand().Install();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("请先激活三维模型在进行操作");
            }
        }

        /// <summary>
        /// Same checks as the other handlers. ImportDianLan imports and draws all cables during
        /// install and then exits.
        /// </summary>
        public static void ImportDianLanCmd(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            if (!CheckActiveOpenFileVaild(EBDEnum.CivilTypes.XH)) return;
            KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
            if (Session.Instance.GetActiveDgnModel().Is3d)
            {
                new ImportDianLan().Install();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("请先激活三维模型在进行操作");
            }
        }
      
    }
}
