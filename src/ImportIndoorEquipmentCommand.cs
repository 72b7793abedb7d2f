/*
 * A key-in command that, as soon as it is installed, places cabinet cells into the rooms of the
 * active model and then exits. It loads the cabinet records for the active rail point's
 * power-signal navigation file and groups them by room cell code. For each group it finds an
 * existing tagged room cell with that code and places each cabinet at that room's base point plus
 * the cabinet's own offsets. Each cabinet is rotated by the room's angle and tagged with its
 * cabinet number. Cabinets whose library cell is missing are written to a text file beside the
 * design file, and that file is opened. Any exception closes the progress bar and shows an error
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Bentley.DgnPlatformNET;
using milavan.BIMDesign.UI;
using milavan.BIMDesign.Core;
using KSJ.SDK.PlatformNET.ItemType;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using KSJ.SDK.MstnNet;
using KSJCommand = KSJ.SDK.Command.KSJCommand;
using milavan.BIMDesign.Model;
using System.Windows.Forms;
using milavan.BIMDesign.ItemType;
using System.Diagnostics;

namespace milavan.BIMDesign.XH
{
    /// <summary>
    /// 导入室内设备模型
    /// </summary>
    /// milavan.BIMDesign.XH ImportIndoorEquipmentCommand
    class ImportIndoorEquipmentCommand : KSJCommand.KSJGeometryCommand
    {
        /// <summary>
        /// This one string is returned both by the overridden KeyIn and by the static KeyInCommand.
        /// </summary>
        const string COMMAND_STRING = "EBDXHCmd ImportIndoorEMs";

        /// <summary>
        /// 构造函数
        /// </summary>
        public ImportIndoorEquipmentCommand() : base("ImportIndoorEMs") { }

        /// <summary>
        /// 命令重新启动时操作
        /// </summary>
        protected override void OnBeforeRestartCommand() { }

        /// <summary>
        /// 命令输入
        /// </summary>
        protected override string KeyIn
        {
            get
            {
                return COMMAND_STRING;
            }
        }
        public static string KeyInCommand
        {
            get
            {
                return COMMAND_STRING;
            }
        }

        /// <summary>
        /// 退出命令
        /// </summary>
        protected override void OnExit()
        {

        }

        /// <summary>
        /// 命令操作
        /// </summary>
        /// <param name="unparsedParams">命令参数</param>
        protected override void ProcessInstallParams(string unparsedParams)
        {
            if (!string.IsNullOrEmpty(unparsedParams))
            {

            }
        }

        /// <summary>
        /// 下一状态操作
        /// </summary>
        protected override void MoveToNextState()
        {
        }

        /// <summary>
        /// 启动命令
        /// </summary>
        /// <returns>返回是否成功启动命令</returns>
        protected override bool OnInstall()
        {
            // The whole placement runs synchronously inside install, and the command then exits at
            // once. It returns true even when placement fails, because PersistForState handles its
            // own errors.
            SetPrerequisites(true);
            PersistForState();
            this.Exit();
            return true;
        }

        private void PersistForState()
        {
            try
            {
                NavRailPointObject railPoint = ProjectManager.Instance.ActiveRailPoint;
                // With no active rail point, no navigation file, or no cabinet records, the
                // command ends silently without a message or a view change.
                if (railPoint == null) return;
                NavFileObject navFile = railPoint.GetNavFileObjectFromActiveDgnFile(EBDEnum.CivilTypes.电力信号);
                if (navFile == null) return;

                List<string> missingCabinets = new List<string>();
                List<SignalSectionIndoorModel> equips = new SignalSectionIndoorModel().GetCabinetModels(navFile.milavanCode);
                if (equips.Count == 0) return;
                #region 机柜
                List<XHcellItemType> railCells = new List<XHcellItemType>();
                // Every tagged cell already in the active model is wrapped and kept, so that room
                // cells can be looked up below by their Code.
                foreach (var item in KSJItemType.FindAllInstance<XHcellItemType>(Session.Instance.GetActiveDgnModel()))
                {
                    var railCell = new XHcellItemType(item);
                    railCell.Detach();
                    railCells.Add(railCell);
                }

                // Builds a list of distinct cell codes in the order they first appear. For
                // example, the codes A, B, A give the list A, B.
                List<string> cellCodes = new List<string>();
                foreach (var item in equips)
                {
                    if (!cellCodes.Contains(item.CellCode))
                        cellCodes.Add(item.CellCode);
                }
                foreach (var cellCode in cellCodes)
                {
                    List<SignalSectionIndoorModel> placeModels = equips.FindAll(x => x.CellCode == cellCode);
                    if (placeModels.Count == 0) continue;
                    Bentley.DgnPlatformNET.Elements.Element roomCell = null;
                    // If several room cells share a code, Find returns the first one. If none
                    // matches, roomCell stays null and the whole group is skipped without any
                    // entry in the missing-cabinet report.
                    var place = railCells.Find(x => x.Code == placeModels[0].CellCode);
                    double roomDirectionAngle = 0;
                    if (place != null)
                    {
                        roomCell = place.ItemTypeElement;
                        // double.Parse throws on a non-numeric Angle. The catch below then stops
                        // the entire run, not just this room.
                        roomDirectionAngle = double.Parse(place.Angle);
                    }
                    if (roomCell != null)
                    {
                        KSJProgressBar.StartProgressBar("正在放置变电所室内机柜……", 0, placeModels.Count);
                        int i = 0;

                        foreach (SignalSectionIndoorModel placeModel in placeModels)
                        {
                            i++;
                            // Finds the base point of the sub-cell inside the room cell whose name
                            // is the cabinet's RoomNo. The cabinet offsets are measured from this
                            // point.
                            DPoint3d cellBasePoint = MSUtil.GetBasePointOfCellByCellName(roomCell, placeModel.RoomNo);
                            // CabinetModel may contain folders, and only its last segment is used
                            // as the cell name. For example, with "lib\A1" the library directory
                            // becomes the template path plus "\lib", and the cell name is "A1".
                            string filePath = EBDSystem.Instance.DgnlibTempaltePath + @"\" + placeModel.CabinetModel;
                            string fileName = Path.GetFileName(filePath);
                            filePath = Path.GetDirectoryName(filePath);
                            KSJCell.AttachLibrary(filePath);

                            // For example, a base point of (100, 50, 0) plus offsets of (2, 3, 0)
                            // gives a position of (102, 53, 0).
                            DPoint3d position = new DPoint3d(placeModel.CabinetX + cellBasePoint.X, placeModel.CabinetY + cellBasePoint.Y, placeModel.CabinetZ + cellBasePoint.Z);
                            // The cell is created at the origin with identity orientation and unit
                            // scale. The move below therefore puts its origin exactly at the
                            // position, and the rotation then pivots about that same point.
                            var pEle = KSJCell.CreateCellFromLib(fileName, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, filePath);
                        
                            // A cabinet whose cell cannot be created is skipped and listed in the
                            // report, and the progress count still advances.
                            if (pEle != null)
                            {
                                // The move must happen before the rotation, because the rotation's
                                // pivot is the final position and not the origin.
                                MSUtil.Move(pEle, position);
                                MSUtil.Rotate(pEle, MSUtil.Direction.Z, position, roomDirectionAngle);
                                // The element is added to the model before the tag is attached.
                                pEle.AddToModel();
                                new XHcellItemType(pEle)
                                {
                                    Code = placeModel.CabinetNo,
                                    Name = fileName
                                }.Attach();
                            }
                            else
                            {
                                missingCabinets.Add(string.Format("{0}号机柜在族库{1}无model名称{2}", placeModel.CabinetNo, filePath, fileName));
                            }
                            // The progress count i is 1-based and counts cabinets in the current
                            // room group only. Each group starts a new progress bar.
                            KSJProgressBar.UpdateProgressBar(i, "");
                        }
                        KSJProgressBar.EndProgressBar();
                    }
                }
                #endregion

                // The view is fitted even when no cabinet was placed.
                KSJKeyIn.KeyIn("EBDCmd FitAllView");
                // Cabinets whose cell was missing are written to a text file, which is then opened.
                if (missingCabinets.Count > 0)
                {
                    // The report takes the design file's path with the extension changed. For
                    // example, C:\p\a.dgn gives C:\p\a.txt. FileMode.Create overwrites any earlier
                    // report.
                    string path = GeneralUtil.ComApp.ActiveDesignFile.FullName;
                    path = System.IO.Path.ChangeExtension(path, "txt");
                    FileStream fs = new FileStream(path, FileMode.Create);
                    StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                    foreach (string temp in missingCabinets)
                    {
                        sw.WriteLine(temp);
                    }
                    //清空缓冲区
                    sw.Flush();
                    //关闭流
                    sw.Close();
                    fs.Close();
                    // Opens the report with whatever program the system associates with .txt
                    // files.
                    Process.Start(path);
                }

            }
            catch (Exception ex)
            {
                // Closes a progress bar that may have been left open by a failure partway through
                // a room group.
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建变电所模型失败", ex.Message, true);
            }
        }
    }
}
