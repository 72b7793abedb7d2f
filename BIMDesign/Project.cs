/*
 * Tracks the active project and rail point and the files registered for a rail point in the
 * nav_file table. ProjectManager.Instance starts from the codes in EBDSystem's settings.
 * ActiveRailPoint checks the rail point code against the database on every read and wraps it in a
 * NavRailPointObject. That object lists, finds and registers nav_file rows per discipline,
 * comparing stored paths as full, case-insensitive paths so the active DGN file can be matched to
 * its record.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.Model;

namespace milavan.BIMDesign.UI
{
    /// <summary>
    /// 当前项目与工点（平台的导航器选定，初值取自设置）
    /// </summary>
    public class ProjectManager
    {
        /// <summary>
        /// Reading Instance also triggers EBDSystem's settings load if it has not run yet.
        /// </summary>
        public static ProjectManager Instance { get; } = new ProjectManager
        {
            ActiveProjectCode = EBDSystem.Instance.ProjectCode,
            ActiveRailPointCode = EBDSystem.Instance.RailPointCode
        };

        public string ActiveProjectCode { get; set; }
        public string ActiveRailPointCode { get; set; }

        /// <summary>
        /// 当前工点，未选或不存在时为 null
        /// </summary>
        public NavRailPointObject ActiveRailPoint
        {
            get
            {
                // Queries the database on each read and returns a new object every time.
                if (string.IsNullOrEmpty(ActiveRailPointCode) || !new rail_point().Exists(ActiveRailPointCode)) return null;
                return new NavRailPointObject { milavanCode = ActiveRailPointCode };
            }
        }

        /// <summary>
        /// 是否已选项目；未选且 showMessage 时提示
        /// </summary>
        public bool CheckActiveProject(bool showMessage)
        {
            if (!string.IsNullOrEmpty(ActiveProjectCode)) return true;
            if (showMessage) MessageBox.Show("当前项目为空，请先选择项目");
            return false;
        }
    }

    /// <summary>
    /// 工点的一个文件（nav_file）
    /// </summary>
    public class NavFileObject
    {
        public string milavanCode { get; set; }
        public string FilePath { get; set; }
    }

    /// <summary>
    /// 工点：milavanCode 为工点编码，其文件记在 nav_file
    /// </summary>
    public class NavRailPointObject
    {
        public string milavanCode { get; set; }

        public List<NavFileObject> GetNavFileObjectFromCivilType(EBDEnum.CivilTypes civilType)
        {
            // civil_type is stored as the enum's integer, 1 for signal; the two columns map to
            // milavanCode and FilePath.
            var ds = DbHelperSQLite.Query("select milavan_code, file_path from nav_file where rail_point_code = @p0 and civil_type = @p1", milavanCode, (int)civilType);
            return DbHelperSQLite.ToList<NavFileObject>(ds);
        }

        /// <summary>
        /// 该专业中路径与 fileName 相同的文件记录（相对路径按当前目录，\ 读作目录分隔符），没有时为 null
        /// </summary>
        private NavFileObject FindFile(EBDEnum.CivilTypes civilType, string fileName)
        {
            string fullPath = FullPath(fileName);
            // Both sides are expanded to full paths, so 'rp1\a.dgn' with current directory C:\p
            // matches a stored 'C:\P\RP1\A.DGN'; the first match wins.
            return GetNavFileObjectFromCivilType(civilType).Find(f => string.Equals(FullPath(f.FilePath), fullPath, System.StringComparison.OrdinalIgnoreCase));
        }

        private static string FullPath(string path)
        {
            // Backslashes become the platform separator before expansion, so stored paths compare
            // the same on systems that use '/'.
            return Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
        }

        public bool FileExist(EBDEnum.CivilTypes civilType, string fileName)
        {
            return FindFile(civilType, fileName) != null;
        }

        public NavFileObject GetNavFileObjectFromActiveDgnFile(EBDEnum.CivilTypes civilType)
        {
            return FindFile(civilType, Session.Instance.GetActiveDgnFile().GetFileName());
        }

        /// <summary>
        /// 把模型登记为工点的文件（项目目录\工点编码\模型编码.dgn）；createModel 时由种子文件复制生成
        /// </summary>
        public void AddCivilItemSubObject(EBDEnum.CivilTypes civilType, List<milavanModelBase> models, bool createModel)
        {
            foreach (var model in models)
            {
                // E.g. ProjectPath P, rail point RP1 and model M1 give P\RP1\M1.dgn.
                var path = Path.Combine(EBDSystem.Instance.ProjectPath, milavanCode, model.milavanCode + ".dgn");
                // A row is inserted for each model on each call, whether or not one already
                // exists.
                DbHelperSQLite.ExecuteSql("insert into nav_file (rail_point_code, civil_type, milavan_code, file_path) values (@p0, @p1, @p2, @p3)",
                    milavanCode, (int)civilType, model.milavanCode, path);
                // An existing file is kept as is; with createModel false the path is registered
                // without a file.
                if (createModel && !File.Exists(path))
                {
                    // Creating an existing folder does nothing. The row is inserted before the
                    // copy, so a failed copy leaves the row in place.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.Copy(EBDSystem.Instance.SeedFile, path);
                }
            }
        }
    }
}
